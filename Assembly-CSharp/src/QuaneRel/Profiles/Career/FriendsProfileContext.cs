/*
 * Holds only a bindable visibility flag; Visible reads and writes VisibleProperty through GetValue
 * and SetValue.
 */
using EZData;

namespace QuaneRel.Profiles.Career
{
	public class FriendsProfileContext
	{
		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		
		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value, false, null); }
		}
	}
}

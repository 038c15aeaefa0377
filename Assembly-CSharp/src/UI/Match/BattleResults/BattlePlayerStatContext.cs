using System;
using EZData;

namespace UI.Match.BattleResults
{
	/// <summary>
	/// Bound view model for one player's per-battle flags; each flag is an EZData Property so bound
	/// widgets update when it changes.
	/// </summary>
	public class BattlePlayerStatContext : Context
	{
		// Declare a new Property to create PropertyBoundContexts on receivers.
		private readonly Property<Boolean> _privateLocalPlayerKillerProperty = new Property<Boolean>();
		private readonly Property<Boolean> _privateKingProperty = new Property<Boolean>();

		public BattlePlayerStatContext()
		{
		}

		/// This Property holds the LocalPlayerKiller property value; when its value changes, the PropertyBoundContext's LocalPlayerKiller property will be changed.
		public Property<Boolean> LocalPlayerKillerProperty
		{
			get { return _privateLocalPlayerKillerProperty; }
		}
		///<summary>Gets or sets the value of the LocalPlayerKillerProperty Property.</summary>
		public Boolean LocalPlayerKiller
		{
			get { return LocalPlayerKillerProperty.GetValue(); }
			// Setting the value notifies bound receivers but skips the local value-changed event,
			// so no extra work runs inside this context.
			set { LocalPlayerKillerProperty.SetValue(value, raiseLocalValueChanged: false); }
		}

		/// This Property holds the King property value; when its value changes, the PropertyBoundContext's King property will be changed.
		public Property<Boolean> KingProperty
		{
			get { return _privateKingProperty; }
		}
		///<summary>Gets or sets the value of the KingProperty Property.</summary>
		public Boolean King
		{
			get { return KingProperty.GetValue(); }
			// Same rule as LocalPlayerKiller: receivers see the change, the local value-changed
			// event is not raised.
			set { KingProperty.SetValue(value, raiseLocalValueChanged: false); }
		}
	}
}

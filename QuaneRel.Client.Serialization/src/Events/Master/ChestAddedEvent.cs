/*
 * Master event carrying an array of added chests; the constructors accept either an array or a
 * single chest, which becomes a one-element array.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class ChestAddedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public UserChest[] Chests { get; set; }

		public ChestAddedEvent(UserChest[] chests)
		{
			Chests = chests;
		}

		public ChestAddedEvent(UserChest chest)
		{
			Chests = new[] { chest };
		}

		public ChestAddedEvent()
		{
		}
	}
}

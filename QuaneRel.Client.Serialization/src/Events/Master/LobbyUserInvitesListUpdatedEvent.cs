/*
 * Master event describing a change to a lobby invite list: the ids removed, the users added,
 * whether the removals were rejected by the player, and whether the list is being reinitialized.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class LobbyUserInvitesListUpdatedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int[] RemovedIds { get; set; }

		[DataMember(Code = 1)]
		public User.PublishedInfo[] Added { get; set; }

		[DataMember(Code = 2)]
		public bool IsRemovedRejectedByPlayer { get; set; }

		[DataMember(Code = 3)]
		public bool IsReinitialize { get; set; }

		/// <summary>
		/// The constructor takes added before removedIds, the reverse of their member codes.
		/// </summary>
		public LobbyUserInvitesListUpdatedEvent(User.PublishedInfo[] added, int[] removedIds,
			bool isRemovedRejectedByPlayer, bool isReinitialize)
		{
			Added = added;
			IsRemovedRejectedByPlayer = isRemovedRejectedByPlayer;
			IsReinitialize = isReinitialize;
			RemovedIds = removedIds;
		}

		public LobbyUserInvitesListUpdatedEvent()
		{
		}
	}
}

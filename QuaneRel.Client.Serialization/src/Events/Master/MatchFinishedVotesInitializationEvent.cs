/*
 * Master event carrying each user's received vote count as a dictionary wrapped in a Container.
 */
using System.Collections.Generic;
using AqlaSerializer;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class MatchFinishedVotesInitializationEvent : DataContract
	{
		/// <summary>
		/// Gives the closed generic container a named subclass that is tagged for the client
		/// serialization model.
		/// </summary>
		[SerializableType(ModelId = AModelId.Client)]
		public class Container : Container<Dictionary<User.PublishedInfo, int>>
		{
		}

		[DataMember(Code = 0)]
		public Container<Dictionary<User.PublishedInfo, int>> UserToReceivedVotes { get; set; }

		public MatchFinishedVotesInitializationEvent(Dictionary<User.PublishedInfo, int> userToReceivedVotes)
		{
			// Assigning the dictionary directly relies on a conversion from Dictionary to the
			// Container type.
			UserToReceivedVotes = userToReceivedVotes;
		}

		public MatchFinishedVotesInitializationEvent()
		{
		}
	}
}

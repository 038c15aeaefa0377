/*
 * Master event restarting a set of challenges, carrying an array of Challenge entries and the time
 * the set started. Challenge is a serializable class holding an id, an info id, an event argument
 * and a reward.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Events.Master
{
	public class SmartChallengeRestartEvent : DataContract
	{
		[SerializableType(ModelId = AModelId.Client)]
		[Serializable]
		public class Challenge
		{
			public int Id { get; set; }
			public int InfoId { get; set; }
			public string EventArgument { get; set; }
			public int Reward { get; set; }

			public Challenge()
			{
			}

			/// <summary>
			/// The parameters run id, infoId, reward, eventArgument, which differs from the order
			/// of the properties.
			/// </summary>
			public Challenge(int id, int infoId, int reward, string eventArgument)
			{
				EventArgument = eventArgument;
				Id = id;
				InfoId = infoId;
				Reward = reward;
			}
		}

		[DataMember(Code = 1)]
		public Challenge[] Challenges { get; set; }

		[DataMember(Code = 2)]
		public DateTime StartedAt { get; set; }

		public SmartChallengeRestartEvent(Challenge[] challenges, DateTime startedAt)
		{
			Challenges = challenges;
			StartedAt = startedAt;
		}

		public SmartChallengeRestartEvent()
		{
		}
	}
}

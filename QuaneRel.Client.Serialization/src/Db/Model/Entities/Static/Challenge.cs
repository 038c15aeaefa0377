/*
 * Challenge ties a name and a battle type name to a counter, a ChallengeGrade and the Reward it
 * grants, and has no behavior of its own.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class Challenge
	{
		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		/// <summary>
		/// Battle Type Name
		/// </summary>
		public virtual string TypeName { get; set; }

		public virtual int Counter { get; set; }

		public virtual ChallengeGrade Grade { get; set; }

		public virtual Reward Reward { get; set; }
	}
}

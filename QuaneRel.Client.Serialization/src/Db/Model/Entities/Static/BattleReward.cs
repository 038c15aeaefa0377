/*
 * BattleReward names a battle reward with an XP amount, an optional timer and a
 * PlayStyleEntityComponent of play-style points.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[SerializableType(ModelId = (AModelId)3)]
	public class BattleReward
	{
		public virtual string Name { get; set; }
		public virtual float XP { get; set; }

		/// <summary>
		/// Reward for BattleType 
		/// </summary>
		public virtual PlayStyleEntityComponent PlayStyle { get; set; }

		public virtual int? Timer { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			// The base ToString gives the full type name, so the result is that name, a space and
			// Name.
			return base.ToString() + " " + Name;
		}
	}
}

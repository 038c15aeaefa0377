/*
 * PlayStyleEntityComponent carries five integer play-style scores, with component-wise addition,
 * subtraction and unary negation. Each operator builds a new instance and leaves its operands
 * unchanged.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[SerializableType(ModelId = (AModelId)3)]
	public class PlayStyleEntityComponent
	{
		/// <summary>
		/// Operands are read directly, so a null operand throws. For example, Aggression 2 and
		/// Support 1 plus Aggression 3 and Valour 4 gives Aggression 5, Support 1, Valour 4, and 0
		/// elsewhere.
		/// </summary>
		public static PlayStyleEntityComponent operator +(PlayStyleEntityComponent a, PlayStyleEntityComponent b)
		{
			return new PlayStyleEntityComponent
				   {
					   Aggression = a.Aggression + b.Aggression,
					   Objective = a.Objective + b.Objective,
					   Preparation = a.Preparation + b.Preparation,
					   Support = a.Support + b.Support,
					   Valour = a.Valour + b.Valour
				   };
		}

		public static PlayStyleEntityComponent operator -(PlayStyleEntityComponent a, PlayStyleEntityComponent b)
		{
			return new PlayStyleEntityComponent
				   {
					   Aggression = a.Aggression - b.Aggression,
					   Objective = a.Objective - b.Objective,
					   Preparation = a.Preparation - b.Preparation,
					   Support = a.Support - b.Support,
					   Valour = a.Valour - b.Valour
				   };
		}

		/// <summary>
		/// Negation flips every score, so a - b gives the same scores as a + (-b).
		/// </summary>
		public static PlayStyleEntityComponent operator -(PlayStyleEntityComponent b)
		{
			return new PlayStyleEntityComponent
				   {
					   Aggression = -b.Aggression,
					   Objective = -b.Objective,
					   Preparation = -b.Preparation,
					   Support = -b.Support,
					   Valour = -b.Valour
				   };
		}

		public virtual int Aggression { get; set; }
		public virtual int Objective { get; set; }
		public virtual int Support { get; set; }
		public virtual int Preparation { get; set; }
		public virtual int Valour { get; set; }
	}
}

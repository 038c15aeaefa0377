/*
 * ClassLevel maps one level number of a CharacterClass to the accumulated XP cap for that level.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using AqlaSerializer;
	using Iesi.Collections.Generic;

	[Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ClassLevel
	{
		public virtual int Id { get; set; }
		public virtual CharacterClass Class { get; set; }
		public virtual int Level { get; set; }
		public virtual int AccumulatedXpCap { get; set; }
	}
}

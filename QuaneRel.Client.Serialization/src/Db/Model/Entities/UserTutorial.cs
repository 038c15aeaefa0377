/*
 * Keeps a player's progress through one tutorial type: the current step number and whether it is
 * finished.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserTutorial
	{
		public virtual int Id {get;set;}
		public virtual TutorialType TutorialType {get;set;}
		public virtual Int32 Step {get;set;}
		public virtual Boolean IsFinished {get;set;}
	}
}

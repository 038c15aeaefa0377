/*
 * Request setting the tutorial step, carrying a tutorial type, step number and finished flag.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Operations.Master
{
	public class TutorialSetStepRequest : Operation
	{
		public TutorialSetStepRequest()
		{
		}

		[DataMember(Code = 0)]
		public int TutorialType { get; set; }

		[DataMember(Code = 1)]
		public int Step { get; set; }

		[DataMember(Code = 2)]
		public bool IsTutorialFinished { get; set; }

		public TutorialSetStepRequest(TutorialType tutorialType, int step, bool isTutorialFinished)
		{
			// The enum is cast to byte before widening to int, so the stored type always lies
			// between 0 and 255.
			TutorialType = (byte)tutorialType;
			Step = step;
			IsTutorialFinished = isTutorialFinished;
		}
	}
}

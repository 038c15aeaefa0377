/*
 * Turns tutorial progress into analytics messages: each public method builds a message with
 * CreateMessage or MessageTemplate and passes it to the inherited OnNext. CreateMessage puts the
 * step under the parameter name "step" and the player tier in the variable value, so every event
 * except the completion one carries a step. Send reads the running tutorial from the kernel at
 * call time and maps its name to an event name through EventNameOf.
 */
using System;
using Ninject;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.TutorialSystem.Tutorial;

namespace Analytics.Events
{
    /// <summary>
    /// Tutorial progress: the first-time user funnel, the steps of the chest and talent tutorials,
    /// and the completion of the whole tutorial.
    /// </summary>
    public class TutorialEventSender : AnalyticsEventSender, ITutorialEvent
    {
        private const string STEP = "step";

        public const string FIRST_TIME_USER = "tutorial_firstTimeUser";

        public const string FIRST_VICTORY = "tutorial_firstVictory";

        public const string TALENT_UNLOCK = "tutorial_talentUnlock";

        public const string TALENT_UPGRADE = "tutorial_talentUpgrade";

        public const string COMPLETE_TUTORIAL = "complete_tutorial";

        /// <summary>
        /// Kept for Send, which asks the kernel for the TutorialManager on each call instead of
        /// holding one from construction.
        /// </summary>
        private readonly IKernel _kernel;

        public TutorialEventSender(IKernel kernel) : base(kernel)
        {
            _kernel = kernel;
        }

        /// <summary>
        /// The funnel's last step also reports the completed tutorial.
        /// </summary>
        public void FirstTimeUser(TAStep step)
        {
            // The step goes as its integer enum value, not its name.
            OnNext(CreateMessage(FIRST_TIME_USER, (int)step));
            if (step == TAStep.Complete)
            {
                // Sent after the step event and with no step parameter, so Complete yields two
                // messages in that order.
                OnNext(MessageTemplate(COMPLETE_TUTORIAL));
            }
        }

        /// <summary>
        /// Reports the step reached in the running tutorial, under that tutorial's event.
        /// </summary>
        public void Send()
        {
            var tutorialManager = _kernel.Get<TutorialManager>();
            OnNext(CreateMessage(EventNameOf(tutorialManager.CurrentName), tutorialManager.CurrentStep));
        }

        private static string EventNameOf(string tutorialName)
        {
            TutorialType tutorialType;
            // A name that parses to no TutorialType value still gets an event, "tutorial_" plus
            // the name: "Intro" gives "tutorial_Intro". The parse is case-sensitive.
            if (!Enum.TryParse(tutorialName, out tutorialType))
            {
                return "tutorial_" + tutorialName;
            }

            switch (tutorialType)
            {
                case TutorialType.FirstChest:
                    return FIRST_VICTORY;
                case TutorialType.NewTalent:
                    return TALENT_UNLOCK;
                case TutorialType.UpgradeTalent:
                    return TALENT_UPGRADE;
                // Any other parsed type reports under the first-time user funnel's event, like
                // FirstTimeUser.
                default:
                    return FIRST_TIME_USER;
            }
        }

        public void TalentsSwapped()
        {
            // Reports a named step, a string rather than a number, under the same event that Send
            // uses for the NewTalent tutorial.
            OnNext(CreateMessage(TALENT_UNLOCK, "talentsSwapped"));
        }

        public void ChestOpened()
        {
            // Shares the event name that Send uses for the FirstChest tutorial.
            OnNext(CreateMessage(FIRST_VICTORY, "chestOpened"));
        }

        private AnalyticsMessage CreateMessage(string name, object step)
        {
            var message = MessageTemplate(name);
            message.ParamName = STEP;
            message.ParamValue = step;
            message.VariableValue = PlayerTier;
            return message;
        }
    }
}

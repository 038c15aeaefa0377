/*
 * Turns chest lifecycle calls into messages named chestReceived, chestUnlockStart and chestOpen
 * and pushes them to subscribers. Each message carries the player tier, the selected hero and the
 * chest type name. No templates are passed to the base, so each message is a default REGULAR one
 * and a warning is logged for every event.
 */
using QuaneRel.Db.Model.Entities;
using Ninject;

namespace Analytics.Events
{
    public class ChestEventSender : AnalyticsEventSender, IChestEvent
    {
        public const string CHEST_RECEIVED = "chestReceived";
        public const string CHEST_UNLOCK_START = "chestUnlockStart";
        public const string CHEST_OPEN = "chestOpen";

        public ChestEventSender(IKernel kernel) : base(kernel)
        {
        }

        public void ChestReceived(UserChest chest)
        {
            OnNext(CreateMessage(CHEST_RECEIVED, chest));
        }

        public void ChestUnlockStart(UserChest chest)
        {
            OnNext(CreateMessage(CHEST_UNLOCK_START, chest));
        }

        public void ChestOpen(UserChest chest)
        {
            OnNext(CreateMessage(CHEST_OPEN, chest));
        }

        private AnalyticsMessage CreateMessage(string name, UserChest userChest)
        {
            var message = MessageTemplate(name);

            // The hero string goes in ParamName and the chest type in ParamValue; VariableName
            // stays null.
            message.VariableValue = PlayerTier;
            message.ParamName = HeroValue;
            message.ParamValue = userChest.ChestType.Name;

            return message;
        }
    }

}

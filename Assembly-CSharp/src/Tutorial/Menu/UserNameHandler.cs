using Ninject;
using UnityClient;
using UnityClient.Messaging;

namespace Tutorial.Menu
{
    /// <summary>
    /// First part of phase 2: a player without a nickname is asked for one; once it is set (or
    /// when the player already has one) the successor is shown.
    /// </summary>
    public class UserNameHandler : TutorialHandler, IHandleMessage<UserNameSetMessage>
    {
        private readonly INetworkManager _networkManager;

        public UserNameHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        [Inject]
        public UserNamePurchaserPopup UserNamePurchaserPopup { get; set; }

        public override void Show()
        {
            base.Show();
            SaveCurrentHandlerToPhase2();

            if (!string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname))
            {
                ShowSuccessor();
                return;
            }

            MessageBus.Global.Subscribe<UserNameSetMessage>(this);
            UserNamePurchaserPopup.Initialize(false);
            UserNamePurchaserPopup.ShowPopup();
        }

        public void Handle(object sender, UserNameSetMessage message)
        {
            MessageBus.Global.Unsubscribe<UserNameSetMessage>(this);
            TutorialDataHandler.FuseRegisterTutorialStep(2);
            ShowSuccessor();
        }

        public override void Dispose()
        {
            MessageBus.Global.Unsubscribe<UserNameSetMessage>(this);
        }
    }
}

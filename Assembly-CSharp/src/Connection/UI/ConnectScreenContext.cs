/*
 * Binds a connect screen to connection events: when the connection manager reports an existing
 * user it turns on UserExistsInfoVisible, and when the Game Center searcher reports a result it
 * passes the found flag back to the searcher's ChoseAccount. The three bool properties are
 * data-binding sources whose values the UI reads. The subscriptions made in the constructor stay
 * until Dispose removes them. The Obsolete attribute is set with error true, so any reference to
 * the type is a compile error.
 */
using System;
using UnityClient.Connection.Interfaces;
using EZData;
namespace Connection.UI
{
    [Obsolete("This class is obsolete. Automatic GC account restoration is used now", true)]
    public class ConnectScreenContext : Context, IDisposable
    {
        private readonly IConnectionManager _connectionManager;
        private readonly GameCenterAccountSearcher _gameCenterAccountSearcher;
        /// <summary>
        /// Field initializer, so LoadingManager.singleton and its Context must already exist when
        /// the context is constructed; the popup is taken from there, not created here.
        /// </summary>
        public readonly DialogPopup DialogPopup = LoadingManager.singleton.Context.DialogPopup;


        public ConnectScreenContext(IConnectionManager connectionManager, GameCenterAccountSearcher gameCenterAccountSearcher)
        {
            _connectionManager = connectionManager;
            _gameCenterAccountSearcher = gameCenterAccountSearcher;

            _connectionManager.OnUserAlreadyExists += connectionManager_OnUserAlreadyExists;
            _gameCenterAccountSearcher.OnGCAccFound += GCAuthConfirmation;
        }

        /// <summary>
        /// Answers the searcher at once with the found flag and shows no prompt; the error flag is
        /// not read.
        /// </summary>
        private void GCAuthConfirmation(bool found, bool error)
        {
            _gameCenterAccountSearcher.ChoseAccount(found);
        }

        /// <summary>
        /// Fills the dialog with accept and decline callbacks that report true or false to
        /// ChoseAccount, then shows a colour-marked question naming the found account's nickname;
        /// both callbacks and the method itself return false.
        /// </summary>
        bool AuthPopup_OK()
        {
            DialogPopup.Init(() =>
            {
                _gameCenterAccountSearcher.ChoseAccount(true);
                return false;
            }, () =>
            {
                _gameCenterAccountSearcher.ChoseAccount(false);
                return false;
            }, DialogPopup.ButtonColor.GREEN);



            string label = DialogPopup.WHITE + "Do you want to load the following data on this device? " +
                           DialogPopup.ENDCLR;

            label += "\nNickname: " + DialogPopup.YELLOW + _gameCenterAccountSearcher.Nickname + DialogPopup.ENDCLR +
                     "\n" +
                     DialogPopup.BLUE + "LVL." + DialogPopup.ENDCLR;
            label += DialogPopup.RED + "\nWARNING:" + DialogPopup.ENDCLR +
                     DialogPopup.WHITE + "You will delete the data on this device by loading" + DialogPopup.ENDCLR;


            DialogPopup.Show(label, DialogPopup.YELLOW + "Authorization data is loading... \n" + DialogPopup.ENDCLR,
                false);

            return false;
        }

        /// <summary>
        /// Only ever sets the flag to true; nothing in this class sets it back.
        /// </summary>
        private void connectionManager_OnUserAlreadyExists()
        {
            UserExistsInfoVisible = true;
        }

        #region Encapsultaion

        public Property<bool> SkipButtonVisibleProperty
        {
            get { return _privateSkipButtonVisibleProperty; }
        }
        private readonly Property<bool> _privateSkipButtonVisibleProperty = new Property<bool>();
        public bool SkipButtonVisible
        {
            get
            {
                return SkipButtonVisibleProperty.GetValue();
            }
            set
            {
                SkipButtonVisibleProperty.SetValue(value, false);
            }
        }

        public Property<bool> UserExistsInfoVisibleProperty
        {
            get { return _privateUserExistsInfoVisibleProperty; }
        }
        private readonly Property<bool> _privateUserExistsInfoVisibleProperty = new Property<bool>();
        public bool UserExistsInfoVisible
        {
            get
            {
                return UserExistsInfoVisibleProperty.GetValue();
            }
            set
            {
                UserExistsInfoVisibleProperty.SetValue(value, false);
            }
        }

        #endregion

        /// <summary>
        /// Detaches exactly the two handlers the constructor attached, so neither source keeps
        /// calling into this context after disposal.
        /// </summary>
        public void Dispose()
        {
            _connectionManager.OnUserAlreadyExists -= connectionManager_OnUserAlreadyExists;
            _gameCenterAccountSearcher.OnGCAccFound -= GCAuthConfirmation;
        }

        public Property<bool> TutorialVisibleProperty
        {
            get { return _privateTutorialVisibleProperty; }
        }
        private readonly Property<bool> _privateTutorialVisibleProperty = new Property<bool>();

        public bool TutorialVisible
        {
            get
            {
                return TutorialVisibleProperty.GetValue();
            }
            set
            {
                TutorialVisibleProperty.SetValue(value, false);
            }
        }

    }
}

/*
 * Decides at startup whether the device continues with its existing player or starts a new one,
 * and later links the player to the social platform account. InvokeLogin authenticates the social
 * manager if needed and then runs Login, which branches on whether a local user exists and on the
 * stored underage flag. Adults go through StartupFBAuthHandler and OnFBLoginOver, and when no
 * local user exists also through a Facebook account search answered in OnFBAccSearchOver. The
 * startup flow ends in ConnectWithNewUser or ConnectWithOldUser, which raise OnNewUserChosen or
 * OnOldUserChosen. LinkSocialPlatform runs separately and reports through OnSocialActionsEnd or a
 * restore dialog. The steps share PlayerPrefs keys and one DialogPopup that each step re-Inits
 * before Show, and each handler detaches itself when it fires so it runs once per subscription.
 */
using System;
using Analytics;
using Analytics.Events;
using QuaneRel.Client.Serialization;
using QuaneRel.Operations.Master;
using QuaneRel.Socials;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Connection.Interfaces;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace Connection.UI
{
    public class SocialPlatformUserController : IDisposable
    {
        /// <summary>
        /// Receives the linkFB flag; it is true only when the player picks the first option of the
        /// "no linked player found" dialog, which calls ConnectWithNewUser(true, true).
        /// </summary>
        public Action<bool> OnNewUserChosen;
        /// <summary>
        /// Receives a token and a linkSocial flag. The token is null, the stored authToken, or a
        /// Base64-encoded token from the Facebook account searcher. linkSocial is true only on
        /// Login's underage existing-user path.
        /// </summary>
        public Action<string, bool> OnOldUserChosen;
        /// <summary>
        /// Raised when LinkSocialPlatform finishes on every outcome except the restore choice,
        /// which ends in the quit dialog instead.
        /// </summary>
        public Action OnSocialActionsEnd;

        private bool _linkSocialAccountToUser;
        private readonly DialogPopup _Dialog;
        private readonly GameCenterAccountSearcher _GCAccountSearcher;
        private readonly FacebookAccountSearcher _FBAccountSearcher;
        private readonly StartupFBAuthHandler _FBAuthHandler;

        private IDisposable _loginCheckDisposable = Disposable.Empty;
        private readonly IConnectionManager _connectionManager;
        private readonly FacebookService _facebookService;
        private readonly GCManager _gcManager;
        private readonly ISocialManager _socialManager;

        private readonly ISocialEvent _socialEvent;

        public SocialPlatformUserController(IConnectionManager connectionManager, GameCenterAccountSearcher gcSearcher, FacebookAccountSearcher fbSearcher, 
                                            StartupFBAuthHandler fbAuthHandler, FacebookService facebookService, GCManager gcManager,
                                            AnalyticsManager analyticsManager, DialogPopup dialogPopup, ISocialManager socialManager)
        {
            _socialEvent = analyticsManager.SocialEvent;
            _connectionManager = connectionManager;
            _GCAccountSearcher = gcSearcher;
            _FBAccountSearcher = fbSearcher;
            _FBAuthHandler = fbAuthHandler;
            _facebookService = facebookService;
            _gcManager = gcManager;
            _Dialog = dialogPopup;
            _socialManager = socialManager;
        }

        #region aux
        /// <summary>
        /// Saves the Game Center and social user ids before raising OnNewUserChosen, so subscribers
        /// already find them in PlayerPrefs. With invokedByFB false the Facebook session is logged
        /// out first.
        /// </summary>
        private void ConnectWithNewUser(bool invokedByFB = true, bool linkFB = false)
        {
            Logger.Log<SocialPlatformUserController>("AU: Invoke ConnectWithNewUser");

            // Detaching a handler that is not attached is a no-op in C#, so this is harmless on
            // paths that never subscribed.
            _gcManager.OnProcessAuthenticationCompleted -= OnGCUpdated;
            SaveLastGCatLogin();
            SaveSocialUserId();

            if (!invokedByFB)
            {
                _facebookService.Logout();
            }

            if (OnNewUserChosen != null)
            {
                OnNewUserChosen(linkFB);
            }
        }

        
        /// <summary>
        /// Unlike ConnectWithNewUser, this does not save the social user id. Only the Game Center
        /// id is recorded before OnOldUserChosen is raised.
        /// </summary>
        private void ConnectWithOldUser(string token = null, bool linkSocial = false)
        {
            // The log never prints the token itself: a null token prints "Null", "" prints "True"
            // and any other value prints "False".
            Logger.Log<SocialPlatformUserController>("Invoke ConnectWithOldUser: token: " + (token == null ? "Null" : string.IsNullOrEmpty(token).ToString()) + ",  linkSocial: " + linkSocial);
            _gcManager.OnProcessAuthenticationCompleted -= OnGCUpdated;
            SaveLastGCatLogin();
            if (OnOldUserChosen != null)
            {
                OnOldUserChosen(token, linkSocial);
            }
        }

        /// <summary>
        /// Forwards to the Update of both account searchers, Game Center first.
        /// </summary>
        public void Update()
        {
            _GCAccountSearcher.Update();
            _FBAccountSearcher.Update();
        }
        /// <summary>
        /// Stores the Game Center id, or an empty string while Game Center is not authenticated.
        /// PlayerPrefs.Save writes it to disk immediately instead of at application quit.
        /// </summary>
        private void SaveLastGCatLogin()
        {
            Logger.Log<SocialPlatformUserController>("Save Last GC at Login: <" + (!_gcManager.Authenticated ? string.Empty : _gcManager.GameCenterID) + ">");
            PlayerPrefs.SetString("lastGCatLogin", !_gcManager.Authenticated ? string.Empty : _gcManager.GameCenterID);
            PlayerPrefs.Save();
        }

        private void SaveSocialUserId()
        {
            // An unauthenticated social manager yields an empty string, so the stored id is
            // cleared rather than kept from an earlier session.
            var id = !_socialManager.Authenticated ? string.Empty : _socialManager.UserId;
            Logger.Log<SocialPlatformUserController>("Save social user ID: <" + id + ">");
            PlayerPrefs.SetString("socialUserId", id);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Flag read by OnLinkSocialPlatform: once it is 1, an AlreadyExists response ends the flow
        /// without asking again.
        /// </summary>
        private void SaveSocialAccRestoreResponse()
        {
            Logger.Log<SocialPlatformUserController>("Do not ask user to restore acc again");
            PlayerPrefs.SetInt("socialAccRestoreResponse", 1);
            PlayerPrefs.Save();
        }

        private void SaveLastGCuserFound()
        {
            Logger.Log<SocialPlatformUserController>("Save Last GC user Found: <" + _GCAccountSearcher.UserID + ">");
            PlayerPrefs.SetInt("lastGCuserFoundToRestore", _GCAccountSearcher.UserID);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// OnFBAccSearchOver compares this stored id, defaulting to -1, with the next search result
        /// to avoid prompting twice about the same account.
        /// </summary>
        private void SaveLastFBuserFound()
        {
            Logger.Log<SocialPlatformUserController>("Save Last FB user Found: <" + _FBAccountSearcher.UserID + ">");
            PlayerPrefs.SetInt("lastFBuserFoundToRestore", _FBAccountSearcher.UserID);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Once this flag is 1, LinkSocialPlatform returns at once without contacting the server.
        /// </summary>
        private void SaveLastFBUserSearchOver()
        {
            Logger.Log<SocialPlatformUserController>("Save FB user search over");
            PlayerPrefs.SetInt("FBSearchOver", 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Acts only when Game Center reports authenticated, whatever succeeded says. It halts any
        /// open Facebook prompt before logging in, so the two login paths do not both reach
        /// ConnectWith*.
        /// </summary>
        private void OnGCUpdated(bool succeeded)
        {
            if (_gcManager.Authenticated)
            {
                _gcManager.OnProcessAuthenticationCompleted -= OnGCUpdated;
                _FBAuthHandler.Halt();
                InvokeLogin();
            }
        }

        /// <summary>
        /// Entry point of the startup flow. When the social manager is already authenticated it
        /// goes straight to Login. Otherwise Login runs from OnAuthenticated, whatever value that
        /// callback reports.
        /// </summary>
        public void InvokeLogin()
        {
            if (!_socialManager.Authenticated)
            {
                Logger.Log<SocialPlatformUserController>("NOT Authenticated in social Manager. Logging in");
                // Subscribing before calling Authenticate means a callback raised during the call
                // still reaches OnAuthenticated.
                _socialManager.OnAuthenticate += OnAuthenticated;
                _socialManager.Authenticate();
            }
            else
            {
                Logger.Log<SocialPlatformUserController>("Authenticated in social Manager. Skipping logging in");
                Login();
            }
        }


        private void OnAuthenticated(bool value)
        {
            Logger.Log<SocialPlatformUserController>("Authenticated in social Manager");
            // Detaching first keeps a later authentication event from running Login a second time.
            _socialManager.OnAuthenticate -= OnAuthenticated;

            Login();
        }

        /// <summary>
        /// Ends immediately if the Facebook search was already settled or permissions were not
        /// granted. Otherwise it asks the server to link, and the answer arrives in
        /// OnLinkSocialPlatform.
        /// </summary>
        public void LinkSocialPlatform()
        {
            if (PlayerPrefs.GetInt("FBSearchOver", 0) == 1 || !_socialManager.PermissionsGranted)
            {
                if (OnSocialActionsEnd != null)
                {
                    OnSocialActionsEnd();
                }
                return;
            }

            _socialManager.OnLinkToServer += OnLinkSocialPlatform;
            _socialManager.LinkUserToServer(false);
        }

        private void RestoreUser()
        {
            // Subscribing before RestoreUser means a status raised during that call still reaches
            // RestartGame.
            _socialManager.RestoreStatus += RestartGame;
            _socialManager.RestoreUser();
        }

        /// <summary>
        /// Shows a one-button dialog whose only action quits the application. The status value is
        /// not examined.
        /// </summary>
        private void RestartGame(bool status)
        {
            _Dialog.Init(() => { Application.Quit(); return true; }, DialogPopup.ButtonColor.BLUE);
            _Dialog.Show(
                Language.Get("RESTORE_TITLE", "localization"),
                Language.Get("RESTORE_TEXT", "localization"),
                true,
                Language.Get("RESTORE_BTN", "localization"));
        }

        /// <summary>
        /// Every response except AlreadyExists ends with OnSocialActionsEnd. AlreadyExists shows
        /// AskToRestoreUser only while the socialAccRestoreResponse flag is not yet 1.
        /// </summary>
        private void OnLinkSocialPlatform(SetAuthenticationFactorResponse response)
        {
            _socialManager.OnLinkToServer -= OnLinkSocialPlatform;
            switch (response)
            {
                case SetAuthenticationFactorResponse.Ok:
                    Logger.Log<SocialPlatformUserController>("Link to social platform status = success");
                    // The social id is saved only on success, so PlayerPrefs reflects an account
                    // that is actually linked.
                    SaveSocialUserId();
                    _socialEvent.AccountLink(false);
                    if (OnSocialActionsEnd != null)
                    {
                        OnSocialActionsEnd();
                    }
                    break;
                case SetAuthenticationFactorResponse.AlreadyExists:
                    Logger.Log<SocialPlatformUserController>("Link to social platform status = already exists");
                    if (PlayerPrefs.GetInt("socialAccRestoreResponse", 0) != 1)
                    {
                        AskToRestoreUser();
                    }
                    else
                    {
                        if (OnSocialActionsEnd != null)
                        {
                            OnSocialActionsEnd();
                        }
                    }
                    break;
                case SetAuthenticationFactorResponse.Error:
                    Logger.Log<SocialPlatformUserController>("Link to social platform status = error");
                    if (OnSocialActionsEnd != null)
                    {
                        OnSocialActionsEnd();
                    }
                    break;
                case SetAuthenticationFactorResponse.TemporarilyUnavailable:
                    Logger.Log<SocialPlatformUserController>("Link to social platform status = temporarily unavailable");
                    if (OnSocialActionsEnd != null)
                    {
                        OnSocialActionsEnd();
                    }
                    break;
                default:
                    Logger.Log<SocialPlatformUserController>(Logger.Level.Error, "Error! Undefined response from server");
                    if (OnSocialActionsEnd != null)
                    {
                        OnSocialActionsEnd();
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Covers four cases. Existing adult user: OnFBLoginOver is given the current Facebook
        /// login state, with no prompt. Existing underage user: the old user continues with the
        /// stored authToken and linkSocial true. No user and adult: the Facebook prompt is shown.
        /// No user and underage: a new user starts without Facebook.
        /// </summary>
        private void Login()
        {
            if (_connectionManager.IsUserExists)
            {
                Logger.Log<SocialPlatformUserController>("Social ID is empty, but current player already exists");
                if (IsAdult)
                {
                    OnFBLoginOver(_facebookService.IsLoggedIn);
                }
                else
                {
                    ConnectWithOldUser(PlayerPrefs.GetString("authToken", string.Empty), true);
                }
            }
            else
            {
                if (IsAdult)
                {
                    Logger.Log<SocialPlatformUserController>("No user found. Ask to restore via FB");
                    // OnFBLoginOver detaches itself from OnLoginOver when it runs, so this
                    // subscription is consumed by one login result.
                    _FBAuthHandler.OnLoginOver += OnFBLoginOver;
                    _FBAuthHandler.InvokeFBLogin();
                }
                else
                {
                    Logger.Log<SocialPlatformUserController>("No user found. Start new user for an underage child");
                    ConnectWithNewUser();
                }
            }
        }

        /// <summary>
        /// The first dialog action keeps the current player, records the answer so the question is
        /// not repeated, sends an analytics event and ends the social flow. The second saves the
        /// social id and starts the restore, which ends in the quit dialog.
        /// </summary>
        private void AskToRestoreUser()
        {
            Logger.Log<SocialPlatformUserController>("Found a player linked to Social platform. Ask to overwrite the current device player or link social platform to him");
            _Dialog.Init(
                    () =>
                    {
                        SaveSocialAccRestoreResponse();
                        _socialEvent.AccountAlreadyLinked();
                        if (OnSocialActionsEnd != null)
                        {
                            OnSocialActionsEnd();
                        }
                        return true;
                    },
                    () =>
                    {
                        SaveSocialUserId();
                        RestoreUser();
                        return true;
                    },
                    DialogPopup.ButtonColor.BLUE);
            // An empty stored nickname counts as none. The text then shows the localized
            // YOU_TUTORIAL word, lowercased in white, instead of a green nickname.
            var currentNickname = !string.IsNullOrEmpty(PlayerPrefs.GetString("nickname", string.Empty)) ? PlayerPrefs.GetString("nickname") : null;
            var currentNicknameFormatted = currentNickname ?? Language.Get("YOU_TUTORIAL", "localization");
            // The other player is always called "previous profile"; no nickname for it is looked
            // up here.
            var socialPlatformPlayerNickname = "previous profile";
            _Dialog.Show(
                "Your Choice",
                 string.Format(Language.Get("GPG_RESTORE_PROGRESS", "localization"), socialPlatformPlayerNickname, currentNickname == null ? DialogPopup.WHITE + currentNicknameFormatted.ToLower() + DialogPopup.ENDCLR : DialogPopup.GREEN + currentNickname + DialogPopup.ENDCLR),
                false,
                string.Format(Language.Get("BTN_KEEP_USER", "localization"), currentNicknameFormatted),
                string.Format(Language.Get("BTN_RESTORE_USER", "localization"), socialPlatformPlayerNickname),
                true
                );
        }

        /// <summary>
        /// Reads the persisted UnderAge flag that UnderageContext.Accept writes.
        /// </summary>
        private bool IsAdult { get { return !SettingsDataSerializer.Instance.SettingsData.UnderAge; } }

        #region FB auth
        /// <summary>
        /// Detaches both login handlers first, so a late Game Center or Facebook event cannot start
        /// the flow again. On failure the existing user continues, or a new one starts. On success
        /// without a local user, a linked Facebook account is searched for.
        /// </summary>
        private void OnFBLoginOver(bool success)
        {
            _gcManager.OnProcessAuthenticationCompleted -= OnGCUpdated;
            _FBAuthHandler.OnLoginOver -= OnFBLoginOver;
            if (success)
            {
                if (_connectionManager.IsUserExists)
                {
                    ConnectWithOldUser();
                }
                else
                {
                    Logger.Log<SocialPlatformUserController>("AU: FB was signed in. Try to search a linked FB account");
                    _FBAccountSearcher.OnFBAccFound += OnFBAccSearchOver;
                    _FBAccountSearcher.FindAccountWithThisFB();
                }
            }
            else
            {
                Logger.Log<SocialPlatformUserController>("AU: FB was not authenticated");
                if (_connectionManager.IsUserExists)
                {
                    ConnectWithOldUser();
                }
                else
                {
                    ConnectWithNewUser();
                }
            }
        }

        /// <summary>
        /// Branches first on whether a local user exists, then on the search outcome: found without
        /// error, error, or nothing found. Every dialog action ends in ConnectWithOldUser or
        /// ConnectWithNewUser.
        /// </summary>
        private void OnFBAccSearchOver(bool found, bool error)
        {
            Logger.Log<SocialPlatformUserController>(string.Format("AU: OnFBAccSearchOver: found {0}, error {1}, userID {2}, prevFoundUserID {3}",
                                                                                        found, error,
                                                                                        _FBAccountSearcher.UserID,
                                                                                        PlayerPrefs.GetInt("lastFBuserFoundToRestore", -1)));

            _FBAccountSearcher.OnFBAccFound -= OnFBAccSearchOver;
            if (_connectionManager.IsUserExists)
            {
                // Skips the prompt when both stored values match. Example: the searcher finds user
                // 42, 42 is stored under lastFBuserFoundToRestore, the Facebook id is 1234 and
                // lastFBatLogin is "1234", so the current user continues silently. A null Facebook
                // id compares as "0".
                if (_FBAccountSearcher.UserID == PlayerPrefs.GetInt("lastFBuserFoundToRestore", -1) && _facebookService.UserId.GetValueOrDefault(0).ToString().Equals(PlayerPrefs.GetString("lastFBatLogin")))
                {
                    Logger.Log<SocialPlatformUserController>("AU: Skip clear FB: already promted");
                    ConnectWithOldUser();
                    return;
                }
                if (found && !error)
                {
                    // A found account equal to the stored userID is the current player, so no
                    // choice is needed.
                    if (_FBAccountSearcher.UserID != PlayerPrefs.GetInt("userID", 0))
                    {
                        Logger.Log<SocialPlatformUserController>("AU: Found a player linked to FB. Ask to overwrite the current device player");
                        _Dialog.Init(
                                () =>
                                {
                                    // Choosing the found player switches to its token and marks
                                    // the Facebook search as settled. Keeping the current player
                                    // only records the found id, so the same result can be skipped
                                    // next time.
                                    SaveLastFBuserFound();
                                    SaveLastFBUserSearchOver();
                                    // Convert.ToBase64String throws on a null array, so the
                                    // searcher's Token must be set whenever found is true.
                                    ConnectWithOldUser(Convert.ToBase64String(_FBAccountSearcher.Token));
                                    return true;
                                },
                                () =>
                                {
                                    SaveLastFBuserFound();
                                    ConnectWithOldUser();
                                    return true;
                                },
                                DialogPopup.ButtonColor.BLUE);
                        string socialLinkedUserIdWithFormattingOrNotExists = !string.IsNullOrEmpty(_FBAccountSearcher.Nickname) ?
                                                                                        DialogPopup.GREEN + _FBAccountSearcher.Nickname + DialogPopup.ENDCLR :
                                                                                        DialogPopup.WHITE + Language.Get("YOU_TUTORIAL", "localization").ToLower() + DialogPopup.ENDCLR;
                        string currentUserIdWithFormattingOrNotExists = !string.IsNullOrEmpty(PlayerPrefs.GetString("nickname", string.Empty)) ?
                                                                            "your current player " + DialogPopup.GREEN + PlayerPrefs.GetString("nickname") + DialogPopup.ENDCLR :
                                                                            DialogPopup.WHITE + Language.Get("YOU_TUTORIAL", "localization").ToLower() + DialogPopup.ENDCLR;
                        string s2 = "You chose new <color=#00a0e0>Facebook</color> account with a linked player {0}. Would you prefer it to current player {1} with loss of all the unlinked progress?";
                        _Dialog.Show(
                            "Your Choice",
                            string.Format(s2, socialLinkedUserIdWithFormattingOrNotExists, currentUserIdWithFormattingOrNotExists));
                    }
                    else
                    {
                        Logger.Log<SocialPlatformUserController>("AU: Found: current player is already linked to this FB");
                        ConnectWithOldUser();
                    }
                }
                else if (error)
                {
                    Logger.Log<SocialPlatformUserController>(Logger.Level.Error, "AU: FB searcher error (E1203)");
                    ConnectWithOldUser();
                }
                else
                {
                    // Both actions record the found id. The first keeps the current player and the
                    // second starts over as a new user.
                    Logger.Log<SocialPlatformUserController>("AU: Found no players linked to FB. Ask to overwrite the current device player");
                    _Dialog.Init(
                            () =>
                            {
                                SaveLastFBuserFound();
                                ConnectWithOldUser();
                                return true;
                            },
                            () =>
                            {
                                SaveLastFBuserFound();
                                ConnectWithNewUser();
                                return true;
                            },
                            DialogPopup.ButtonColor.BLUE);
                    string s1 = "You chose new <color=#00a0e0>Facebook</color> account without a linked player... Would you like to start over and lose all the current unlinked progress, or to continue with the current user?";
                    _Dialog.Show(
                        "Your Choice",
                        s1,
                        false,
                        "BTN_CURRENT_USER",
                        "BTN_NEW_GAME");
                }
            }
            else
            {
                // No local user yet. The first action restores the found account with its token
                // and marks the search as settled; the second starts a new user.
                if (found && !error)
                {
                    Logger.Log<SocialPlatformUserController>("AU: Found a player linked to FB");
                    _Dialog.Init(
                            () =>
                            {
                                SaveLastFBUserSearchOver();
                                ConnectWithOldUser(Convert.ToBase64String(_FBAccountSearcher.Token));
                                return true;
                            },
                            () =>
                            {
                                ConnectWithNewUser();
                                return true;
                            },
                            DialogPopup.ButtonColor.GREEN);
                    // The found account's battle rating is shown in yellow next to its nickname.
                    var socialLinkedUserBP = _FBAccountSearcher.BattleRating.ToString();
                    var socialLinkedUserNicknameWithFormattingOrNot = !string.IsNullOrEmpty(_FBAccountSearcher.Nickname) ?
                                                                    DialogPopup.GREEN + _FBAccountSearcher.Nickname + DialogPopup.ENDCLR :
                                                                    DialogPopup.WHITE + Language.Get("YOU_TUTORIAL", "localization").ToLower() + DialogPopup.ENDCLR;
                    var socialLinkedUserBPWithFormatting = DialogPopup.YELLOW + socialLinkedUserBP + DialogPopup.ENDCLR;
                    _Dialog.Show(
                        "Restore an account?",
                        string.Format(Language.Get("PLAYER_ACC_FOUND_NO_DISCARD", "localization"), socialLinkedUserNicknameWithFormattingOrNot, socialLinkedUserBPWithFormatting));
                }
                else if (error)
                {
                    Logger.Log<SocialPlatformUserController>(Logger.Level.Error, "AU: FB account searcher error (E1204)");
                    _Dialog.Init(
                            () =>
                            {
                                ConnectWithNewUser();
                                return true;
                            },
                            DialogPopup.ButtonColor.BLUE);
                    _Dialog.Show(
                        Language.Get("ERROR"),
                        Language.Get("NETWORK_ERR_RESTORE_PLAYER", "localization"),
                        true,
                        "BTN_START_NEW_USER");
                }
                else
                {
                    // The first action starts a new user with linkFB true. The second starts one
                    // without linking.
                    Logger.Log<SocialPlatformUserController>("AU: Found no players linked to FB");
                    _Dialog.Init(
                            () =>
                            {
                                ConnectWithNewUser(true, true);
                                return true;
                            },
                            () =>
                            {
                                ConnectWithNewUser();
                                return true;
                            },
                            DialogPopup.ButtonColor.GREEN);
                    _Dialog.Show(
                        "Your Choice",
                        Language.Get("FB_PLAYER_NOT_FOUND_LINK_NEW", "localization"));
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Only detaches from the auth handler. The handler's own Facebook subscription is released
        /// by its Dispose.
        /// </summary>
        public void Dispose()
        {
            _FBAuthHandler.OnLoginOver -= OnFBLoginOver;
        }
    }

    /// <summary>
    /// Runs the adult Facebook login prompt and reports the result once through OnLoginOver.
    /// InvokeFBLogin asks whether to restore progress, and accepting opens FBLoginPopup. Closing
    /// that popup with true calls FacebookService.Login, whose result comes back through
    /// OnLoginFinished into _fbLoginResult. Declining either prompt reports false.
    /// </summary>
    public class StartupFBAuthHandler : IDisposable
    {
        private readonly FacebookService _facebookService;
        private readonly DialogPopup _dialogPopup;
        private readonly FBLoginPopup _fbLoginPopup;
        public Action<bool> OnLoginOver;

        public StartupFBAuthHandler(FacebookService facebookService, DialogPopup dialogPopup, FBLoginPopup fbLoginPopup)
        {
            _facebookService = facebookService;
            _dialogPopup = dialogPopup;
            _fbLoginPopup = fbLoginPopup;

            // This subscription lasts until IDisposable.Dispose, so login results that arrive in
            // that time are forwarded.
            _facebookService.OnLoginFinished += _fbLoginResult;
        }

        public void InvokeFBLogin()
        {
            // Logging out first means the result that follows comes from a fresh login, not from
            // an earlier session.
            _facebookService.Logout();
            _dialogPopup.Init(_loginStarted, _loginCancelled, DialogPopup.ButtonColor.GREEN);
            _dialogPopup.Show(
                "Restore progress?",
                Language.Get("FB_RESTORE_PROGRESS", "localization"));
        }

        private bool _loginStarted()
        {
            // Removing before adding keeps exactly one subscription even if this action runs
            // twice.
            _fbLoginPopup.OnClose -= FBLoginPopup_OnClose;
            _fbLoginPopup.OnClose += FBLoginPopup_OnClose;
            _fbLoginPopup.ShowPopup();

            return true;
        }

        private void FBLoginPopup_OnClose(bool result)
        {
            // Detaching on close means each popup showing produces at most one outcome.
            _fbLoginPopup.OnClose -= FBLoginPopup_OnClose;
            if (result)
                _fbSignInPressed();
            else
                _loginCancelled();
        }

        private bool _fbSignInPressed()
        {
            _facebookService.Login(true, false);
            return true;
        }

        private bool _loginCancelled()
        {
            if (OnLoginOver != null)
            {
                OnLoginOver(false);
            }
            return true;
        }

        /// <summary>
        /// A failure first shows an error dialog, and OnLoginOver(false) is raised only when its
        /// button is pressed. A success is reported immediately.
        /// </summary>
        private void _fbLoginResult(bool success)
        {
            if (!success)
            {
                _dialogPopup.Init(
                        () =>
                        {
                            if (OnLoginOver != null)
                            {
                                OnLoginOver(false);
                            }
                            return true;
                        },
                        DialogPopup.ButtonColor.BLUE);
                _dialogPopup.Show(
                    "ERROR",
                    Language.Get("FB_LOGIN_FALED_START_WITH_NEW_USER", "localization"),
                    true,
                    "BTN_START_NEW_USER");
            }
            else
            {
                if (OnLoginOver != null)
                {
                    OnLoginOver(true);
                }
            }
        }

        /// <summary>
        /// Dismisses whichever prompt is showing, checking the dialog before the popup.
        /// </summary>
        public void Halt()
        {
            if (_dialogPopup.Visible)
            {
                // Re-inits the dialog with a null action before triggering its second option, so
                // the callbacks set by InvokeFBLogin are replaced first.
                _dialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                _dialogPopup.SecondOptionClick();
            } else if (_fbLoginPopup.Visible)
            {
                // Detaching before Cancel means that if Cancel raises OnClose, it no longer
                // reaches _loginCancelled and OnLoginOver.
                _fbLoginPopup.OnClose -= FBLoginPopup_OnClose;
                _fbLoginPopup.Cancel();
            }
        }

        /// <summary>
        /// Explicit interface implementation: it can be called only through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _facebookService.OnLoginFinished -= _fbLoginResult;
        }
    }
}

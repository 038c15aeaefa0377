/*
 * Plays the game client through its main-menu account flows, each as a job in AccountStarts that
 * Device.Start runs by type and method name. Each job gets the master address and the device's
 * data path and returns a value, usually the user id, which the test checks against the server's
 * user record. Jobs drive the UI with EngineHost.RunUntil, asserting that each popup or state
 * appears within its limit, and call EngineHost.Quit before returning. A second Start on the same
 * device reads what the first one saved under that data path.
 */
using System;
using System.Linq;
using Example;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Master;
using QuaneRel.Socials;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Tables;
using UnityClient;
using UnityClient.Management;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The player's account from the main menu: linking and restoring, nickname and country, profile, reports and ban, options.
    /// </summary>
    public class AccountTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public AccountTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G3_RestoringByFacebookWhileNotSignedInStartsANewPlayerAndNothingIsLinked()
        {
            using (var device = new Device())
            {
                // The job returns the id of the account it played, so the server's record for it
                // can be looked up.
                var id = (int)device.Start(typeof(AccountStarts), nameof(AccountStarts.RestoreAndLink), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                Assert.Null(user.FacebookId);
                Assert.Null(user.AndroidUserId);
            }
        }

        [Fact]
        public void G4_NicknameAndCountryChangeOnTheServerAndATakenNicknameIsRefused()
        {
            var other = _f.Registered();
            var taken = "Taken" + other.User.Id;
            // The other user takes the nickname first, so the job's first attempt with it must be
            // refused.
            Assert.Equal(0, ServerFixture.Await(other, other.MasterService.ReserveChangeNickname(taken, "FR")));
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(AccountStarts), nameof(AccountStarts.ChangeNickname), _f.Server.MasterAddress, device.DataPath, taken);
                var user = _f.Server.GetUser(id);
                // The refused nickname is not stored. The job's second choice, Hero plus its id,
                // is kept together with the flag picked from the list.
                Assert.Equal("Hero" + id, user.Nickname);
                Assert.Equal("de", user.Country);
            }
        }

        [Fact]
        public void G18_ProfileSignatureSearchAndAReportThenABanShowsTheBanPopup()
        {
            var foe = _f.Registered();
            var nickname = "Foe" + foe.User.Id;
            Assert.Equal(0, ServerFixture.Await(foe, foe.MasterService.ReserveChangeNickname(nickname, "FR")));
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(AccountStarts), nameof(AccountStarts.ProfileSearchAndReport), _f.Server.MasterAddress, device.DataPath, nickname);
                // The job typed the signature with extra spaces. The server stores it trimmed.
                Assert.Equal("Hello there", _f.Server.GetUser(id).Signature);
            }
            // a server whose command line bans the first user it registers
            using (var server = ServerFixture.StartServer("--ban", "1"))
            using (var device = new Device())
                Assert.True((bool)device.Start(typeof(AccountStarts), nameof(AccountStarts.BannedAtFirstStart), server.MasterAddress, device.DataPath));
        }

        [Fact]
        public void G22_OptionsSetPrivacyOnTheServerAndKeepItAndTheNotificationsSettingOnTheDevice()
        {
            using (var device = new Device())
            {
                // One device for both starts, so the second start reads the options the first one
                // saved.
                var id = (int)device.Start(typeof(AccountStarts), nameof(AccountStarts.Options), _f.Server.MasterAddress, device.DataPath);
                Assert.Equal(PublishingOnlineStatusMode.None, _f.Server.GetUser(id).PublishingOnlineStatusMode);
                // The privacy state 2 comes from Noone and the notifications value 1 from one
                // press starting at -1, both set by the Options job.
                Assert.Equal("2 1", device.Start(typeof(AccountStarts), nameof(AccountStarts.SavedOptions), _f.Server.MasterAddress, device.DataPath));
            }
        }
    }

    /// <summary>
    /// The account jobs, each run in a start of its own (Device.Start).
    /// </summary>
    public static class AccountStarts
    {
        /// <summary>
        /// A first start that asks to restore the progress from Facebook: the sign-in fails, the game starts a new player; then,
        /// in the options' account tab, Facebook restore and Google Play link find no signed-in account either.
        /// </summary>
        public static int RestoreAndLink(string master, string dataPath)
        {
            EngineHost.DataPath = dataPath;
            Scenes.Register(master);
            SceneManager.LoadScene("Intro");
            // The Intro scene must bring up the main entry point before any menu context can be
            // read.
            Assert.True(EngineHost.RunUntil(() => MainEntryPoint.Instance, 5));
            var connection = Starts.Menu().ConnectionContext;
            Assert.True(EngineHost.RunUntil(() => connection.Underage.Visible, 5));
            // An age of 30 passes the underage check.
            connection.Underage.Age = 30;
            connection.Underage.Accept();
            Assert.True(EngineHost.RunUntil(() => connection.DialogPopup.Visible, 10));
            // The first option of this dialog leads to the Facebook login popup, as the next wait
            // expects.
            connection.DialogPopup.FirstOptionClick();
            Assert.True(EngineHost.RunUntil(() => connection.FBLoginPopup.Visible, 5));
            connection.FBLoginPopup.SignIn();
            // The failed sign-in shows a dialog with this description key, whose first option
            // starts a new player.
            Assert.True(EngineHost.RunUntil(() => connection.DialogPopup.Visible && connection.DialogPopup.Description == "FB_LOGIN_FALED_START_WITH_NEW_USER", 5));
            connection.DialogPopup.FirstOptionClick();
            var state = MenuViewModel.Instance.Kernel.Get<IApplicationStateConteroller>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
            var client = NetworkManager.Instance.Client;
            // The new player's saved auth token, compared after the later restore attempt to show
            // the account was not replaced.
            var token = PlayerPrefs.GetString("authToken");

            var options = Starts.Menu().MenuContext.OptionsPanel;
            Starts.Menu().MenuContext.OpenSettings();
            Assert.True(EngineHost.RunUntil(() => options.Account.Visible, 5));
            var account = options.Account;
            Assert.False(account.FBSignOutVisible);
            account.FBRestorePressed();
            Assert.True(EngineHost.RunUntil(() => connection.FBLoginPopup.Visible, 5));
            connection.FBLoginPopup.SignIn();
            Assert.True(EngineHost.RunUntil(() => !connection.FBLoginPopup.Visible, 5));
            // The condition is never true, so the engine runs for the full limit and any late
            // reply to the sign-in lands before the token check.
            EngineHost.RunUntil(() => false, 1);
            Assert.Equal(token, PlayerPrefs.GetString("authToken"));
            Assert.False(account.FBSignOutVisible);

            SetAuthenticationFactorResponse? linked = null;
            // The handler is attached before the link request is made, so its response is not
            // missed.
            MenuViewModel.Instance.Kernel.Get<ISocialManager>().OnLinkToServer += response => linked = response;
            account.SignInSocialPlatform();
            account.LinkSocialPlatform();
            Assert.True(EngineHost.RunUntil(() => linked != null, 2));
            // With no signed-in platform account, the link answers Error and the client stays
            // authenticated on the master.
            Assert.Equal(SetAuthenticationFactorResponse.Error, linked);
            Assert.False(account.SocialPlatformAuthenticated);
            Assert.False(account.SocialPlatformLinked);
            Assert.Equal(ClientState.Authenticated, client.State);
            EngineHost.Quit();
            return client.User.Id;
        }

        public static int ChangeNickname(string master, string dataPath, string taken)
        {
            // Starts the game and brings it to the main menu for this data path.
            Starts.InMenu(master, dataPath);
            var client = NetworkManager.Instance.Client;
            // the name button of the player's profile
            Starts.Menu().MenuContext.OpenProfile();
            Starts.Menu().MenuContext.StatPanel.UserProfileContext.ChangeName();
            var popup = Starts.Menu().MenuContext.UserNamePurchaserPopup;
            Assert.True(popup.Visible);
            popup.Name = taken;
            // the flag button: the country list, Germany picked from it
            popup.ChangeFlag();
            var countries = popup.CountryLanguagePopup;
            // The country list fills after it opens. The cell with flag de is picked and used, and
            // Single fails unless exactly one cell matches.
            Assert.True(EngineHost.RunUntil(() => countries.Visible && countries.TableContext.Items.Count > 0, 5));
            ((CycleCountyLanguagePopup.CountryLanguageCell)countries.TableContext.Items.Items.Single(c => ((CycleCountyLanguagePopup.CountryLanguageCell)c).Flag == "de")).Select();
            countries.UseClick();
            Assert.Equal("de", popup.Flag);
            popup.Purchase();
            // Purchasing with the taken name leaves the popup open with this error key and changes
            // nothing.
            Assert.True(EngineHost.RunUntil(() => popup.NicknameError == "NICKNAME_IS_TAKEN", 5));

            popup.Name = "Hero" + client.User.Id;
            popup.Purchase();
            // The new nickname counts as stored once the client's own user record shows it, after
            // which the popup closes.
            Assert.True(EngineHost.RunUntil(() => client.User.DbEntity.Nickname == popup.Name, 5));
            Assert.True(EngineHost.RunUntil(() => !popup.Visible, 2));
            EngineHost.Quit();
            return client.User.Id;
        }

        public static int ProfileSearchAndReport(string master, string dataPath, string foe)
        {
            Starts.InMenu(master, dataPath);
            var client = NetworkManager.Instance.Client;
            var stat = Starts.Menu().MenuContext.StatPanel;
            var profile = stat.UserProfileContext;
            Starts.Menu().MenuContext.OpenProfile();
            Assert.True(profile.IsLocalUser);
            // ChangeSignature trims the surrounding spaces, as the next assert and the server
            // check in the test show.
            profile.Signature = "  Hello there ";
            profile.ChangeSignature();
            Assert.Equal("Hello there", profile.Signature);

            var search = Starts.Menu().MenuContext.Search;
            Starts.Menu().MenuContext.OpenSearch();
            Assert.True(EngineHost.RunUntil(() => search.Visible, 5));
            search.SearchPattern = "Fo";
            search.Search();
            // Two letters are rejected as too short, with no search result to wait for.
            Assert.True(search.ShortPatternError);
            search.SearchPattern = foe;
            search.Search();
            // The full nickname matches only the foe. Its row's button opens the foe's profile in
            // the same profile panel.
            Assert.True(EngineHost.RunUntil(() => search.TableContext.Items.Count == 1, 5));
            ((UserCellContext)search.TableContext.Items.Items[0]).ControlButton();
            Assert.True(EngineHost.RunUntil(() => profile.Visible && profile.Name == foe, 5));
            Assert.False(profile.IsLocalUser);

            var abuse = Starts.Menu().MenuContext.AbuseReports;
            bool? sent = null;
            // OnClose hands back whether the report was sent.
            abuse.OnClose += result => sent = result;
            profile.ReportAbuse();
            abuse.ReportOk();
            // Confirming before a type is chosen shows the type error. After a type is picked, the
            // report goes out.
            Assert.True(abuse.ErrorTypeVisible);
            abuse.OnType2();
            abuse.ReportOk();
            Assert.True(EngineHost.RunUntil(() => sent != null, 5));
            Assert.True(sent);
            EngineHost.Quit();
            return client.User.Id;
        }

        /// <summary>
        /// A first start whose new account the server refuses as banned: the ban popup shows.
        /// </summary>
        public static bool BannedAtFirstStart(string master, string dataPath)
        {
            Starts.Boot(master, dataPath);
            Assert.True(EngineHost.RunUntil(() => MainEntryPoint.Instance, 5));
            Starts.PassFirstStartGates(Starts.Menu().ConnectionContext);
            // Captured before the cause is checked, so the test receives whether the popup
            // appeared.
            var shown = EngineHost.RunUntil(() => Starts.Menu().ConnectionContext.BanPopup.Visible, 10);
            Assert.Equal(DisconnectCause.Ban, NetworkManager.Instance.Client.DisconnectedCause);
            EngineHost.Quit();
            return shown;
        }

        public static int Options(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var client = NetworkManager.Instance.Client;
            var options = Starts.Menu().MenuContext.OptionsPanel;
            Starts.Menu().MenuContext.OpenSettings();
            Assert.True(EngineHost.RunUntil(() => options.Settings.Visible, 5));
            Assert.Equal(client.User.Id.ToString(), options.UserId);
            var settings = SettingsDataSerializer.Instance.SettingsData;
            // -1 at a first start, and one press of the notification button turns it to 1.
            Assert.Equal(-1, settings.NotificationsEnabled);
            options.Settings.OnNotification();
            Assert.Equal(1, settings.NotificationsEnabled);

            options.OnPrivacyTab();
            Assert.True(EngineHost.RunUntil(() => options.Privacy.Visible && !options.Settings.Visible, 5));
            options.Privacy.Noone();
            // Choosing no one gives privacy state 2, which the server record shows as
            // PublishingOnlineStatusMode.None.
            Assert.Equal(2, options.Privacy.PrivacyState);
            options.Back();
            Assert.True(EngineHost.RunUntil(() => !options.Visible, 5));
            // The engine runs a little longer after the panel closes so the settings are saved
            // before Quit.
            EngineHost.RunUntil(() => false, 1);
            EngineHost.Quit();
            return client.User.Id;
        }

        /// <summary>
        /// The next start's privacy state and notifications setting, as the options show them.
        /// </summary>
        public static string SavedOptions(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath, false);
            var options = Starts.Menu().MenuContext.OptionsPanel;
            // Read straight from the panel's privacy context and the settings data, without
            // opening the options panel.
            var saved = options.Privacy.PrivacyState + " " + SettingsDataSerializer.Instance.SettingsData.NotificationsEnabled;
            EngineHost.Quit();
            return saved;
        }
    }
}

/*
 * Drives a guild creation form: name entry, a join-status selector and a flag name, all held in
 * EZData properties. TryCreate validates the name locally, turns on the loading indicator and
 * sends a create-or-alter request. In the response callback it either shows an error dialog or
 * opens the new guild's profile, hides the form and submits an achievement. The join status is
 * kept twice, as the enum field sent to the server and as display text, and the handlers update
 * both. Setting Visible in either direction clears the typed name.
 */
using Ninject;
using UnityClient;
using UnityClient.UI;
using EZData;
using System;
using UnityEngine;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer;
using QuaneRel.Socials;
using GuildJoinStatus = QuaneRel.Db.Model.Entities.Guild.JoinStatus;

namespace QuaneRel.Context.Menu.Orden
{
    [Obsolete("Use EditOrdenContext instead")]
    public class CreateOrdenContext : EZData.Context

    {
        /// <summary>
        /// Number of members in the join-status enum; ChangeStatus wraps around at this count.
        /// </summary>
        private readonly int _statusCount;
        private readonly INetworkManager _networkManager;
        private readonly GCManager _gcManager;

        private readonly Property<string> _privateJoinStatusProperty = new Property<string>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateNameProperty = new Property<string>();
        private readonly Property<string> _privateFlagProperty = new Property<string>();
        private readonly Property<Texture2D> _privateOrdenIconProperty = new Property<Texture2D>();
        private readonly Property<string> _privateCountyNameProperty = new Property<string>();
        /// <summary>
        /// The enum value actually sent in the request; JoinStatus holds only its display text.
        /// </summary>
        GuildJoinStatus _joinStatus;


        public CreateOrdenContext(INetworkManager networkManager,GCManager gcManager)
        {
            _networkManager = networkManager;
            _gcManager = gcManager;
            _statusCount = Enum.GetValues(typeof(GuildJoinStatus)).Length;
            // Starts from the enum's default value and shows it via ToString, not the friendly
            // texts ChangeStatus uses.
            JoinStatus = _joinStatus.ToString();
            Flag = "orden_blazon_1";
        }

        [Inject]
        public OrdenContext OrdenContext { get; set; }
        [Inject]
        public DialogPopup DialogPopup { get; set; }
        [Inject]
        public SymbolPopupContext SymbolPopupContext { get; set; }



        public void TryCreate()
        {
            // Requires more than three characters and only ASCII letters, digits and underscores:
            // "abc" is rejected, "abcd" passes. Anything rejected goes to the warning dialog
            // without a request.
            if (Name.Length > 3 && System.Text.RegularExpressions.Regex.IsMatch(Name, @"^[a-zA-Z0-9_]+$"))
            {
                // Loading is switched on before the request and switched off at the end of the
                // callback, for both outcomes.
                LoadingManager.singleton.SetLoading(true);
                // Sends the flag, an empty string, the literal "image", the chosen join status and
                // the name. The result arrives later in the OnReceived handler.
                _networkManager.Client.MasterService.GuildService.Admin.CreateOrAlter(Flag, string.Empty, "image", _joinStatus, Name).OnReceived += delegate (IOperationResult<Operations.Master.GuildCreateOrAlterResponse> response) {
                    if (!response.Result.Success)
                    {
                        Debug.LogError("Couldn't create a guild");
                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show("<color=red>Sorry!</color> That clan name is unavailable. Please choose another and try again.");
                    }
                    else
                    {
                        // Shows the profile filled from the client's current guild data, with true
                        // as the second argument.
                        OrdenContext.MyOrdenProfile.Visible = true;
                        OrdenContext.MyOrdenProfile.UpdateInfo(_networkManager.Client.MasterService.GuildService.Guild, true);
                        // Hiding also clears Name through the Visible setter.
                        Visible = false;
						// The achievement id is the app's bundle identifier plus a fixed suffix,
						// reported with 100.
						_gcManager.SubmitAchievement(Application.bundleIdentifier + ".createorjoinclan", 100, true);
                    }

                    LoadingManager.singleton.SetLoading(false);
                };
            }
            else
            {
                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show("<color=red>Attention!</color> The clan name should consist of no less than 3 valid characters.");
                return;
            }
        }


        public void ChangeStatus()
        {
            // Cycles by integer value: with three members the order is 0, 1, 2, then back to 0.
            // The cast treats the enum values as running without gaps from 0.
            int current = (int)_joinStatus;
            int next;
            if (current < _statusCount - 1)
            {
                next = current + 1;
            }
            else
            {
                next = 0;
            }

            _joinStatus = (GuildJoinStatus)next;
            // Only the three named members get display text; any other value leaves JoinStatus
            // unchanged.
            switch (_joinStatus)
            {
                case GuildJoinStatus.Anyone:
                    JoinStatus = "Anyone";
                    break;
                case GuildJoinStatus.WithApproval:
                    JoinStatus = "With approval";
                    break;
                case GuildJoinStatus.WithInvite:
                    JoinStatus = "With invite";
                    break;
            }
        }

        /// <summary>
        /// These direct handlers set the text and the enum together, without cycling.
        /// </summary>
        public void OnAnyOne()
        {
            JoinStatus = "Anyone";
            _joinStatus = GuildJoinStatus.Anyone;
        }

        public void OnWithApproval()
        {
            JoinStatus = "With approval";
            _joinStatus = GuildJoinStatus.WithApproval;
        }

        public void OnWithInvite()
        {
            JoinStatus = "With invite";
            _joinStatus = GuildJoinStatus.WithInvite;
        }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        [Inject]
        public BadgeScreenContext BadgeScreen { get; set; }

        public void ChooseFlag()
        {
        }

        void UpdateIcon()
        {
            // Builds the flag name from the symbol popup's selection, using the same prefix as the
            // constructor's default. The country name comes from the user's stored country.
            Flag = "orden_blazon_" + SymbolPopupContext.SelectedName;
            CountryName = Language.GetCountry(_networkManager.Client.User.DbEntity.Country).name;
        }


        public void ChooseCountry()
        {
            SimpleLogger.Logger.Log("Not implemented");
        }

        public Property<string> JoinStatusProperty
        {
            get { return _privateJoinStatusProperty; }
        }

        public string JoinStatus
        {
            get { return JoinStatusProperty.GetValue(); }
            set { JoinStatusProperty.SetValue(value); }
        }


        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            // Clears Name on every assignment, so both opening and closing the form leave an empty
            // name.
            set
            {
                VisibleProperty.SetValue(value);
                Name = string.Empty;
            }
        }

        public Property<string> NameProperty
        {
            get { return _privateNameProperty; }
        }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        public Property<string> FlagProperty
        {
            get { return _privateFlagProperty; }
        }

        public string Flag
        {
            get { return FlagProperty.GetValue(); }
            set { FlagProperty.SetValue(value); }
        }

        public Property<Texture2D> OrdenIconProperty
        {
            get { return _privateOrdenIconProperty; }
        }

        public Texture2D OrdenIcon
        {
            get { return OrdenIconProperty.GetValue(); }
            set { OrdenIconProperty.SetValue(value); }
        }

        /// <summary>
        /// Backing property for CountryName.
        /// </summary>
        public Property<string> CountyNameProperty
        {
            get { return _privateCountyNameProperty; }
        }

        public string CountryName
        {
            get { return CountyNameProperty.GetValue(); }
            set { CountyNameProperty.SetValue(value); }
        }
    }
}

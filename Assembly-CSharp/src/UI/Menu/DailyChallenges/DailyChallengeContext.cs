/*
 * Backs a popup that lists the user's challenges as ChallengeContext cards. The constructor fills
 * the list from the challenge service and subscribes to its added and updated events. Dispose
 * removes those subscriptions. Initialize starts a countdown timer once the injected Timer is
 * available. Each card's Collect calls back into CollectChallenge, which sends a network request.
 * When the request succeeds, it removes the card and queues the reward items into CollectedPopup.
 * Changes to visibility switch the timer's string reloading on or off and centre the first card
 * the first time the popup is shown.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Client.Challenges;
using QuaneRel.Common;
using QuaneRel.Shared;
using QuaneRel.Utils;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using Ninject;
using SimpleLogger;

namespace UI.Menu.DailyChallenges
{
    /// <summary>
    /// The PopupQueue shows this context as a popup through ShowPopup and ClosePopup. The
    /// ShadowPopup also registers it from the constructor.
    /// </summary>
    [System.Obsolete("Use ChallengeStackContext instead")]
    public class DailyChallengeContext : Context, IInitializable, System.IDisposable, IVisible, IQueablePopup
    {
        #region Fields
        private readonly INetworkManager _networkManager;
        private readonly RewardParser _parser;
  

        /// <summary>
        /// Holds the injected timer so that bindings can follow it. The Timer property reads and
        /// writes through this field.
        /// </summary>
        public readonly VariableContext<ITimer> TimerEzVariableContext = new VariableContext<ITimer>();
        
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Each card receives this context so that its Collect can route back to CollectChallenge.
        /// Every event handler attached here is detached in Dispose, and the two lists must stay in
        /// step.
        /// </summary>
        public DailyChallengeContext(INetworkManager networkManager, RewardParser parser, ShadowPopup shadowPopup)
        {
            _networkManager = networkManager;
            _parser = parser;

            shadowPopup.Register(this);
            // The remaining-missions count is read again after a challenge is added and after a
            // successful collect, so it follows the service's count.
            LeftMissions = _networkManager.Client.MasterService.ChallengeService.TodayAvailableChallenges;

            foreach (UserChallengeData challenge in _networkManager.Client.MasterService.ChallengeService.Challenges)
            {
                Challenges.Add(new ChallengeContext(challenge, this, _parser));
            }

            _networkManager.Client.MasterService.ChallengeService.OnChallengeAdded +=
                new TypedEventHandler<ChallengeService, UserChallengeData>(ChallengeAdded);

            _networkManager.Client.MasterService.ChallengeService.OnChallengeUpdated +=
                new TypedEventHandler<ChallengeService, UserChallengeData>(ChallengeUpdated);

            // Subscribed last, after the list is filled, so that the first-show centring in the
            // handler can find existing cards.
            VisibleProperty.OnChange += visibleProperty_OnChange;
        }

        #endregion Constructors

        #region Properties
        #region Timer

        /// <summary>
        /// Gets or sets the Timer value of the TimerEzVariableContext VariableContext
        /// </summary>
        [Inject]
        public ITimer Timer
        {
            // Timer is property-injected, so it is null during the constructor. InitTimer and the
            // visibility handler depend on injection having happened before they run.
            get { return TimerEzVariableContext.Value; }
            set { TimerEzVariableContext.Value = value; }
        }

        #endregion

        #region Visible

        /// <summary>
        /// Gets the VisibleProperty of the object
        /// </summary>
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        /// <summary>
        /// Gets or sets the Visible of the object
        /// </summary>
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        #endregion

        #region Challenges

        /// <summary>
        /// Gets the ChallengesProperty of the object
        /// </summary>
        public Collection<ChallengeContext> Challenges
        {
            get { return _privateChallenges; }
        }

        #endregion

        #region LeftMissions

        /// <summary>
        /// Gets the LeftMissionsProperty of the object
        /// </summary>
        public Property<int> LeftMissionsProperty
        {
            get { return _privateLeftMissionsProperty; }
        }

        /// <summary>
        /// Gets or sets the LeftMissions of the object
        /// </summary>
        public int LeftMissions
        {
            get { return LeftMissionsProperty.GetValue(); }
            set { LeftMissionsProperty.SetValue(value); }
        }

        #endregion
        #endregion

        #region Other Properties
        #region PopupQueue

        /// <summary>
        /// Gets or sets the PopupQueue Controller
        /// </summary>
        [Inject]
        public PopupQueue PopupQueue { get; set; }

        /// <summary>
        /// Gets or sets the CollectedPopup Controller to show the awards for collecting challenges
        /// </summary>
        [Inject]
        public CollectedPopup CollectedPopup { get; set; }

        /// <summary>
        /// Gets or sets the HeaderContext Controller
        /// </summary>
        [Inject]
        public HeaderContext HeaderContext { get; set; }

        #endregion
        #endregion

        #region Methods
        private void InitTimer()
        {
            // The timer runs only when the service holds at least one challenge. With an empty
            // list, Timer.Run is never called from here.
            if (_networkManager.Client.MasterService.ChallengeService.Challenges.Length>0)
            {
                // The span is the time left until the next occurrence of the static-data reset
                // hour, as SharedUtilities computes it in milliseconds.
                System.TimeSpan span = System.TimeSpan.FromMilliseconds(SharedUtilities.GetMillisecondsToNextHourApproach(_networkManager.Client.StaticData.ChallengesResetAtHour));
                Timer.Run(span);
                Logger.Log("Span = " + span);
            }
            
        }
        
        #endregion Methods

        #region Event Handlers
        private void visibleProperty_OnChange()
        {
            // The timer refreshes its display string only while the popup is visible.
            Timer.EnableStringReloading = Visible;
            // _init limits centring to the first time the popup becomes visible with at least one
            // card. The Count check stops GetItem(0) from running on an empty collection. The
            // first card's bound GameObject must carry a CenterOnClick component.
            if (Visible&&!_init&&Challenges.Count>0)
            {
                _init = true;
                Challenges.GetItem(0).BindedGameObject.GetComponent<CenterOnClick>().Center();
            }
        }

        /// <summary>
        /// Set once and never cleared in this class, so later showings keep the user's scroll
        /// position.
        /// </summary>
        private bool _init = false;

        private void ChallengeCompleted(ChallengeService service, UserChallengeData challange)
        {
            Logger.Log("Challenge completed: " + challange.ChallengeSettings.DbEntity.Name);

            foreach (ChallengeContext cont in Challenges.Items)
            {
                if (cont.Id == challange.UserChallenge.Id)
                {
                    cont.CollectVisible = true;
                    UpdateUnreadedNotifications();
                    break;
                }
            }
        }

        /// <summary>
        /// Appends a card with no check for an existing Id, so two events for the same challenge
        /// produce two cards.
        /// </summary>
        private void ChallengeAdded(ChallengeService service, UserChallengeData challange)
        {
            var chalCont = new ChallengeContext(challange, this, _parser);
            Challenges.Add(chalCont);
            LeftMissions = _networkManager.Client.MasterService.ChallengeService.TodayAvailableChallenges;

        }

        private void ChallengeUpdated(ChallengeService service, UserChallengeData data)
        {
            // The loop does not break, so every card whose Id matches is reloaded. If no card
            // matches, the update is ignored.
            foreach (ChallengeContext cont in Challenges.Items)
            {
                if (cont.Id == data.UserChallenge.Id)
                {
                    Logger.Log("User counter = " + data.UserChallenge.Counter);
                    cont.ReloadValues(data);
                    UpdateUnreadedNotifications();
                    
                }
            }

        }


        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// The delegate runs when the server answers. The request succeeds only when HasResult and
        /// Result are both true.
        /// </summary>
        public void CollectChallenge(ChallengeContext chalCard)
        {
            _networkManager.Client.MasterService.ChallengeService.CollectChallenge(chalCard.Info).OnReceived +=
                delegate(IOperationResult<bool> res)
                {
                    if (res.HasResult && res.Result)
                    {
                        Logger.Log("Collect challange " + chalCard.Info.ChallengeSettings.DbEntity.Name);

                        // Id is fixed when the card is created, while Info is replaced in
                        // ReloadValues. The card is removed only when its current Info still
                        // carries that Id.
                        if (chalCard.Info.UserChallenge.Id == chalCard.Id)
                        {
                            Challenges.Remove(chalCard);

                            LeftMissions = _networkManager.Client.MasterService.ChallengeService.TodayAvailableChallenges;
                        }

                        // Makes sure CollectedPopup is shown only when at least one item was
                        // queued.
                        bool shouldShow = false;
                        // Coins is non-null only when the reward's coin amount is above zero. For
                        // example, with Coins 50 and Gold 0, a single "+ 50" gold item is queued
                        // and the crystals branch is skipped.
                        if (chalCard.Coins != null)
                        {
                            CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold,
                                RewardParser.GetSpriteBase(CollectedPopup.Item.Gold),
                                "+ " + chalCard.Coins.Value));
                            shouldShow = true;
                        }
                        if (chalCard.Crystals != null)
                        {
                            CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Crystals,
                                RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals),
                                "+ " + chalCard.Crystals.Value));
                            shouldShow = true;
                        }
                        // ChallengeContext.Chest returns null, so the else branch runs whenever
                        // Reward is set. The parsed items are added on top of any coin and crystal
                        // items.
                        if (chalCard.Chest != null)
                        {
                            CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold,
                                RewardParser.GetSpriteBase(CollectedPopup.Item.Gold),
                                Language.Get("REWARD_CHEST", "localization"))); 
                            shouldShow = true;
                        }
                        else if (chalCard.Reward != null)
                        {
                            var items = _parser.Parse(chalCard.Reward, false);
                            foreach (var item in items)
                            {
                                CollectedPopup.AddItem(item);
                            }
        
                            // An empty parse result leaves shouldShow as the coin and crystal
                            // checks set it.
                            if (items.Length > 0)
                                shouldShow = true;
                        }

                        if (shouldShow)
                            CollectedPopup.Show();
                    }
                    else
                    {
                        // On failure the card stays in the list, and the message is written both
                        // to the logger and to the Unity console.
                        Logger.Log(Logger.Level.Error, "Collect challange failed, " + chalCard.Info.ChallengeSettings.DbEntity.Name);
                        Debug.LogError("Collect challange failed, " + chalCard.Info.ChallengeSettings.DbEntity.Name);
                    }
                };
        }

      

        #endregion Public Methods

        #region Privates
        private void UpdateUnreadedNotifications()
        {
            if (Visible)
            {
                return;
            }
        }

        #endregion Privates
        #region IInitializable Members

        public void Initialize()
        {
            InitTimer();
        }

        #endregion IInitializable Members
        #region Disposable Members

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through an
        /// IDisposable reference. It detaches the visibility, added and updated handlers attached
        /// in the constructor.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _networkManager.Client.MasterService.ChallengeService.OnChallengeAdded -=
                ChallengeAdded;

            _networkManager.Client.MasterService.ChallengeService.OnChallengeUpdated -=
                ChallengeUpdated;
        }

        #endregion Disposable Members

        #region Properties
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        /// <summary>
        /// Each entry is the card view for one challenge. Entries are matched to service events by
        /// the Id set at construction.
        /// </summary>
        private readonly Collection<ChallengeContext> _privateChallenges = new Collection<ChallengeContext>();

        private readonly Property<int> _privateLeftMissionsProperty = new Property<int>();

        #endregion

        #region IQueablePopup Members

        #region PopupQueue Dependency Injection

        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        #endregion

        /// <summary>
        /// Logs the close and then takes the popup out of the PopupQueue through ClosePopup.
        /// </summary>
        public void Close()
        {
            Logger.Log("DCh: Close");
            ClosePopup();
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }


        #endregion
    }
}

/*
 * Builds the list of talent card products for the store's card tab and counts down to the next
 * refresh. Configure rebuilds Talents from StoreManager's card packages and matches each pack, by
 * item id, to its static ability and to the user's owned ability. It then subscribes to purchase
 * notifications again and restarts a one-second timer. Each tick shortens the remaining time, and
 * at zero it calls Configure again. Dispose stops both the subscription and the timer.
 */
using System;
using System.Linq;
using EZData;
using QuaneRel.Client.Serialization;
using QuaneRel.Client.Store;
using QuaneRel.Utils;
using UniRx;

namespace QuaneRel.Store
{
    public class TalentCardTabContext : EZData.Context, IDisposable
    {
        private IDisposable _disposable = Disposable.Empty;
        private TimeSpan _time;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly Property<string> _privateRemainTimeProperty = new Property<string>();
        private readonly Collection<TalentCardStoreProduct> _privateTalents = new Collection<TalentCardStoreProduct>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        [Ninject.Inject] public TalentCardPurchasePopup TalentCardPurchasePopup { get; set; }

        [Ninject.Inject] public StoreManager StoreManager { get; set; }


        public void Configure()
        {
            Talents.Clear();

            // This is a deferred LINQ query, so the foreach below and the later First() call each
            // run the filter again.
            var talentPacks = StoreManager
                .GetAllStorePackages()
                .Where(p => p.StoreItemType == QuaneRel.Db.Model.Entities.Static.StoreItemType.Cards);

            var talent = StoreManager.GetAllAbilities();
            var userTalent = StoreManager.GetAllUserAbilities();

            foreach (var pack in talentPacks)
            {
                QuaneRel.Db.Model.Entities.UserAbility userAbility = null;
                QuaneRel.Db.Model.Entities.Static.Ability staticAbility = null;

                // If several entries match, the last one wins. With no match the value stays null
                // and TalentContext handles it.
                foreach (var item in talent)
                {
                    if (pack.ItemId == item.Id)
                    {
                        staticAbility = item;
                    }
                }

                foreach (var item in userTalent)
                {
                    // AbilityId is nullable, and .Value throws when it is unset, so every user
                    // ability listed here needs one.
                    if (pack.ItemId == item.AbilityId.Value)
                    {
                        userAbility = item;
                    }
                }

                Talents.Add(new TalentCardStoreProduct(StoreManager, pack)
                {
                    Price = pack.Price,
                    CommonProductId = pack.Id,
                    TalentContext = new TalentContext(userAbility, staticAbility, pack)
                });
            }

            // Configure runs again on every refresh, so old subscriptions are cleared first and
            // only one purchase handler stays active.
            Unsubscribe();
            Subscribe();

            // First() throws if no card package exists. The refresh anchor is the time of day of
            // the first pack's generation time.
            var refreshDate = talentPacks.First().GenerationTime.Value.TimeOfDay;
            var timeToRefresh = TimeSpan.FromSeconds(StoreManager.GetSecondsTillTalentRefresh());

            StartTimerTillTalentReset(refreshDate, timeToRefresh, StoreManager.GetUtcTime().TimeOfDay);
        }

        private void StartTimerTillTalentReset(TimeSpan startTime, TimeSpan timeTillRefresh, TimeSpan serverTime)
        {
            // Stops any previous countdown, so repeated Configure calls never leave two timers
            // running.
            _disposable.Dispose();
            // Example: start 10:00, three hours until refresh and server time 12:00 give 1:00
            // remaining. When the server time of day is earlier than the start, one day is
            // subtracted.
            _time = startTime + timeTillRefresh - serverTime;
            if (serverTime < startTime)
            {
                _time -= TimeSpan.FromDays(1);
            }

            _disposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => { UpdateTimer(); });
        }

        private void Subscribe()
        {
            StoreManager.TalentPurchased.Subscribe(TalentPurchased).AddTo(_disposables);
        }

        private void Unsubscribe()
        {
            _disposables.Clear();
        }

        /// <summary>
        /// Every product checks its price again, because a purchase changes currency. Only a
        /// product whose pack item id equals the bought ability id also updates its talent data. A
        /// null AbilityId matches none.
        /// </summary>
        private void TalentPurchased(QuaneRel.Db.Model.Entities.UserAbility talent)
        {
            for (var i = 0; i < Talents.Count; i++)
            {
                Talents.GetItem(i).PriceCheck();

                if (talent.AbilityId == Talents.GetItem(i).Pack.ItemId)
                {
                    Talents.GetItem(i).TalentPurchased(talent);
                }
            }
        }

        private void UpdateTimer()
        {
            _time -= TimeSpan.FromSeconds(1);

            // Configure resets _time, so the text set below shows the new countdown.
            if (_time <= TimeSpan.Zero)
            {
                Configure();
            }

            RemainTime = TimerUtils.CovertTimeSpanToString(_time, false, false, true);
        }

        public void Dispose()
        {
            Unsubscribe();
            _disposable.Dispose();
        }

        public Property<string> RemainTimeProperty
        {
            get { return _privateRemainTimeProperty; }
        }

        public string RemainTime
        {
            get { return RemainTimeProperty.GetValue(); }
            set { RemainTimeProperty.SetValue(value); }
        }

        public Collection<TalentCardStoreProduct> Talents
        {
            get { return _privateTalents; }
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }
}

/*
 * Drives a reward popup that reveals a chest's contents one card per tap. Show fills Items from
 * the injected Content, with talent cards first and then currency rewards, resets the reveal index
 * to -1 and queues the popup. Each OnRandomTap reveals the next item. After the last item, ShowAll
 * plays the chest opening, trims the list to twelve and, 30 frames later, sets AllShown so the
 * next tap closes the popup. The view binds to the EZData properties, and both animators must be
 * assigned before Show, because setup and reveal call into them.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.UserInfo;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.Messaging;
using UnityEngine;

namespace QuaneRel.Chests
{
    public class CollectChestContentContext : EZData.Context, IQueablePopup, IVisible
    {
        /// <summary>
        /// Only its soft balance is read, once per Show, when Content is configured.
        /// </summary>
        private readonly IGameCurrency _gameCurrency;
        /// <summary>
        /// Index of the item currently revealed: -1 means none yet, and ShowAll pushes it to the
        /// pre-trim Items.Count so later taps skip further reveals.
        /// </summary>
        private int _curIndex;
        /// <summary>
        /// Upper bound on how many items stay in Items once everything is shown;
        /// PrepareTalentCardToShowItAll removes items from the front until this is met.
        /// </summary>
        private const int _MAX_CARD_TO_SHOW = 12;

        /// <summary>
        /// Counted in frames, not seconds, because ShowAll waits with Observable.TimerFrame before
        /// setting AllShown.
        /// </summary>
        private const int CHEST_ANIMATION_DURATION = 30;

        public CollectChestContentContext(IGameCurrency gameCurrency)
        {
            _gameCurrency = gameCurrency;
        }

        public UserChest Chest { get; private set; }

        public void Show(UserChest userChest)
        {
            Chest = userChest;
            // A null chest still overwrites Chest, then returns before any logging or setup, so
            // nothing is queued.
            if (userChest == null)
            {
                return;
            }
            SimpleLogger.Logger.Log<CollectChestContentContext>("Show -> , chest id = " + userChest.Id + ", talents count = " + userChest.Abilities.Count + ", coins = " + userChest.Coins);

            // The index is reset before InitAllContent so the counter reads '0 / N', and AllShown
            // is cleared before queueing so the first tap reveals a card instead of closing.
            _curIndex = -1;
            InitAllContent(userChest);
            AllShown = false;
            
            ShowPopup();
        }

        // Сначала инициализировать все сразу (чтобы не переинициализировать при каждой карточке)
        private void InitAllContent(UserChest userChest)
        {
            // Needs Content, ChestAnimator and the chest's ChestType to be non-null; the card is
            // hidden and the animator rebound before the new chest's data is read.
            SimpleLogger.Logger.Log<CollectChestContentContext>("Init (before open): chets name <" + userChest.ChestType.Name + ">");
            CardVisability = false;   // Сначала прячем
            ChestAnimator.Rebind();   // Если по какой-то причине на аниматоре уже проигрывается анимация, возвращаем его в исходное состояние

            // The icon is a sprite name, not a sprite; for example, a type named 'Wooden' gives
            // 'chest_wooden'.
            ChestIcon = "chest_" + userChest.ChestType.Name.ToLower();
            ChestType = userChest.ChestType.Id;
            // Content builds TalentCards and CurrencyRewards from the chest and the current soft
            // balance; the loops below copy both into one flat Items list.
            Content.Configure(userChest, _gameCurrency.Soft.Value);

            // Cleared first so a second Show does not append to the previous chest's items.
            Items.Clear();
            // Talent cards go in first, so they are revealed first and are also the entries
            // PrepareTalentCardToShowItAll drops when trimming.
            for (int i = 0, count = Content.TalentCards.Count; i < count; i++)
            {
                Items.Add(Content.TalentCards.GetItem(i));
            }

            for (int i = 0, count = Content.CurrencyRewards.Count; i < count; i++)
            {
                Items.Add(Content.CurrencyRewards.GetItem(i));
            }

            // With _curIndex at -1 this reads '0 / N'; for example, 3 talent cards and 2 currency
            // rewards give '0 / 5'.
            ItemCounter = (_curIndex + 1) + " / " + Items.Count;
        }

        public void ShowNext()
        {
            // There is no bounds check here, because OnRandomTap only calls this while _curIndex <
            // Items.Count - 1, so the incremented index stays inside Items.
            _curIndex++;
            SimpleLogger.Logger.Log<CollectChestContentContext>("ShowNext: ind " + _curIndex);
            // Shows the 1-based position; for example, the third tap on five items gives '3 / 5'.
            ItemCounter = (_curIndex + 1) + " / " + Items.Count;
            Current = Items.GetItem(_curIndex);
            CardVisability = true;
            if (_curIndex >= 0)
            {
                CardAnimator.SetTrigger("Popup");
            }

            // The chest's OpenCard trigger fires only with the first revealed card, and later
            // cards play only the card's Popup trigger.
            if (_curIndex == 0)
            {
                ChestAnimator.SetTrigger("OpenCard");
            }
        }

        public void ShowAll()
        {
            // Guards repeated calls: once _curIndex has been set to Items.Count, later taps land
            // here and return, which also ignores taps during the 30-frame wait.
            if (_curIndex >= Items.Count)
            {
                return;
            }

            SimpleLogger.Logger.Log<CollectChestContentContext>("ShowAll");
            // Set before trimming, so with 15 items _curIndex becomes 15 while Items shrinks to
            // 12, which keeps the guard above true.
            _curIndex = Items.Count;
            PrepareTalentCardToShowItAll();
            ChestAnimator.SetTrigger("Open");
            // AllShown flips only after the frame count has passed; until then, taps reach ShowAll
            // and return early.
            Observable.TimerFrame(CHEST_ANIMATION_DURATION).Subscribe(_ =>
            {
                AllShown = true;
            });
        }

        public void CollectAll()
        {
            // Collecting only closes the popup; ClosePopup empties the items and posts the close
            // message.
            SimpleLogger.Logger.Log<CollectChestContentContext>("CollectAll");
            ClosePopup();
        }

        private void PrepareTalentCardToShowItAll()
        {
            // Removes from index 0, so with 15 items the first three entries go and the last
            // twelve remain.
            if (Items.Count <= _MAX_CARD_TO_SHOW)
            {
                return;
            }

            while (Items.Count > _MAX_CARD_TO_SHOW)
            {
                var rewToRemove = Items.GetItem(0);
                Items.Remove(rewToRemove);
            }
        }

        public void OnRandomTap()
        {
            // Tap order with N items: the first N taps reveal one item each, tap N+1 runs ShowAll,
            // taps before the timer fires are ignored, and the first tap after AllShown closes the
            // popup. With no items, the first tap goes straight to ShowAll.
            if (AllShown)
            {
                CollectAll();
                return;
            }

            if (_curIndex < Items.Count - 1)
            {
                ShowNext();
            }
            else
            {
                ShowAll();
            }
        }

        #region IQueablePopup

        /// <summary>
        /// Filled by Ninject property injection; ShowPopup and ClosePopup both need it set.
        /// </summary>
        [Inject]
        public PopupQueue PopupQueue { get; set; }

        public void ShowPopup()
        {
            // Showing hands this context to the queue instead of setting Visible directly.
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            
            SimpleLogger.Logger.Log<CollectChestContentContext>("Close");
            // Items and Current are emptied here, so a later Show starts from an empty list.
            Items.Clear();
            Current = null;
            PopupQueue.RemoveFromQueue(this);
            ((IMessageBusPoster)MessageBus.Global).Post(this, new CollectChestScreenCloseMessage());
        }

        #endregion

        /// <summary>
        /// Each bindable value below pairs a plain property with an EZData Property the view binds
        /// to; the plain setter goes through SetValue, so bound views see the change.
        /// </summary>
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool AllShown
        {
            get { return AllShownProperty.GetValue(); }
            set { AllShownProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateAllShownProperty = new Property<bool>();

        public Property<bool> AllShownProperty { get { return _privateAllShownProperty; } }

        public bool CardVisability
        {
            get { return CardVisabilityProperty.GetValue(); }
            set { CardVisabilityProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateCardVisabilityProperty = new Property<bool>();

        public Property<bool> CardVisabilityProperty { get { return _privateCardVisabilityProperty; } }

        /// <summary>
        /// Content is wrapped in a VariableContext so the view can bind into the nested
        /// ChestContentContext; the injected setter stores into it.
        /// </summary>
        public readonly VariableContext<ChestContentContext> ContentEzVariableContext = new VariableContext<ChestContentContext>();

        [Inject]
        public ChestContentContext Content
        {
            get { return ContentEzVariableContext.Value; }
            set { ContentEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Holds the item being revealed; ShowNext sets it and ClosePopup resets it to null.
        /// </summary>
        public readonly VariableContext<EZData.Context> CurrentEzVariableContext = new VariableContext<EZData.Context>();

        public EZData.Context Current
        {
            get { return CurrentEzVariableContext.Value; }
            set { CurrentEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Flat reveal list shared by ShowNext, ShowAll and the counter, with talent cards ahead of
        /// currency rewards.
        /// </summary>
        private readonly Collection<EZData.Context> _privateItems = new Collection<EZData.Context>();

        public Collection<EZData.Context> Items { get { return _privateItems; } }

        public string ChestIcon
        {
            get { return ChestIconProperty.GetValue(); }
            set { ChestIconProperty.SetValue(value); }
        }

        private readonly Property<string> _privateChestIconProperty = new Property<string>();

        public Property<string> ChestIconProperty { get { return _privateChestIconProperty; } }

        public string ItemCounter
        {
            get { return ItemCounterProperty.GetValue(); }
            set { ItemCounterProperty.SetValue(value); }
        }

        private readonly Property<string> _privateItemCounterProperty = new Property<string>();

        public Property<string> ItemCounterProperty { get { return _privateItemCounterProperty; } }

        /// <summary>
        /// Both animators are set from outside and are called by InitAllContent, ShowNext and
        /// ShowAll without null checks.
        /// </summary>
        public Animator ChestAnimator
        {
            get { return ChestAnimatorProperty.GetValue(); }
            set { ChestAnimatorProperty.SetValue(value); }
        }

        private readonly Property<Animator> _privateChestAnimatorProperty = new Property<Animator>();

        public Property<Animator> ChestAnimatorProperty { get { return _privateChestAnimatorProperty; } }

        public Animator CardAnimator
        {
            get { return CardAnimatorProperty.GetValue(); }
            set { CardAnimatorProperty.SetValue(value); }
        }

        private readonly Property<Animator> _privateCardAnimatorProperty = new Property<Animator>();

        public Property<Animator> CardAnimatorProperty { get { return _privateCardAnimatorProperty; } }

        /// <summary>
        /// Chest type id, copied from ChestType.Id in InitAllContent.
        /// </summary>
        public int ChestType
        {
            get { return ChestTypeProperty.GetValue(); }
            set { ChestTypeProperty.SetValue(value); }
        }

        private readonly Property<int> _privateChestTypeProperty = new Property<int>();

        public Property<int> ChestTypeProperty { get { return _privateChestTypeProperty; } }
    }
}

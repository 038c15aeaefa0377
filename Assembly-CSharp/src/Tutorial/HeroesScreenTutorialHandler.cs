/*
 * Runs the phase-3 tutorial on the heroes screen around upgrading the Sword armor, resuming at the
 * step saved in TutorialDataHandler.Phase3Step. Show waits until the armor grid holds 7 items,
 * selects the Sword, hooks the store and animation events, then jumps to the saved step. Step 0
 * asks for an upgrade, step 1 follows delivery, step 2 follows fitting, and step 3 shows a final
 * info message. Each step handler writes its number back to Phase3Step, so reopening resumes
 * there. Closing the info message marks the phase completed, unhooks all events, enables ads and
 * configures TutorialEventMediator.
 */
using QuaneRel.FuseboxxAds;
using QuaneRel.Shared;
using QuaneRel.UI;
using QuaneRel.UI.Menu.Heroes;
using Ninject;
using Tutorial.EventSystem;
using UnityClient.UI;
using UniRx;
using UnityClient;

namespace Tutorial
{
    public class HeroesScreenTutorialHandler : TutorialHandler
    {
        private readonly INetworkManager _networkManager;

        private int _swordIndex;
        private int _step;

        [Inject]
        public TutorialEventMediator TutorialEventMediator { get; set; }

        [Inject]
        public HeroesScreenContext HeroesScreen { get; set; }

        [Inject]
        public HeaderContext Header { get; set; }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        public HeroesScreenTutorialHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// When this handler is the first loaded, it opens the heroes window itself if that window
        /// is not already visible.
        /// </summary>
        protected override void DoWhenLoadAsFirst()
        {
            base.DoWhenLoadAsFirst();

            if (!HeroesScreen.Visible)
            {
                WindowsHandler.ShowWindowByName(WindowType.Heroes, true);
            }
        }

        public override void Show()
        {
            base.Show();

            // Records this handler as the current phase-3 handler.
            SaveCurrentHandlerToPhase3();

            var disposables = new CompositeDisposable();

            // Armor count is polled every Update frame; the Sword lookup below needs the grid
            // filled, so nothing runs until the count reaches 7.
            HeroesScreen.ArmorsGrid.Armors
                .ObserveEveryValueChanged(v => v.Count, frameCountMonitor: FrameCountType.Update)
                .Where(v => v == 7)
                .Subscribe(_ =>
                {
                    // The Sword is found by its armor title and selected; every later tip and
                    // event hook uses SelectedItem, so they all refer to this item.
                    _swordIndex = HeroesScreen.ArmorsGrid.Armors.Items.IndexOf(i => i.Armor.Title.Equals("Sword"));
                    HeroesScreen.ArmorsGrid.Armors.SelectItem(_swordIndex);
                    HeroesScreen.ArmorsGrid.Armors.SelectedItem.SelectArmor(false);
                    HeroesScreen.ArmorsGrid.Armors.SelectedItem.ArmorStore.DeliverySuccessor.OnActivated += DeliverySuccessor_OnActivated;
                    HeroesScreen.ArmorsGrid.Armors.SelectedItem.ArmorStore.FitSuccessor.OnActivated += FitSuccessor_OnActivated;

                    HeroesScreen.OnArmorCompleteAnimationStarted += OnArmorCompleteAnimationStarted;
                    HeroesScreen.OnArmorCompleteAnimationFinished += OnArmorCompleteAnimationFinished;

                    _step = TutorialDataHandler.Phase3Step;

                    // On resume at step 2 or 3, any element still active from a former step is
                    // cleared before the new tip is shown.
                    if (_step > 1)
                    {
                        TutorialTip.Instance.DeactivateCurrentInteractableElement();
                    }
                    // The battle button stays hidden until the info message at step 3 is closed.
                    HeroesScreen.BattleButtonVisible = false;

                    // Resume dispatch: for example a saved step of 1 calls
                    // DeliverySuccessor_OnActivated directly, exactly as if delivery had just
                    // happened.
                    if (_step == 0)
                    {
                        ShowUpgrade();
                    }
                    else if (_step == 1)
                    {
                        DeliverySuccessor_OnActivated();
                    }
                    else if (_step == 2)
                    {
                        FitSuccessor_OnActivated();
                    }
                    else if (_step == 3)
                    {
                        ShowInfo();
                    }

                    // Clearing disposes the count subscription, so this setup runs only once per
                    // Show.
                    disposables.Clear();
                })
                .AddTo(disposables);
        }

        private void ShowUpgrade()
        {
            HeroesScreen.InteractableAttributes.Activate();
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(9);

            TutorialTip.Instance.SetSize(564, 194);
            TutorialTip.Instance.ActivateInteractableElement(HeroesScreen.ArmorsGrid.Armors.SelectedItem.TipInteractable, 0.5f, 0.45f, GetTextByKey("UPGRADE_SPECIAL"));
        }

        /// <summary>
        /// Runs on the delivery event and on resume at step 1; it saves step 1 and shows the
        /// quick-training tip.
        /// </summary>
        private void DeliverySuccessor_OnActivated()
        {
            _step = 1;
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(10);

            TutorialDataHandler.Phase3Step = _step;

            TutorialTip.Instance.SetSize(521, 194);
            TutorialTip.Instance.ActivateInteractableElement(HeroesScreen.ArmorsGrid.Armors.SelectedItem.TipInteractable, 0.5f, 0.45f, GetTextByKey("QUICK_TRAINING"));
        }

        /// <summary>
        /// Step 3 is saved as soon as the completion animation starts, so a restart during the
        /// animation resumes at the info message.
        /// </summary>
        private void OnArmorCompleteAnimationStarted()
        {
            _step = 3;
            TutorialDataHandler.Phase3Step = _step;

            // Header touches are blocked and the tip hidden while the animation plays, then
            // restored in OnArmorCompleteAnimationFinished.
            Header.TouchEnabled = false;

            TutorialTip.Instance.Visible = false;
        }

        private void OnArmorCompleteAnimationFinished()
        {
            TutorialTip.Instance.Visible = true;
            ShowInfo();

            Header.TouchEnabled = true;
        }

        private void FitSuccessor_OnActivated()
        {
            _step = 2;
            TutorialDataHandler.Phase3Step = _step;

            TutorialTip.Instance.ResetSize();

            // The upgrade tip is shown 25 Update frames after fitting; the timer is added to the
            // base CompositeDisposable.
            UniRx.Observable.TimerFrame(25, FrameCountType.Update).Subscribe(
                    _ =>
                    {
                        TutorialTip.Instance.SetSize(564, 194);
                        TutorialTip.Instance.ActivateInteractableElement(HeroesScreen.ArmorsGrid.Armors.SelectedItem.TipInteractable, 0.5f, 0.45f, GetTextByKey("UPGRADE_SPECIAL"));
                    })
                .AddTo(CompositeDisposable);
        }

        private void ShowInfo()
        {
            _step = 3;
            TutorialDataHandler.Phase3Step = _step;

            HeroesScreen.InteractableAttributes.Deactivate();
            Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(11);

            // The nickname is wrapped in a rich-text color tag and passed as the single argument
            // of the localized INFO_ARMORY format string.
            var nickname = "<color=#FFD400FF>" + _networkManager.Client.User.DbEntity.Nickname + "</color>";
            var message = string.Format(GetTextByKey("INFO_ARMORY"), nickname);

            TutorialTip.Instance.SetSize(820, 285);
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.5f,
                message,
                () =>
                {
                    TutorialTip.Instance.Visible = false;

                    // Closing the message ends phase 3: completion is saved before the battle
                    // button returns.
                    TutorialDataHandler.IsPhase3Completed = PhaseResult.Completed;

                    HeroesScreen.BattleButtonVisible = true;
                    HeroesScreen.Animator.SetTrigger("battle.in");

                    TutorialTip.Instance.DeactivateCurrentInteractableElement();
                    Tutorial.TutorialDataHandler.Instance.FuseRegisterTutorialStep(12);

                    // Unhooking goes through SelectedItem, so it matches the earlier subscriptions
                    // only while the Sword item is still the selected one.
                    HeroesScreen.ArmorsGrid.Armors.SelectedItem.ArmorStore.DeliverySuccessor.OnActivated -= DeliverySuccessor_OnActivated;
                    HeroesScreen.ArmorsGrid.Armors.SelectedItem.ArmorStore.FitSuccessor.OnActivated -= FitSuccessor_OnActivated;

                    HeroesScreen.OnArmorCompleteAnimationStarted -= OnArmorCompleteAnimationStarted;
                    HeroesScreen.OnArmorCompleteAnimationFinished -= OnArmorCompleteAnimationFinished;

                    AdManager.Enabled = true;

                    // TutorialEventMediator is configured last, after phase 3 is marked completed.
                    TutorialEventMediator.Configure();
                });
        }
    }
}

/*
 * Drives the badge screen that switches between a list of preset badges and a custom badge editor.
 * Initialize sets the level gate for custom badges and subscribes to this screen's own visibility
 * and to both child screens' events, and Dispose removes the same handlers. Showing the screen
 * opens the presets. Hiding it closes both children and, if the editor produced a badge that
 * differs from the stored custom one, chooses that badge and submits an achievement. ShowPresets
 * and ShowCustomizer set Animator booleans at once, but switch child visibility three Update
 * frames later through one shared timer.
 */
using System;
using EZData;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
	public class BadgeScreenContext : EZData.Context, IInitializable, IDisposable
	{
        public BadgeScreenContext(INetworkManager networkManager, Socials.GCManager gcManager)
        {
            _networkManager = networkManager;
            _gcManager = gcManager;
        }

		[Inject]
        public SelectPresetBadgeContext SelectBadge { get; set; }

		[Inject]
        public CustomBadgeScreenContext CustomBadgeScreen { get; set; }

	    private readonly INetworkManager _networkManager;

	    private readonly Socials.GCManager _gcManager;

	    /// <summary>
	    /// Set when the editor reports a badge that differs from the stored custom badge; read and
	    /// cleared when the screen is hidden.
	    /// </summary>
	    private bool _customBadgeChanged;

	    /// <summary>
	    /// Starts as an empty disposable, so Hide and Dispose can dispose it before any timer has
	    /// been created.
	    /// </summary>
	    private IDisposable _animDisposable = UniRx.Disposable.Empty;

	    public void Initialize()
	    {
	        // Custom badges need level 15 or above; the flag is computed once here, so a level
	        // gained later does not change it.
	        MinLevelForCustom = 15;
            CustomBadgeEnable = _networkManager.Client.User.DbEntity.Level >= MinLevelForCustom;
            VisibleProperty.OnChange += visibleProperty_OnChange;
            CustomBadgeScreen.OnCustomBadgeCreated += OnCustomBadgeCreated;
            SelectBadge.OnBadgeChosen += OnBadgeChoosen;
	    }

	    void visibleProperty_OnChange ()
	    {
	        // Every visibility change lands here, showing presets on open and tearing down on
	        // close.
	        if (Visible)
	        {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_choose);
	            ShowPresets();
	        }
	        else
	        {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Edit_profile_clan);
                Hide();
                SimpleLogger.Logger.Log<BadgeScreenContext>("VisibleProperty.OnChange -> Hide");
	            if (_customBadgeChanged)
	            {
	                // The stored custom badge already holds whatever OnCustomBadgeCreated copied
	                // in, so it is chosen with that content.
	                SelectBadge.ChooseBadge(SelectBadge.CustomBadge, false);
                    SimpleLogger.Logger.Log<BadgeScreenContext>("VisibleProperty.OnChange -> SubmitAchievement .create_custom_badge");
                    _gcManager.SubmitAchievement(Application.bundleIdentifier + ".create_custom_badge", 100, true);
                    // Cleared so the next hide does not choose the badge or submit the achievement
                    // again without a new change.
                    _customBadgeChanged = false;
	            }
	        }
	    }

	    private void Hide()
	    {
	        // Cancels a pending switch so it cannot make a child visible after the screen is
	        // hidden.
	        _animDisposable.Dispose();
            Animator.SetBool("custom", false);
            Animator.SetBool("presets", false);
	        SelectBadge.Visible = false;
	        CustomBadgeScreen.Visible = false;
	    }

        public void ShowPresets()
	    {
            Animator.SetBool("custom", false);
            Animator.SetBool("presets", true);
            // Disposing the previous timer first means only the latest of ShowPresets or
            // ShowCustomizer applies its visibility change.
            _animDisposable.Dispose();
	        _animDisposable = Observable.TimerFrame(3, FrameCountType.Update).Subscribe(_ =>
	        {
	            SelectBadge.Visible = true;
                CustomBadgeScreen.Visible = false;
	            // The subscription disposes itself after its single firing.
	            _animDisposable.Dispose();
	        });

	        
	    }

        public void ShowCustomizer()
	    {
	        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("create_own");
	        FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_create_tab_base);
            // Bases are opened only when the editor has no switcher state yet, so reopening the
            // editor keeps its last tab.
            if (string.IsNullOrEmpty(CustomBadgeScreen.SwitcherState))
            {
                CustomBadgeScreen.ShowBases();    
            }
            
            Animator.SetBool("custom", true);
            Animator.SetBool("presets", false);
            _animDisposable.Dispose();
            _animDisposable = Observable.TimerFrame(3, FrameCountType.Update).Subscribe(_ =>
            {
                SelectBadge.Visible = false;
                CustomBadgeScreen.Visible = true;
                _animDisposable.Dispose();
            });
	        
	    }
        private void OnCustomBadgeCreated(CustomBadgeContext customBadge)
	    {
	        // The comparison must come before Copy, because afterwards the two badges would be
	        // equal. The flag is reassigned on each call, so sending a changed badge and then the
	        // same badge again before hiding leaves it false.
	        _customBadgeChanged = !BadgeContext.Equals(SelectBadge.CustomBadge, customBadge);
            SimpleLogger.Logger.Log<BadgeScreenContext>("BadgeScreenContext -> OnCustomBadgeCreated, _customBadgeChanged = " + _customBadgeChanged);
	        BadgeContext.Copy(SelectBadge.CustomBadge, customBadge);
            SimpleLogger.Logger.Log();
	    }

        /// <summary>
        /// Only logs; the chosen badge is not used here.
        /// </summary>
        private void OnBadgeChoosen(BadgeContext customBadge)
        {
            SimpleLogger.Logger.Log<BadgeScreenContext>("BadgeScreenContext -> OnBadgeChoosen, _customBadgeChanged = " + _customBadgeChanged);
        }

	    public void Dispose()
	    {
	        // Removes the same three handlers Initialize added and cancels any pending switch.
	        VisibleProperty.OnChange -= visibleProperty_OnChange;
	        CustomBadgeScreen.OnCustomBadgeCreated -= OnCustomBadgeCreated;
            SelectBadge.OnBadgeChosen -= OnBadgeChoosen;

	        _animDisposable.Dispose();
	    }

        private readonly Property<bool> _privateCustomBadgeEnableProperty = new Property<bool>();

        public Property<bool> CustomBadgeEnableProperty
        {
            get { return _privateCustomBadgeEnableProperty; }
        }

        public bool CustomBadgeEnable
        {
            get { return CustomBadgeEnableProperty.GetValue(); }
            set { CustomBadgeEnableProperty.SetValue(value); }
        }

        private readonly Property<int> _privateMinLevelForCustomProperty = new Property<int>();

        public Property<int> MinLevelForCustomProperty
        {
            get { return _privateMinLevelForCustomProperty; }
        }

        public int MinLevelForCustom
        {
            get { return MinLevelForCustomProperty.GetValue(); }
            set { MinLevelForCustomProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Nothing here assigns the Animator; it has to be set before showing or hiding, since
        /// those call SetBool on it.
        /// </summary>
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

	}
}

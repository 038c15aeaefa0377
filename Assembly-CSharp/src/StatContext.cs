/*
 * Drives the stats screen, which switches between the user profile, the guild profile, the guild
 * editor and the search panel. The constructor subscribes to the window event queries that open
 * these views. Each panel switch first sets Animator flags, then sets the child contexts' Visible
 * two Update frames later. That delayed step is held in _animDisposable, so a newer switch cancels
 * one still pending. Changes to ActiveProperty run AnimateIn or AnimateOut. Opening a user or a
 * guild shows the data already at hand at once, then requests fresh data and applies it when the
 * reply arrives, with the loading bar on in between.
 */
using System;
using EZData;
using QuaneRel.Context.Menu.Orden;
using QuaneRel.Contexts.UserProfile.Search;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Profiles.Career;
using QuaneRel.Profiles.Orden;
using QuaneRel.Profiles.Users;
using QuaneRel.UI.Menu.Friends;
using Ninject;
using UnityClient;
using UnityClient.UI;
using UniRx;
using UnityEngine;

public class StatContext : Context, IAnyProfileContextHolder, IDisposable
{
	readonly INetworkManager _networkManager;
	readonly WindowEventManager _windowEventManager;
	readonly LoadingBarContext _loadingBar;
	/// <summary>
	/// Holds the constructor's query subscriptions until Dispose clears them.
	/// </summary>
	readonly CompositeDisposable _disposables = new CompositeDisposable();
	/// <summary>
	/// Holds the pending two-frame visibility switch, if any. An empty collection means no switch
	/// is waiting, which AnimateIn relies on. Clear cancels the switch by disposing it.
	/// </summary>
	CompositeDisposable _animDisposable = new CompositeDisposable();
	/// <summary>
	/// Holds the pending 300 ms hide timer. It starts as Disposable.Empty so that AnimateIn and
	/// Dispose can dispose it before any timer has been made.
	/// </summary>
	IDisposable _closeDisposable = Disposable.Empty;

	readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty { get { return this._privateVisibleProperty; } }

	public bool Visible
	{
		get { return this.VisibleProperty.GetValue(); }
		private set { this.VisibleProperty.SetValue(value, false); }
	}

	readonly Property<bool> _privateAdultProperty = new Property<bool>();

	public Property<bool> AdultProperty
	{
		get
		{
			return this._privateAdultProperty;
		}
	}

	public bool Adult
	{
		get
		{
			return this.AdultProperty.GetValue();
		}
		set
		{
			this.AdultProperty.SetValue(value, false);
		}
	}

	[Inject]
	public IWindowsHandler WindowsHandler { get; set; }

	readonly Property<bool> _privateActiveProperty = new Property<bool>();
	public Property<bool> ActiveProperty
	{
		get
		{
			return this._privateActiveProperty;
		}
	}

	readonly Property<string> _privateSwitcherStateProperty = new Property<string>();
	public Property<string> SwitcherStateProperty
	{
		get
		{
			return this._privateSwitcherStateProperty;
		}
	}

	public string SwitcherState
	{
		get
		{
			return this.SwitcherStateProperty.GetValue();
		}
		set
		{
			this.SwitcherStateProperty.SetValue(value, false);
		}
	}

	[Inject]
	public UserProfileContext UserProfileContext { get; set; }
	[Inject]
	public CareerProfileContext CareerProfileContext { get; set; }

	/// <summary>
	/// These three are not injected, yet the queries, the animations and the tab handlers
	/// dereference them. They must be assigned before any of those run.
	/// </summary>
	public OrdenProfileContext OrdenLeaderboards { get; set; }
	public EditOrdenContext EditOrden { get; set; }
	public SearchContext SearchContext { get; set; }

	readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
	public Property<Animator> AnimatorProperty
	{
		get
		{
			return this._privateAnimatorProperty;
		}
	}

	public Animator Animator
	{
		get
		{
			return this.AnimatorProperty.GetValue();
		}
		set
		{
			this.AnimatorProperty.SetValue(value, false);
		}
	}

	[Inject]
	public FriendsBoardContext FriendsBoardContext { get; set; }

	public StatContext(INetworkManager networkManager, WindowEventManager windowEventManager, LoadingBarContext loadingBar)
	{
		_networkManager = networkManager;
		_windowEventManager = windowEventManager;
		_loadingBar = loadingBar;
		_windowEventManager.OpenActualUserProfileQuery.Subscribe(OpenUserUpdated)
						   .AddTo(_disposables);
		_windowEventManager.OpenActualOrdenProfileQuery.Subscribe(OpenClanUpdated)
						   .AddTo(_disposables);
		_windowEventManager.ShowCreateOrdenQuery.Subscribe(_ => this.ShowOrden()).AddTo(this._disposables);

		// The query carries a flag. When it is true, a recommendations search is started before
		// the search panel opens.
		_windowEventManager.ShowSearchOrdenQuery.Subscribe((recommendations) =>
													{
														if (recommendations)
														{
															SearchContext.SearchRecommendations(false);
														}

														SwitcherState = "clan";
														ShowSearchContext();
													})
			.AddTo(_disposables);

		ActiveProperty.OnChange += activeProperty_OnChange;
		// Adult is the inverse of the saved under-age setting, read once at construction.
		Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
	}

    public void Back()
    {
        WindowsHandler.OpenPreviousWindow();
    }

    void activeProperty_OnChange()
	{
		if (ActiveProperty.GetValue())
			AnimateIn();
		else
			AnimateOut();
	}

	/// <summary>
	/// Disposing the close timer first stops an earlier AnimateOut from hiding the screen again if
	/// it reopens within 300 ms.
	/// </summary>
	void AnimateIn()
	{
		Visible = true;

		_closeDisposable.Dispose();
		Animator.SetBool("out", false);

		// Opening from the emblem-creation window goes straight to the guild editor and skips the
		// normal "in" animation.
		if (WindowsHandler.Current.Type == WindowType.CreateEmblem)
		{
			ShowOrdenEditor();
			return;
		}

		// When no switch is pending, the panels' current visibility is copied into the Animator
		// flags. All panels are then hidden below, and two frames later this restores them from
		// the flags. For example, a visible user profile sets StatUser true, is hidden, and comes
		// back visible two frames later.
		if (_animDisposable.Count == 0)
		{
			Animator.SetBool("StatUser", UserProfileContext.Visible);
			Animator.SetBool("StatClan", OrdenLeaderboards.Visible);
			Animator.SetBool("EditOrden", EditOrden.Visible);
			Animator.SetBool("Search", SearchContext.Visible);

			Observable.TimerFrame(2, FrameCountType.Update)
									.Subscribe(_ =>
									{
										UserProfileContext.Visible = Animator.GetBool("StatUser");
										OrdenLeaderboards.Visible = Animator.GetBool("StatClan");
										EditOrden.Visible = Animator.GetBool("EditOrden");
										SearchContext.Visible = Animator.GetBool("Search");

										_animDisposable.Clear();
									}
									).AddTo(_animDisposable);
		}

		Animator.SetBool("in", true);
		this.UserProfileContext.Visible = this.OrdenLeaderboards.Visible = this.SearchContext.Visible = this.EditOrden.Visible = false;
	}

	/// <summary>
	/// Clears every panel flag so that the next AnimateIn starts from no panel unless it copies the
	/// panels' visibility again.
	/// </summary>
	void AnimateOut()
	{
		Animator.SetBool("in", false);
		Animator.SetBool("out", true);

		Animator.SetBool("StatUser", false);
		Animator.SetBool("StatClan", false);
		Animator.SetBool("EditOrden", false);
		Animator.SetBool("Search", false);

		_closeDisposable.Dispose();
		// Visible stays true for 300 ms so the "out" animation can play, and then the screen is
		// hidden and the "out" flag is reset.
		_closeDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300f))
									 .Subscribe(_ =>
									 {
										 Visible = false;
										 Animator.SetBool("out", false);
										 _closeDisposable.Dispose();
									 });

	}

    /// <summary>
    /// Selects the editor flag at once and makes only the editor visible after two frames. Clearing
    /// _animDisposable first cancels any switch still pending.
    /// </summary>
    public void ShowOrdenEditor()
    {
        Animator.SetBool("StatUser", false);
        Animator.SetBool("StatClan", false);
        Animator.SetBool("EditOrden", true);
        Animator.SetBool("Search", false);

        _animDisposable.Clear();

        Observable.TimerFrame(2, FrameCountType.Update)
                                    .Subscribe(_ =>
                                    {
                                        EditOrden.Visible = true;
                                        this.UserProfileContext.Visible = this.OrdenLeaderboards.Visible = this.SearchContext.Visible = false;

                                        _animDisposable.Clear();
                                    }
                                    ).AddTo(_animDisposable);
    }

    /// <summary>
    /// A player already in a guild sees their guild's profile, and any other player gets the editor
    /// to create one.
    /// </summary>
    public void ShowOrden()
	{
		if (_networkManager.Client.MasterService.GuildService.InGuild)
        {
            OpenClanUpdated(_networkManager.Client.MasterService.GuildService.Guild);
        }
		else
		{
            ShowOrdenEditor();
		}
        SwitcherState = "clan";
    }

	/// <summary>
	/// The published info fills the panel at once without its table. RetrieveGuildInfo then fetches
	/// the full guild, and a valid reply replaces that data. A failed or invalid reply instead sets
	/// IsAdmin to false. Both paths turn the loading bar off.
	/// </summary>
	public void OpenClanUpdated(PublishedInfo clan)
	{
		_loadingBar.SetLoading(true);

		OpenAnyOrdenProfileData(clan, false);

		_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(clan.Id).OnReceived += (res) =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				OrdenLeaderboards.SetGuild(res.Result);
			}
			else
				OrdenLeaderboards.IsAdmin = false;

			_loadingBar.SetLoading(false);
		};
	}

	/// <summary>
	/// Logs a UI event named after the guild id, for example "clan_42" for id 42. It then selects
	/// the guild panel flag and makes only that panel visible two frames later.
	/// </summary>
	public void OpenAnyOrdenProfileData(PublishedInfo guildPublishedInfo, bool fillTable = true)
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("clan_" + guildPublishedInfo.Id);

		OrdenLeaderboards.SetGuild(guildPublishedInfo, fillTable);

		SwitcherState = "clan";

		Animator.SetBool("StatUser", false);
		Animator.SetBool("StatClan", true);
		Animator.SetBool("EditOrden", false);
		Animator.SetBool("Search", false);

		_animDisposable.Clear();

		Observable.TimerFrame(2, FrameCountType.Update)
								.Subscribe(_ =>
								{
									OrdenLeaderboards.Visible = true;
									this.UserProfileContext.Visible = this.EditOrden.Visible = this.SearchContext.Visible = false;

									_animDisposable.Clear();

								}
								).AddTo(_animDisposable);
	}

	/// <summary>
	/// The search opens in guild or user mode according to the current SwitcherState tab.
	/// </summary>
	public void ShowSearchContext()
	{
		if (SwitcherState == "clan")
		{
			SearchContext.SwitchClan();
		}
		else SearchContext.SwitchUser();

		Animator.SetBool("StatUser", false);
		Animator.SetBool("StatClan", false);
		Animator.SetBool("EditOrden", false);
		Animator.SetBool("Search", true);

		_animDisposable.Clear();

		Observable.TimerFrame(2, FrameCountType.Update)
								.Subscribe(_ =>
								{
									SearchContext.Visible = true;
									this.UserProfileContext.Visible = this.OrdenLeaderboards.Visible = this.EditOrden.Visible = false;

									_animDisposable.Clear();
								}
								).AddTo(_animDisposable);
	}

	/// <summary>
	/// While search is open, the tab only switches the search mode. Otherwise it opens the player's
	/// own profile.
	/// </summary>
	public void MeTabClick()
	{
		SwitcherState = "individual";
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_individual");
		if (!SearchContext.Visible)
			ShowUserProfile();
		else
			SearchContext.SwitchUser();
	}

	public void ClanTabClick()
	{
		SwitcherState = "clan";
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_clan");
		if (!SearchContext.Visible)
			ShowOrden();
		else
			SearchContext.SwitchClan();

	}

	/// <summary>
	/// A second press closes the search by returning to the profile that matches the current search
	/// mode.
	/// </summary>
	public void SearchTabClick()
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("search");
		if (!SearchContext.Visible)
			ShowSearchContext();
		else if (SearchContext.IsUserSearch)
			ShowUserProfile();
		else
			ShowOrden();
	}


	/// <summary>
	/// Loads the player's own data into the user profile but shows the career panel in its place.
	/// </summary>
	public void ShowCareer()
	{
		var userData = ((QuaneRel.Db.Model.Entities.User.PublishedInfo) _networkManager.Client.User.DbEntity);

		UserProfileContext.SetUser(userData, false);

		UserProfileContext.Visible = FriendsBoardContext.Visible = false;

		CareerProfileContext.Visible = true;
	}

	public void ShowFriends()
	{
		UserProfileContext.Visible = CareerProfileContext.Visible = false;

		FriendsBoardContext.Visible = true;
	}

	/// <summary>
	/// The player's current guild id is written into their own user entity before it is shown. This
	/// assumes GuildService.Guild is not null.
	/// </summary>
	public void ShowUserProfile()
	{
		var userData = ((QuaneRel.Db.Model.Entities.User.PublishedInfo) _networkManager.Client.User.DbEntity);

		userData.GuildId = _networkManager.Client.MasterService.GuildService.Guild.Id;

		this.OpenAnyUserProfileData(userData);
	}

	/// <summary>
	/// Only switches the user, career and friends contexts. The Animator flags and the two-frame
	/// delay are not used here.
	/// </summary>
	public void OpenAnyUserProfileData(QuaneRel.Db.Model.Entities.User.PublishedInfo userPublishedInfo)
	{
		UserProfileContext.SetUser(userPublishedInfo, false);

		UserProfileContext.Visible = true;
		CareerProfileContext.Visible = FriendsBoardContext.Visible = false;
	}

	/// <summary>
	/// The same show-then-refresh pattern as OpenClanUpdated. An invalid reply keeps the data shown
	/// first, and the loading bar is turned off either way.
	/// </summary>
	public void OpenUserUpdated(QuaneRel.Db.Model.Entities.User.PublishedInfo user)
	{
		_loadingBar.SetLoading(true);

		OpenAnyUserProfileData(user);

		_networkManager.Client.MasterService.GetUser(user.Id).OnReceived += (res) =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				UserProfileContext.SetUser(res.Result, false);
			}

			_loadingBar.SetLoading(false);
		};
	}

	/// <summary>
	/// Unhooks the active handler and cancels the subscriptions, any pending panel switch and any
	/// pending hide timer.
	/// </summary>
	public void Dispose()
	{

		ActiveProperty.OnChange -= activeProperty_OnChange;

		_disposables.Clear();
		_animDisposable.Clear();
		_closeDisposable.Dispose();
	}
}

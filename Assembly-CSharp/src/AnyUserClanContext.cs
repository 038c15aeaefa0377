/*
 * Coordinates showing another player's profile or a guild profile on top of the current screen. It
 * mirrors the visibility of the injected user and guild profile contexts into its own Visible
 * flag, and that flag also drives BackButtonVisible. The Show and Open methods fetch the selected
 * user or guild from the master service and then fill and show the matching context. SetBackButton
 * stores which visibility property BackBtnPressed sets back to true. Initialize subscribes to both
 * contexts only after injection, and Dispose unsubscribes.
 */
using System;
using EZData;
using QuaneRel.Profiles.Orden;
using QuaneRel.Profiles.Users;
using Ninject;
using UnityClient;

/// <summary>
/// Passing true to Obsolete makes any reference to this class a compile error rather than a
/// warning.
/// </summary>
[Obsolete("This class is obsolete. Use OrdenProfileContext and UserProfileContext instead", true)]
public class AnyUserClanContext : Context, IInitializable, IDisposable
{
	private readonly INetworkManager _networkManager;
	[Inject]
	public UserProfileContext UserProfileContext { get; set; }

	[Inject]
	public OrdenProfileContext OrdenLeaderboards { get; set; }

	/// <summary>
	/// BackBtnPressed restores this property only when no local target is stored; SetBackButton
	/// sets it when local is false.
	/// </summary>
	private Property<bool> _visibleProperty;
	/// <summary>
	/// The local back target takes priority in BackBtnPressed and is cleared once used, so
	/// _visibleProperty stays for a later press.
	/// </summary>
	private Property<bool> _localVisibleProperty;

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

	public Property<bool> VisibleProperty
	{
		get { return _privateVisibleProperty; }
	}

	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set
		{
			// Copying the value into BackButtonVisible keeps the back button shown exactly while
			// this context is shown.
			VisibleProperty.SetValue(value, false, null);
			BackButtonVisible = value;
		}
	}

	private readonly Property<bool> _privateBackButtonVisibleProperty = new Property<bool>();

	public Property<bool> BackButtonVisibleProperty
	{
		get { return _privateBackButtonVisibleProperty; }
	}

	public bool BackButtonVisible
	{
		get { return BackButtonVisibleProperty.GetValue(); }
		set { BackButtonVisibleProperty.SetValue(value, false, null); }
	}

	public AnyUserClanContext(INetworkManager networkManager)
	{
		_networkManager = networkManager;
	}



	/// <summary>
	/// The injected properties must already be set, so this runs after injection.
	/// </summary>
	public void Initialize()
	{
		UserProfileContext.VisibleProperty.OnChange += userProfileContext_VisibleProperty_OnChange;
		OrdenLeaderboards.VisibleProperty.OnChange += ordenLeaderboards_VisibleProperty_OnChange;
	}

	/// <summary>
	/// The first two branches both set false, so Visible follows UserProfileContext.Visible whether
	/// or not a local back target exists.
	/// </summary>
	void userProfileContext_VisibleProperty_OnChange()
	{
		if (!UserProfileContext.Visible && _localVisibleProperty != null)
			Visible = false;
		else if (!UserProfileContext.Visible && _localVisibleProperty == null)
		{
			Visible = false;
		}
		else
			Visible = true;
	}

	/// <summary>
	/// Whichever profile context changed most recently decides this context's visibility.
	/// </summary>
	void ordenLeaderboards_VisibleProperty_OnChange()
	{
		if (!OrdenLeaderboards.Visible)
			Visible = false;
		else
			Visible = true;
	}

	/// <summary>
	/// This context shows at once, but the user profile only fills and shows when a valid result
	/// arrives. Setting UserProfileContext.Visible fires its change handler, which sets Visible
	/// true again.
	/// </summary>
	public void ShowAnyUser(QuaneRel.Db.Model.Entities.User.PublishedInfo userPublishedInfo)
	{
		Visible = true;
		_networkManager.Client.MasterService.GetUser(userPublishedInfo.Id).OnReceived += res =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				UserProfileContext.SetUser(res.Result,false);
				UserProfileContext.Visible = true;

			}
		};



	}

	/// <summary>
	/// Works like ShowAnyUser, but calls SetGuild with true and shows the guild context instead.
	/// </summary>
	public void ShowAnyClan(QuaneRel.Db.Model.Entities.Guild.PublishedInfo guildPublishedInfo)
	{
		Visible = true;
		_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(guildPublishedInfo.Id).OnReceived += res =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				OrdenLeaderboards.SetGuild(res.Result,true);
				OrdenLeaderboards.Visible = true;
			}
		};
		
	}

	public void SetBackButton(Property<bool> visibleProperty, bool local = false)
	{
		if (!local)
			_visibleProperty = visibleProperty;
		else
			_localVisibleProperty = visibleProperty;
	}

	/// <summary>
	/// Hiding both contexts fires their handlers, which set Visible false; then the stored target
	/// is shown. For example, after OpenUserUpdated from a guild view, the first press restores the
	/// guild view and the next press restores _visibleProperty.
	/// </summary>
	public void BackBtnPressed()
	{
		if (_localVisibleProperty != null)
		{
			UserProfileContext.Visible = false;
			OrdenLeaderboards.Visible = false;
			_localVisibleProperty.SetValue(true, false, null);
			_localVisibleProperty = null;
		}
		else
		{
			UserProfileContext.Visible = false;
			OrdenLeaderboards.Visible = false;
			if (_visibleProperty != null)
				_visibleProperty.SetValue(true, false, null);
			_visibleProperty = null;
		}
	}

	/// <summary>
	/// Clearing both targets first means BackBtnPressed only hides the two profiles and restores
	/// nothing.
	/// </summary>
	public void Hide()
	{
		_visibleProperty = null;
		_localVisibleProperty = null;
		BackBtnPressed();
	}

	/// <summary>
	/// The argument is cast to User.PublishedInfo, so any other type throws InvalidCastException.
	/// The user is fetched here and again inside ShowAnyUser.
	/// </summary>
	public void OpenUserUpdated(object user)
	{
		_networkManager.Client.MasterService.GetUser(((QuaneRel.Db.Model.Entities.User.PublishedInfo)user).Id).OnReceived += res =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				// The profile visible now becomes the local back target: the guild one if it is
				// shown, else the user one.
				SetBackButton(!OrdenLeaderboards.Visible ? UserProfileContext.VisibleProperty : OrdenLeaderboards.VisibleProperty, true);
				OrdenLeaderboards.Visible = false;
				ShowAnyUser(res.Result);
			}
		};
	}

	public void OpenClanUpdated(object clan)
	{
		_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(((QuaneRel.Db.Model.Entities.Guild.PublishedInfo)clan).Id).OnReceived += res =>
		{
			if (res.HasResult && res.Result.IsValid)
			{
				// The mirror of OpenUserUpdated: the user profile becomes the back target if
				// shown, else the guild one.
				SetBackButton(!UserProfileContext.Visible ? OrdenLeaderboards.VisibleProperty : UserProfileContext.VisibleProperty, true);
				UserProfileContext.Visible = false;
				ShowAnyClan(res.Result);
			}
		};
	}

	public void Dispose()
	{
		UserProfileContext.VisibleProperty.OnChange -= userProfileContext_VisibleProperty_OnChange;
		OrdenLeaderboards.VisibleProperty.OnChange -= ordenLeaderboards_VisibleProperty_OnChange;
	}
}

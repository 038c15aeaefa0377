using System;
using System.Linq;
using Assets.Scripts.Contexts.MenuContext.Popup;
using DG.Tweening;
using EZData;
using JetBrains.Annotations;
using QuaneRel;
using UnityClient;
using UnityEngine;
using Ninject;
using SimpleLogger;
using UniRx;

/// <summary>
/// Popup for reporting a chat message or a user profile. It stores the target between a Show call
/// and the send, and tells OnClose whether a report was accepted.
/// </summary>
public class AbuseReportContext : Context, IQueablePopup, IDisposable, IVisible
{
	#region Events
	/// <summary>
	/// Receives true only after a successful send. Cancelling, an unknown object type or a failed
	/// send all pass false.
	/// </summary>
	public event Action<bool> OnClose;

	#endregion
	#region Fields
	#region Network
	private INetworkManager _networkManager;
	#endregion

	#region Controller Data
	/// <summary>
	/// Starts as the empty disposable, so Dispose can be called before any timer exists.
	/// </summary>
	private IDisposable _hideReportResultDisposable = Disposable.Empty;
	private IDisposable _closeTimerDisposable = Disposable.Empty;

	/// <summary>
	/// Set by ShowForChat or ShowForUser and read by ConfirmAbuse. A send must follow a Show for
	/// the same target.
	/// </summary>
	private int _userID; // just to remember the user from some call to other
	private ChatMessageType _chatType;
	private bool _result = false;
	#endregion
	#endregion
	#region Constructors
	public AbuseReportContext(INetworkManager networkManager)
	{
		_networkManager = networkManager;
	}
	#endregion Constructors

	#region Properties
	#region PopupQueue

	/// <summary>
	/// Gets or sets the PopupQueue Controller
	/// </summary>
	[Inject]
	public PopupQueue PopupQueue { get; set; }

	#endregion
	#region DialogPopup

	/// <summary>
	/// Gets or sets the DialogPopup in case of error
	/// </summary>
	[Inject]
	public DialogPopup DialogPopup { get; set; }
	#endregion
	#region LoadingBar

	/// <summary>
	/// Gets or sets the LoadingBar Controller
	/// </summary>
	[Inject]
	public LoadingBarContext LoadingBar { get; set; }
	#endregion
	#region NotifyPopup

	/// <summary>
	/// Gets or sets the NotifyPopup Controller
	/// </summary>
	[Inject]
	public TeamNotificationPopup NotifyPopup { get; set; }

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

	#region Description

	/// <summary>
	/// Gets the DescriptionProperty of the object
	/// </summary>
	public Property<string> DescriptionProperty
	{
		get { return _privateDescriptionProperty; }
	}

	/// <summary>
	/// Gets or sets the Description of the object
	/// </summary>
	public string Description
	{
		get { return DescriptionProperty.GetValue(); }
		set { DescriptionProperty.SetValue(value); }
	}

	#endregion

	#region ReportObject

	/// <summary>
	/// The numbering starts at 1, so the default 0 of ReportObjectProperty is none of these values.
	/// ConfirmAbuse then closes without sending.
	/// </summary>
	public enum ReportObject
	{
		ChatMessage = 1,
		UserProfile,
		ClanProfile
	}

	/// <summary>
	/// Gets the ReportObjectProperty of the object
	/// </summary>
	public Property<int> ReportObjectProperty
	{
		get { return _privateReportObjectProperty; }
	}

	/// <summary>
	/// Stored as int because the binding property is an int. The cast back allows any int.
	/// </summary>
	public AbuseReportContext.ReportObject ReportObject_
	{
		get { return (AbuseReportContext.ReportObject)ReportObjectProperty.GetValue(); }
		set { ReportObjectProperty.SetValue((int)value); }
	}

	#endregion

	#region AbuseType

	/// <summary>
	/// The three buttons use different labels per object type but always set Insult, Spam or Ads.
	/// NameInsult, SignatureInsult and GameAbuse are never set here.
	/// </summary>
	public enum AbuseType
	{
		None = 0,
		Insult,
		Spam,
		Ads,
		NameInsult,
		SignatureInsult,
		GameAbuse
	}

	/// <summary>
	/// Gets the AbuseTypeProperty of the object
	/// </summary>
	public Property<int> AbuseTypeProperty
	{
		get { return _privateAbuseTypeProperty; }
	}

	/// <summary>
	/// Raw int for bindings. Zero (None) means nothing has been picked yet.
	/// </summary>
	public int AbuseType_
	{
		get { return AbuseTypeProperty.GetValue(); }
		set { AbuseTypeProperty.SetValue(value); }
	}

	#endregion

	#region Type1

	/// <summary>
	/// Gets the Type1Property of the object
	/// </summary>
	public Property<string> Type1Property
	{
		get { return _privateType1Property; }
	}

	/// <summary>
	/// Gets or sets the Type1 of the object
	/// </summary>
	public string Type1
	{
		get { return Type1Property.GetValue(); }
		set { Type1Property.SetValue(value); }
	}

	#endregion

	#region Type2

	/// <summary>
	/// Gets the Type2Property of the object
	/// </summary>
	public Property<string> Type2Property
	{
		get { return _privateType2Property; }
	}

	/// <summary>
	/// Gets or sets the Type2 of the object
	/// </summary>
	public string Type2
	{
		get { return Type2Property.GetValue(); }
		set { Type2Property.SetValue(value); }
	}

	#endregion

	#region Type3

	/// <summary>
	/// Gets the Type3Property of the object
	/// </summary>
	public Property<string> Type3Property
	{
		get { return _privateType3Property; }
	}

	/// <summary>
	/// Gets or sets the Type3 of the object
	/// </summary>
	public string Type3
	{
		get { return Type3Property.GetValue(); }
		set { Type3Property.SetValue(value); }
	}

	#endregion

	#region ChatMessage

	/// <summary>
	/// Gets the ChatMessageProperty of the object
	/// </summary>
	public Property<string> ChatMessageProperty
	{
		get { return _privateChatMessageProperty; }
	}

	/// <summary>
	/// Gets or sets the ChatMessage of the object
	/// </summary>
	public string ChatMessage
	{
		get { return ChatMessageProperty.GetValue(); }
		set { ChatMessageProperty.SetValue(value); }
	}

	#endregion

	#region Name

	/// <summary>
	/// Gets the NameProperty of the object
	/// </summary>
	public Property<string> NameProperty
	{
		get { return _privateNameProperty; }
	}

	/// <summary>
	/// Gets or sets the Name of the object
	/// </summary>
	public string Name
	{
		get { return NameProperty.GetValue(); }
		set { NameProperty.SetValue(value); }
	}

	#endregion

	#region UserLevel

	/// <summary>
	/// Gets the UserLevelProperty of the object
	/// </summary>
	public Property<string> UserLevelProperty
	{
		get { return _privateUserLevelProperty; }
	}

	/// <summary>
	/// Gets or sets the UserLevel of the object
	/// </summary>
	public string UserLevel
	{
		get { return UserLevelProperty.GetValue(); }
		set { UserLevelProperty.SetValue(value); }
	}

	#endregion

	#region UserRating

	/// <summary>
	/// Gets the UserRatingProperty of the object
	/// </summary>
	public Property<string> UserRatingProperty
	{
		get { return _privateUserRatingProperty; }
	}

	/// <summary>
	/// Gets or sets the UserRating of the object
	/// </summary>
	public string UserRating
	{
		get { return UserRatingProperty.GetValue(); }
		set { UserRatingProperty.SetValue(value); }
	}

	#endregion

	#region OrdenBadgeVisible

	/// <summary>
	/// Gets the OrdenBadgeVisibleProperty of the object
	/// </summary>
	public Property<bool> OrdenBadgeVisibleProperty
	{
		get { return _privateOrdenBadgeVisibleProperty; }
	}

	/// <summary>
	/// Gets or sets the OrdenBadgeVisible of the object
	/// </summary>
	public bool OrdenBadgeVisible
	{
		get { return OrdenBadgeVisibleProperty.GetValue(); }
		set { OrdenBadgeVisibleProperty.SetValue(value); }
	}

	#endregion

	#region FBIcon

	/// <summary>
	/// Gets the FBIconProperty of the object
	/// </summary>
	public Property<Texture2D> FBIconProperty
	{
		get { return _privateFBIconProperty; }
	}

	/// <summary>
	/// Gets or sets the FBIcon of the object
	/// </summary>
	public Texture2D FBIcon
	{
		get { return FBIconProperty.GetValue(); }
		set { FBIconProperty.SetValue(value); }
	}

	#endregion

	#region HasFbIcon

	/// <summary>
	/// Gets the HasFbIconProperty of the object
	/// </summary>
	public Property<bool> HasFbIconProperty
	{
		get { return _privateHasFbIconProperty; }
	}

	/// <summary>
	/// Gets or sets the HasFbIcon of the object
	/// </summary>
	public bool HasFbIcon
	{
		get { return HasFbIconProperty.GetValue(); }
		set { HasFbIconProperty.SetValue(value); }
	}

	#endregion

	#region UserSignature

	/// <summary>
	/// Gets the UserSignatureProperty of the object
	/// </summary>
	public Property<string> UserSignatureProperty
	{
		get { return _privateUserSignatureProperty; }
	}

	/// <summary>
	/// Gets or sets the UserSignature of the object
	/// </summary>
	public string UserSignature
	{
		get { return UserSignatureProperty.GetValue(); }
		set { UserSignatureProperty.SetValue(value); }
	}

	#endregion

	#region UserFlag

	/// <summary>
	/// Gets the UserFlagProperty of the object
	/// </summary>
	public Property<string> UserFlagProperty
	{
		get { return _privateUserFlagProperty; }
	}

	/// <summary>
	/// Gets or sets the UserFlag of the object
	/// </summary>
	public string UserFlag
	{
		get { return UserFlagProperty.GetValue(); }
		set { UserFlagProperty.SetValue(value); }
	}

	#endregion

	#region UserFlagVisible

	/// <summary>
	/// Gets the UserFlagVisibleProperty of the object
	/// </summary>
	public Property<bool> UserFlagVisibleProperty
	{
		get { return _privateUserFlagVisibleProperty; }
	}

	/// <summary>
	/// Gets or sets the UserFlagVisible of the object
	/// </summary>
	public bool UserFlagVisible
	{
		get { return UserFlagVisibleProperty.GetValue(); }
		set { UserFlagVisibleProperty.SetValue(value); }
	}

	#endregion

	#region ErrorTypeVisible

	/// <summary>
	/// Gets the ErrorTypeVisibleProperty of the object
	/// </summary>
	public Property<bool> ErrorTypeVisibleProperty
	{
		get { return _privateErrorTypeVisibleProperty; }
	}

	/// <summary>
	/// Gets or sets the ErrorTypeVisible of the object
	/// </summary>
	public bool ErrorTypeVisible
	{
		get { return ErrorTypeVisibleProperty.GetValue(); }
		set { ErrorTypeVisibleProperty.SetValue(value); }
	}

	#endregion
	#endregion
	#region Methods
	#region Button Methods
	public void OnType1()
	{
		AbuseType_ = (int)AbuseReportContext.AbuseType.Insult;
	}

	public void OnType2()
	{
		AbuseType_ = (int)AbuseReportContext.AbuseType.Spam;
	}

	public void OnType3()
	{
		AbuseType_ = (int)AbuseReportContext.AbuseType.Ads;
	}

	/// <summary>
	/// Blocks sending until a type is chosen and shows the error label instead. The selected type
	/// is not passed to either send call.
	/// </summary>
	public void ReportOk()
	{
		if (AbuseType_ == (int)AbuseType.None)
		{
			ErrorTypeVisible = true;
		}
		else
		{
			ConfirmAbuse();
		}
	}

	/// <summary>
	/// Shows loading before the request. OnReportSent hides it, so each branch must hide it or
	/// send.
	/// </summary>
	private bool ConfirmAbuse()
	{
		LoadingBar.SetLoading(true);
		LoadingBar.Info = Language.Get("LOADING_INFO_SUBMITTING", "localization");

		if (ReportObject_ == AbuseReportContext.ReportObject.ChatMessage)
		{
			_networkManager.Client.MasterService.SendModeratorFlagOnChat(_userID, ChatMessage, _chatType).
				OnReceived += OnReportSent;
		}
		else if (ReportObject_ == AbuseReportContext.ReportObject.UserProfile)
		{
			// The profile report text is built from the name and signature shown, not re-read from
			// the server.
			_networkManager.Client.MasterService.SendModeratorFlagOnUserProfile(_userID, string.Format("name: {0}, signature: {1}", Name, UserSignature)).
				OnReceived += OnReportSent;
		}
		else
		{
			// Unknown object types close with _result false and send nothing.
			LoadingBar.SetLoading(false);
			ClosePopup();
		}

		return true;
	}
	#endregion Button Methods
	#region Public Methods
	/// <summary>
	/// Fills the labels and target for a chat report, then queues the popup. Each call overwrites
	/// the previous target.
	/// </summary>
	public void ShowForChat(int userID, string chatMessage, ChatMessageType chatType)
	{
		ReportObject_ = ReportObject.ChatMessage;

		Description = Language.Get("ABUSE_CHAT_HINT", "localization");
		Type1 = Language.Get("ABUSE_TYPE_INSULT", "localization").ToUpper();
		Type2 = Language.Get("ABUSE_TYPE_SPAM", "localization").ToUpper();
		Type3 = Language.Get("ABUSE_TYPE_ADS", "localization").ToUpper();

		ChatMessage = chatMessage;
		_userID = userID;
		_chatType = chatType;

		ShowPopup();
	}

	/// <summary>
	/// Like ShowForChat, but for a profile. Type labels change while the AbuseType values stay the
	/// same.
	/// </summary>
	public void ShowForUser(int userID, string name, string signature)
	{
		ReportObject_ = ReportObject.UserProfile;

		Description = Language.Get("ABUSE_USER_HINT", "localization");
		Type1 = Language.Get("ABUSE_TYPE_NAME", "localization").ToUpper();
		Type2 = Language.Get("ABUSE_TYPE_SIGNATURE", "localization").ToUpper();
		Type3 = Language.Get("ABUSE_TYPE_GAME", "localization").ToUpper();

		Name = name;
		UserSignature = signature;
		_userID = userID;

		ShowPopup();
	}

	#endregion

	#region IQueablePopup Members

	#region PopupQueue Dependency Injection

	/// <summary>
	/// Resets the result, the selected type and the error flag on every show, so nothing carries
	/// over from an earlier report.
	/// </summary>
	public void ShowPopup()
	{
		Logger.Log<AbuseReportContext>("ShowPopup");
		_result = false;
		AbuseType_ = (int)AbuseReportContext.AbuseType.None;
		ErrorTypeVisible = false;

		PopupQueue.AddToQueue(this);
	}

	/// <summary>
	/// Fires OnClose on every close, including failure paths, with the current _result.
	/// </summary>
	public void ClosePopup()
	{
		Logger.Log<AbuseReportContext>("ClosePopup");
		PopupQueue.RemoveFromQueue(this);

		if (OnClose != null)
		{
			OnClose(_result);
		}
	}
	#endregion

	#endregion
	#region Private Methods
	/// <summary>
	/// Handles the server reply. On success it queues a notification and closes. On failure it
	/// shows an error dialog that closes both popups when its button is pressed or after 3 seconds.
	/// </summary>
	void OnReportSent(IOperationResult<bool> res)
	{
		LoadingBar.SetLoading(false);
		if (res.HasResult && res.Result)
		{
			Logger.Log<AbuseReportContext>(string.Format("Abuse report sent: user {0}, object {1}", _userID, ReportObject_));
			_result = true;
			NotifyPopup.AddNotificationToQueue(default(QuaneRel.Db.Model.Entities.User.PublishedInfo), TeamNotificationPopup.TeamNotificationType.AbuseReportSent);
			ClosePopup();
		}
		else
		{
			DialogPopup.Init(() =>
			{
				// Cancels the auto-close timer so a manual close is not followed by a second
				// ClosePopup.
				_hideReportResultDisposable.Dispose();
				ClosePopup();
				return true;
			}, DialogPopup.ButtonColor.RED);

			string data = null;
			if (ReportObject_ == ReportObject.ChatMessage)
			{
				data = _chatType.ToString();
			}
			else if (ReportObject_ == ReportObject.UserProfile)
			{
				data = string.Format("name: {0}, signature: {1}", Name, UserSignature);
			}
			else
			{
				data = "undefined";
			}
			Logger.Log<AbuseReportContext>(string.Format("(E9001) Abuse report failed: user {0}, object {1}, data {2}, res.HasResult {3}, res.Result {4}", _userID, ReportObject_, data, res.HasResult, res.Result));
			DialogPopup.Show(Language.Get("ERROR", "localization"), string.Format(Language.Get("COMMON_TRANSACTION_ERROR", "localization"), "(E9001)"),
				true, null, null, false, false);

			// Drops any earlier timer before starting a new one, so repeated failures leave at
			// most one pending auto-close.
			_hideReportResultDisposable.Dispose();
			_hideReportResultDisposable = Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ => // check popup close by timeout
			{
				// Closes only if the error dialog is still the current popup, so a dialog the
				// player already dismissed or replaced is left alone.
				if (PopupQueue.CurrentPopup == DialogPopup)
				{
					DialogPopup.ClosePopup();
					ClosePopup();
				}
			});
		}
	}

	/// <summary>
	/// Only cancels the auto-close timer. Pending network callbacks remain subscribed.
	/// </summary>
	public void Dispose()
	{
		_hideReportResultDisposable.Dispose();
	}
	#endregion
	#endregion
	#region Property Data
	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

	private readonly Property<string> _privateDescriptionProperty = new Property<string>();

	private readonly Property<int> _privateReportObjectProperty = new Property<int>();

	private readonly Property<int> _privateAbuseTypeProperty = new Property<int>();

	private readonly Property<string> _privateType1Property = new Property<string>();

	private readonly Property<string> _privateType2Property = new Property<string>();

	private readonly Property<string> _privateType3Property = new Property<string>();

	private readonly Property<string> _privateChatMessageProperty = new Property<string>();

	private readonly Property<string> _privateNameProperty = new Property<string>();

	private readonly Property<string> _privateUserLevelProperty = new Property<string>();

	private readonly Property<string> _privateUserRatingProperty = new Property<string>();

	private readonly Property<bool> _privateOrdenBadgeVisibleProperty = new Property<bool>();

	private readonly Property<Texture2D> _privateFBIconProperty = new Property<Texture2D>();

	private readonly Property<bool> _privateHasFbIconProperty = new Property<bool>();

	private readonly Property<string> _privateUserSignatureProperty = new Property<string>();

	private readonly Property<string> _privateUserFlagProperty = new Property<string>();

	private readonly Property<bool> _privateUserFlagVisibleProperty = new Property<bool>();

	private readonly Property<bool> _privateErrorTypeVisibleProperty = new Property<bool>();
	#endregion
}

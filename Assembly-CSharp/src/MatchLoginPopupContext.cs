/*
 * Popup shown at match end that offers a nickname change before the match is left. Login sends the
 * new name through the master service. On success it hides the popup, shows the loading screen,
 * finishes the match and copies the match table's results into the shared repository. If the name
 * is taken, the popup stays open with NicknameExists set. Later leaves the same way, without
 * changing the name or storing results.
 */
using EZData;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Utils;
using Ninject;
using UI.Match.Statistics;
using UnityClient;
using UnityClient.Connection.Interfaces;
using UnityClient.GameMatch.Finisher;

public class MatchLoginPopupContext : Context, ILoginPopup, IVisible
{
	/// <summary>
	/// Bindable backing properties; the public bool and string wrappers read and write through
	/// GetValue and SetValue.
	/// </summary>
	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

	private readonly Property<bool> _privateNicknameExistsProperty = new Property<bool>();

	private readonly Property<string> _privateNicknameProperty = new Property<string>();

	private readonly IConnectionManager _connectionManager;

	private readonly QuaneRelClient _client;

	private readonly string _targetLevel;

	[Inject]
	public IMatchFinisher MatchFinisher { get; set; }

	public MatchContext MatchContext { get; set; }

	[Inject]
	public MatchTableHandler MatchTableHandler { get; set; }

	public Property<bool> VisibleProperty
	{
		get
		{
			return _privateVisibleProperty;
		}
	}

	public bool Visible
	{
		get
		{
			return VisibleProperty.GetValue();
		}
		set
		{
			VisibleProperty.SetValue(value);
		}
	}

	public Property<bool> NicknameExistsProperty
	{
		get
		{
			return _privateNicknameExistsProperty;
		}
	}

	public bool NicknameExists
	{
		get
		{
			return NicknameExistsProperty.GetValue();
		}
		set
		{
			NicknameExistsProperty.SetValue(value);
		}
	}

	public Property<string> NicknameProperty
	{
		get
		{
			return _privateNicknameProperty;
		}
	}

	public string Nickname
	{
		get
		{
			return NicknameProperty.GetValue();
		}
		set
		{
			NicknameProperty.SetValue(value);
		}
	}

	public MatchLoginPopupContext(INetworkManager networkManager, IConnectionManager connectionManager, string targetLevel)
	{
		_targetLevel = targetLevel;
		_client = networkManager.Client;
		_connectionManager = connectionManager;
		// Starts false so the taken-name message stays hidden until the server rejects a name.
		NicknameExists = false;
	}

	public void Login()
	{
		SimpleLogger.Logger.Log("Login. New nickname " + Nickname);
		// When no user exists, Login sends nothing and changes nothing.
		if (_connectionManager.IsUserExists)
		{
			_client.MasterService.ReserveChangeNickname(Nickname, "ua").OnReceived += delegate(IOperationResult<short> result)
			{
				// A result of 0 is success and -2 means the name is taken; any other code leaves
				// the popup as it is.
				if (result.Result == 0)
				{
					SimpleLogger.Logger.Log("User has been registered");
					Visible = false;
					LoadingManager.singleton.Show(0f, null);
					MatchFinisher.FinishMatch();
					EntitiesRepository.Instance.MatchResults = MatchTableHandler.MatchResults;
				}
				else if (result.Result == -2)
				{
					SimpleLogger.Logger.Log("User already exists");
					Visible = true;
					NicknameExists = true;
				}
			};
		}
	}

	public void Later()
	{
		SimpleLogger.Logger.Log("Continue with guest");
		Visible = false;
		LoadingManager.singleton.Show(0f, null);
		MatchFinisher.FinishMatch();
	}
}

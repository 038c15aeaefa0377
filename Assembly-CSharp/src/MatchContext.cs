/*
 * Owns the match screen's UI sub-contexts and drives them from game-service events. Configure runs
 * after injection fills the UI properties. It sets up the round-complete, HUD and death panels and
 * subscribes to game start and match finish. Each game start hooks per-game round events and the
 * local player's respawn, switches the app to the Match state and marks the match active. When the
 * match finishes, the round-results feed is replaced by a one-shot master-service results event
 * that shows the final table, and Destroy hides and tears down the panels and removes the round
 * and results subscriptions.
 */
using System;
using EZData;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.Shared;
using QuaneRel.Utils.Testing;
using Ninject;
using UI.Match;
using UI.Match.BattleResults;
using UI.Match.Hud;
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.Management;

public class MatchContext : Context
{
	private readonly INetworkManager _networkManager;

	private readonly MatchManager _matchManager;

	private readonly FinishMatchHandler _finishMatchHandler;

	private readonly IApplicationStateConteroller _stateConteroller;

	private int _kingTeamId;

	/// <summary>
	/// Each injected UI property stores its object in one of these VariableContext fields so data
	/// bindings can see it; the property getters and setters only forward to them.
	/// </summary>
	public readonly VariableContext<HudContext> HudEzVariableContext = new VariableContext<HudContext>(null);

	public readonly VariableContext<GameModePopup> GameModePopupEzVariableContext = new VariableContext<GameModePopup>(null);

	public readonly VariableContext<PauseHandler> PauseHandlerEzVariableContext = new VariableContext<PauseHandler>(null);

	public readonly VariableContext<MatchOrRoundCompleteContext> MatchOrRoundCompleteEzVariableContext = new VariableContext<MatchOrRoundCompleteContext>(null);

	public readonly VariableContext<MatchResultsContext> MatchResultsEzVariableContext = new VariableContext<MatchResultsContext>(null);

	public readonly VariableContext<YouDiedContext> YouDiedEzVariableContext = new VariableContext<YouDiedContext>(null);

	public readonly VariableContext<TestingHeroConsoleContext> TestingConsoleVariableContext = new VariableContext<TestingHeroConsoleContext>(null);

	public bool MatchIsActive { get; private set; }

	[Inject]
	public HudContext Hud
	{
		get
		{
			return HudEzVariableContext.Value;
		}
		set
		{
			HudEzVariableContext.Value = value;
		}
	}

	[Inject]
	public GameModePopup GameModePopup
	{
		get
		{
			return GameModePopupEzVariableContext.Value;
		}
		set
		{
			GameModePopupEzVariableContext.Value = value;
		}
	}

	[Inject]
	public PauseHandler PauseHandler
	{
		get
		{
			return PauseHandlerEzVariableContext.Value;
		}
		set
		{
			PauseHandlerEzVariableContext.Value = value;
		}
	}

	[Inject]
	public MatchOrRoundCompleteContext MatchOrRoundComplete
	{
		get
		{
			return MatchOrRoundCompleteEzVariableContext.Value;
		}
		set
		{
			MatchOrRoundCompleteEzVariableContext.Value = value;
		}
	}

	[Inject]
	public MatchResultsContext MatchResults
	{
		get
		{
			return MatchResultsEzVariableContext.Value;
		}
		set
		{
			MatchResultsEzVariableContext.Value = value;
		}
	}

	[Inject]
	public YouDiedContext YouDied
	{
		get
		{
			return YouDiedEzVariableContext.Value;
		}
		set
		{
			YouDiedEzVariableContext.Value = value;
		}
	}

	[Inject]
	public TestingHeroConsoleContext TestingConsole
	{
		get
		{
			return TestingConsoleVariableContext.Value;
		}
		set
		{
			TestingConsoleVariableContext.Value = value;
		}
	}

	public MatchContext(INetworkManager networkManager, MatchManager matchManager, FinishMatchHandler finishMatchHandler, IApplicationStateConteroller stateConteroller)
	{
		_networkManager = networkManager;
		_matchManager = matchManager;
		_finishMatchHandler = finishMatchHandler;
		_stateConteroller = stateConteroller;
		// The finish handler receives this context before any game event can reach it.
		_finishMatchHandler.Configure(this);
	}

	/// <summary>
	/// Must run after the injected properties are set, because it calls MatchOrRoundComplete, Hud
	/// and YouDied directly.
	/// </summary>
	public void Configure()
	{
		MatchOrRoundComplete.Configure();
		Hud.InitialConfigure();
		YouDied.Configure();
		_networkManager.Client.GameService.OnGameStarted += OnGameStarted;
		_networkManager.Client.GameService.OnMatchFinished += OnMatchFinished;
	}

	private void OnGameStarted()
	{
		// These handlers attach to the game that has just started; Destroy removes the round-state
		// handler only while a current game still exists.
		_networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged += CurrentGameOnOnTeamPtkRoundStateChanged;
		_networkManager.Client.GameService.OnRoundResultsReceived += OnRoundResultsReceived;
		((QuaneRelRoomActor)_networkManager.Client.GameService.CurrentGame.LocalPlayer).OnRespawned += LocalPlayer_OnRespawned;
		_stateConteroller.ChangeState(ApplicationState.Match);
		MatchIsActive = true;
	}

	/// <summary>
	/// Handles a protect-the-king round. A round start shows the HUD and stores the king team. A
	/// round end updates the scores, hides the HUD and death panel, shows the round result and
	/// stops the local mediator's updates.
	/// </summary>
	private void CurrentGameOnOnTeamPtkRoundStateChanged(QuaneRelGame sender, TeamPTKEvent args)
	{
		SimpleLogger.Logger.Log<MatchContext>("CurrentGameOnOnTeamPtkRoundStateChanged, CTF Round begins = " + args.RoundBegins);
		if (args.RoundBegins)
		{
			Hud.Visible = true;
			MatchOrRoundComplete.Visible = false;
			_kingTeamId = args.KingTeamId;
			return;
		}
		// A WinnerTeam of 0 changes neither score.
		if (args.WinnerTeam != 0)
		{
			if (args.WinnerTeam == _matchManager.LocalMediator.Hero.TeamId)
			{
				Hud.FriendlyTeamScore++;
			}
			else
			{
				Hud.OpponentTeamScore++;
			}
		}
		Hud.Visible = false;
		YouDied.Close();
		// Two round wins end the match: a friendly score of 1 plus a win gives 2, so isMatchOver
		// is true and the round panel is told so.
		bool isMatchOver = Hud.FriendlyTeamScore >= 2 || Hud.OpponentTeamScore >= 2;
		MatchOrRoundComplete.ShowWhenPTKRoundFinished(args.WinnerTeam, _kingTeamId, isMatchOver);
		_matchManager.LocalMediator.StopUpdate();
	}

	private void OnRoundResultsReceived(MatchResults matchResults)
	{
		// The death panel appears only when the round-complete panel is not already showing.
		if (!MatchOrRoundComplete.Visible)
		{
			SimpleLogger.Logger.Log<MatchContext>("OnRoundResultsReceived");
			Hud.Visible = false;
			YouDied.Show(matchResults);
		}
	}

	private void LocalPlayer_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
	{
		YouDied.Close();
		Hud.Visible = true;
		AudioManager.Instance.DisableExistListeners();
	}

	private void OnMatchFinished()
	{
		YouDied.Close();
		_stateConteroller.ChangeState(ApplicationState.MatchResult);
		// Round results stop once the match ends. Final results come from the master service
		// instead, and that handler removes itself on its first call.
		_networkManager.Client.GameService.OnRoundResultsReceived -= OnRoundResultsReceived;
		_networkManager.Client.MasterService.OnMatchResultsReceived += OnMatchResultsReceived;
		// Guarded because the current game may already be gone when the match finishes.
		if (_networkManager.Client.GameService.CurrentGame != null)
		{
			((QuaneRelRoomActor)_networkManager.Client.GameService.CurrentGame.LocalPlayer).OnRespawned -= LocalPlayer_OnRespawned;
		}
	}

	private void OnMatchResultsReceived(MatchResults matchResults)
	{
		_networkManager.Client.MasterService.OnMatchResultsReceived -= OnMatchResultsReceived;
		MatchOrRoundComplete.Visible = false;
		// OnMatchResults fires only after the results table is shown, and only if something has
		// been assigned to it.
		MatchResults.Show(matchResults);
		if (OnMatchResults != null)
		{
			OnMatchResults();
		}
	}

	public Action OnMatchResults;

	public void Destroy()
	{
		// Hides and tears down each panel, destroying the HUD's capture-the-flag and
		// protect-the-king handlers before the HUD itself, then removes the round and results
		// handlers.
		Hud.Visible = false;
		PauseHandler.Visible = false;
		MatchIsActive = false;
		YouDied.Close();
		YouDied.Destroy();
		Hud.CaptureTheFlagHandler.Destroy();
		Hud.ProtectTheKingHandler.Destroy();
		Hud.Destroy();
		MatchOrRoundComplete.Clear();
		GameModePopup.Destroy();
		if (_networkManager.Client.GameService.CurrentGame != null)
		{
			_networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged -= CurrentGameOnOnTeamPtkRoundStateChanged;
		}
		_networkManager.Client.GameService.OnRoundResultsReceived -= OnRoundResultsReceived;
		_networkManager.Client.MasterService.OnMatchResultsReceived -= OnMatchResultsReceived;
	}
}

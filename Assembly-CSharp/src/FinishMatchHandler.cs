/*
 * Tears down a finished match and returns to the main menu. Configure must supply the MatchContext
 * first; until then MatchIsActive is false and Finish only shows the connection splash. Finish
 * destroys the match context, detaches the audio manager, and then destroys the match objects and
 * the warning indicators. LoadMainScene is a separate step that switches application state and
 * announces the tap on the global message bus.
 */
using UI.Match.Hud.WarningIndicators;
using UnityClient.GameMatch;
using UnityClient.Management;
using UnityClient.Messaging;
using UnityEngine;

public class FinishMatchHandler
{
	private readonly MatchManager _matchManager;
	private readonly UI.Match.Hud.WarningIndicators.WarningIndicatorsHandler _warningIndicatorsHandler;
	private readonly IApplicationStateConteroller _stateConteroller;
	private readonly ConnectionContext _connectionContext;
	private MatchContext _matchContext;

	public FinishMatchHandler(ConnectionContext connectionContext,
		MatchManager matchManager,
		UI.Match.Hud.WarningIndicators.WarningIndicatorsHandler warningIndicatorsHandler,
		IApplicationStateConteroller stateConteroller)
	{
		_connectionContext = connectionContext;
		_matchManager = matchManager;
		_warningIndicatorsHandler = warningIndicatorsHandler;
		_stateConteroller = stateConteroller;
	}

	public void Configure(MatchContext matchContext)
	{
		_matchContext = matchContext;
	}

	public void Finish()
	{
		// The splash is shown even when no match is active, because it comes before the early
		// return.
		_connectionContext.ConnectionSplash.Visible = true;

		if (!MatchIsActive)
		{
			return;
		}
		
		_matchContext.Destroy();

		var audioTransform = AudioManager.Instance.transform;
		// Unparenting keeps the audio object from moving with, or being destroyed along with,
		// whatever it was attached to; it is then placed at the origin with no rotation.
		audioTransform.parent = null;
		audioTransform.position = Vector3.zero;
		audioTransform.rotation = Quaternion.identity;
	    
		_matchManager.DestroyAll();
		_warningIndicatorsHandler.Destroy();
	}

	public bool MatchIsActive
	{
		get { return _matchContext != null && _matchContext.MatchIsActive; }
	}

	public void LoadMainScene()
	{
		_stateConteroller.LoadMainMenu();
		((IMessageBusPoster)MessageBus.Global).Post(this, new MatchResultNextTapMessage());
	}
}

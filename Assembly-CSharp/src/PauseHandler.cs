/*
 * Pause menu for a running match. Resume saves settings, reapplies in-game settings to the
 * joystick and to every hero mediator, then closes the menu with an animation. Quit closes the
 * menu, finishes the match and leaves the game, and the main scene loads once the client reaches
 * ConnectingToMasterserver. Configure hooks match finish so the menu hides on its own, and Dispose
 * removes that hook.
 */
using System;
using EZData;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Heroes.Mediators;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.GameMatch;
using UnityEngine;

public class PauseHandler : IDisposable
{
	private readonly MatchManager _matchManager;

	private readonly FinishMatchHandler _finishMatchHandler;

	private readonly INetworkManager _networkManager;

	/// <summary>
	/// Holds the pending close timer, which disposes itself when it fires.
	/// </summary>
	private IDisposable _closeDisposable = Disposable.Empty;

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

	private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

	public readonly VariableContext<global::Options.SettingsContext> SettingsEzVariableContext = new VariableContext<global::Options.SettingsContext>(null);

	[Inject]
	public global::Options.SettingsContext Settings
	{
		get
		{
			return SettingsEzVariableContext.Value;
		}
		set
		{
			SettingsEzVariableContext.Value = value;
		}
	}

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
			// Setting Visible also shows or hides the settings panel and sets the animator's "in"
			// flag, so Settings and Animator must be assigned first.
			VisibleProperty.SetValue(value);
			Settings.Visible = value;
			Animator.SetBool("in", value);
		}
	}

	public Property<Animator> AnimatorProperty
	{
		get
		{
			return _privateAnimatorProperty;
		}
	}

	public Animator Animator
	{
		get
		{
			return AnimatorProperty.GetValue();
		}
		set
		{
			AnimatorProperty.SetValue(value);
		}
	}

	public PauseHandler(INetworkManager networkManager, MatchManager matchManager, FinishMatchHandler finishMatchHandler)
	{
		_matchManager = matchManager;
		_finishMatchHandler = finishMatchHandler;
		_networkManager = networkManager;
	}

	public void Configure()
	{
		_networkManager.Client.GameService.OnMatchFinished += OnMatchFinished;
	}

	private void OnMatchFinished()
	{
		// An open camera-angle adjustment is cancelled before the menu hides.
		if (Settings.CameraSettings)
		{
			Settings.CancelCameraAngle();
		}
		Visible = false;
	}

	public void Resume()
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("resume");
		Settings.SaveOnClose(true);
		JoystickArea.singleton.thumb.Init();
		_matchManager.LocalMediator.ApplyIngameSettings();
		// Each remote hero mediator gets the same settings as the local one.
		foreach (RemoteHeroMediator value in _matchManager.RemoteMediators.Values)
		{
			value.ApplyIngameSettings();
		}
		ClosePopup();
	}

	/// <summary>
	/// The state handler is added before leaving the game, so the ConnectingToMasterserver change that follows
	/// is not missed.
	/// </summary>
	public void Quit()
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("quit");
		ClosePopup();
		_networkManager.Client.OnStateChangedHandler += Client_OnStateChangedHandler;
		_finishMatchHandler.Finish();
		_networkManager.Client.GameService.LeaveGame(true);
	}

	/// <summary>
	/// Runs once: on ConnectingToMasterserver it removes itself and loads the main scene.
	/// </summary>
	private void Client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
	{
		if (e.Value == ClientState.ConnectingToMasterserver)
		{
			_networkManager.Client.OnStateChangedHandler -= Client_OnStateChangedHandler;
			_finishMatchHandler.LoadMainScene();
		}
	}

	private void ClosePopup()
	{
		// The "out" animation plays for 300 ms; then the menu hides and the flag is cleared so the
		// next close can play it again.
		Animator.SetBool("out", true);
		_closeDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300.0)).Subscribe(delegate
		{
			Visible = false;
			Animator.SetBool("out", false);
			_closeDisposable.Dispose();
		});
	}

	public void Dispose()
	{
		_networkManager.Client.GameService.OnMatchFinished -= OnMatchFinished;
	}
}

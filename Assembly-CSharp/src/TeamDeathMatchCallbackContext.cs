/*
 * Keeps team scores during Team mode games and plays a short animated caption whenever the local
 * team gains or loses the lead. When a game starts it zeroes both scores, records the local hero's
 * team and subscribes to every hero's kill event; each kill adds one point to one side. Lead
 * changes queue text that ShowNext plays one caption at a time through UniRx timers held in
 * _disposables. The injected MatchManager must be set before a game starts, and Configure must run
 * before IsPlayerFriendly.
 */
using System;
using System.Collections.Generic;
using EZData;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Heroes.Mediators;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.Heroes.Models;
using UnityEngine;
using Hero = UnityClient.Heroes.Models.Hero;
using Player = ExitGames.Client.Photon.LoadBalancing.Player;

public class TeamDeathMatchCallbackContext : Context, IDisposable
{
	[Inject]
	public MatchManager MatchManager { get; set; }

	private readonly INetworkManager _networkManager;
	private readonly CompositeDisposable _disposables = new CompositeDisposable();
	private Hero _localHero;
	/// <summary>
	/// Team of the local hero; it keeps its old value, 0 at first, if no hero in the match is
	/// local.
	/// </summary>
	private int _myTeamId;
	/// <summary>
	/// Starts true at 0:0, so the first message is always a lost lead, and ties never change it.
	/// </summary>
	private bool _myTeamLeads;
	/// <summary>
	/// 2 is only the initial capacity; the queue grows as needed.
	/// </summary>
	private Queue<string> _queue = new Queue<string>(2);
	private Camera _camera;

	private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
	public Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
	public Animator Animator
	{
		get { return AnimatorProperty.GetValue(); }
		set { AnimatorProperty.SetValue(value); }
	}
	    
	private readonly Property<bool> _privateVFXEnabledProperty = new Property<bool>();
	public Property<bool> VFXEnabledProperty { get { return _privateVFXEnabledProperty; } }
	public bool VFXEnabled
	{
		get { return VFXEnabledProperty.GetValue(); }
		set { VFXEnabledProperty.SetValue(value); }
	}
	    
	private readonly Property<string> _privateCaptionProperty = new Property<string>();
	public Property<string> CaptionProperty { get { return _privateCaptionProperty; } }
	public string Caption
	{
		get { return CaptionProperty.GetValue(); }
		set { CaptionProperty.SetValue(value); }
	}
	    
	private readonly Property<string> _privateDescriptionProperty = new Property<string>();
	public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }
	public string Description
	{
		get { return DescriptionProperty.GetValue(); }
		set { DescriptionProperty.SetValue(value); }
	}

	    
	private readonly Property<int> _privateMyTeamScoreProperty = new Property<int>();
	public Property<int> MyTeamScoreProperty { get { return _privateMyTeamScoreProperty; } }
	public int MyTeamScore
	{
		get { return MyTeamScoreProperty.GetValue(); }
		set { MyTeamScoreProperty.SetValue(value); }
	}
	    
	private readonly Property<int> _privateEnemyTeamScoreProperty = new Property<int>();
	public Property<int> EnemyTeamScoreProperty { get { return _privateEnemyTeamScoreProperty; } }
	public int EnemyTeamScore
	{
		get { return EnemyTeamScoreProperty.GetValue(); }
		set { EnemyTeamScoreProperty.SetValue(value); }
	}

    public TeamDeathMatchCallbackContext(INetworkManager networkManager)
    {
        _networkManager = networkManager;
	    _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
    }
    
    private void OnGameStarted()
    {
	    if (_networkManager.Client.GameService.CurrentGame.GameType != GameMode.Team)
		{// if game mode is not TDM, skip this
		    return;
	    }
	    
	    _myTeamLeads = true;

	    MyTeamScore = 0;
	    EnemyTeamScore = 0;
	    
	    var heroes = MatchManager.Heroes;

	    foreach (var hero in heroes.Values)
	    {
		    if (hero.IsLocal)
		    {
			    _myTeamId = hero.TeamId;
		    }

		    hero.Actor.OnKilledSomeone += Actor_OnKilledSomeone;
	    }
    }
    
    private void Actor_OnKilledSomeone(QuaneRelRoomActor sender, QuaneRelRoomActor.KilledSomeoneEventArgs args)
    {
	    // A kill by anyone outside our team counts for the enemy. Example: from 0:0 an enemy kill
	    // gives 0:1, clears the lead flag and queues the lost-lead caption; two of our kills then
	    // give 2:1 and queue the leads caption.
	    if (sender.TeamId == _myTeamId)
	    {// that means that my team did kill this time
		    MyTeamScore += 1;
	    }
	    else
	    {// that means that enemy team did kill this time
		    EnemyTeamScore += 1;
	    }
	    
	    
	    if (MyTeamScore > EnemyTeamScore && !_myTeamLeads)
	    {
		    ShowInfo("Your team leads!");
		    _myTeamLeads = true;
	    }
	    else if (MyTeamScore < EnemyTeamScore && _myTeamLeads)
	    {
		    _myTeamLeads = false;
		    ShowInfo("Your team lost the lead!");
	    }
	    
	    
    }

    private void ShowInfo(string text)
    {
	    _queue.Enqueue(text);

	    // While a caption plays VFXEnabled is true, so new text waits until the five-second timer
	    // calls ShowNext.
	    if (!VFXEnabled)
	    {
		    ShowNext();
	    }
    }
    
    private void ShowNext()
    {
	    if (_queue.Count == 0)
	    {
		    return;
	    }
	    
	    InitCamera();
	    
	    // Cancels any pending timers so that only one show/hide chain is scheduled.
	    _disposables.Clear();
	    
	    Observable.Timer(TimeSpan.FromSeconds(0.5f))
		    .Subscribe(_ =>
		    {
			    Caption = _queue.Dequeue();
			    Description = string.Empty;
			    Animator.SetBool("play", true);
			    // Marked enabled only when a camera was found; without one the queue still
			    // advances after five seconds.
			    VFXEnabled = _camera != null;

			    Observable.Timer(TimeSpan.FromSeconds(5))
				    .Subscribe((t2) =>
				    {
					    VFXEnabled = false;
					    Animator.SetBool("play", false);
					    ShowNext();
				    })
				    .AddTo(_disposables);
		    })
		    .AddTo(_disposables);
    }

    public bool IsPlayerFriendly(int playerId)
    {
	    Player player = _networkManager.Client.GameService.CurrentGame.GetPlayer(playerId);
	    if (player == null)
	    {
		    throw new ArgumentNullException("player", "NULL");
	    }
	    var actor = player as QuaneRel.Client.QuaneRelRoomActor;
	    // Compares with the hero given to Configure; a null player from GetPlayer throws
	    // ArgumentNullException above.
	    return actor.TeamId == _localHero.TeamId;
    }

    private void InitCamera()
    {
	    if (_camera != null || Animator == null)
	    {
		    return;
	    }
	    
	    // The animator's last child is taken as the caption camera. It is cached, so the
	    // orthographic size is scaled by the canvas factor only once.
	    _camera = Animator.transform.GetChild(Animator.transform.childCount - 1).GetComponent<Camera>();

	    if (_camera != null)
	    {	    
		    _camera.orthographicSize *= CanvasHandler.ScaleFactor;
	    }
    }

    public void Dispose()
    {
	    _disposables.Clear();
	    
	    _networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
	    
	    // Only heroes present in MatchManager.Heroes at this moment are unsubscribed.
	    foreach (var hero in MatchManager.Heroes.Values)
	    {
		    hero.Actor.OnKilledSomeone -= Actor_OnKilledSomeone;
	    }
    }

    public void Configure(Hero localHero)
    {
	    _localHero = localHero;
    }
}

/*
 * Copies the room actor's hit points into the hero's Hp property once per second while running.
 * Start marks the controller active and subscribes a one-second interval. Stop clears the flag and
 * disposes that subscription, so Start can be called again later to resume polling.
 */
using System;
using QuaneRel.Client;
using UnityClient.Heroes.Models;
using UniRx;

public class HeroHealthPointUpdateController 
{
    private const float _UPDATE_TIME = 1f;

    private bool _isActive;
    private readonly QuaneRelRoomActor _actor;
    private readonly Hero _hero;

    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    public HeroHealthPointUpdateController(QuaneRelRoomActor actor, Hero hero)
    {
        _actor = actor;
        _hero = hero;
        _isActive = false;
    }

    public bool IsActive
    {
        get { return _isActive; }
    }

    public static HeroHealthPointUpdateController Create(QuaneRelRoomActor actor, Hero hero)
    {
        return new HeroHealthPointUpdateController(actor, hero);
    }

    public void Start()
    {
        // A second Start while active would otherwise add a duplicate interval subscription and
        // update Hp twice per second.
        if (_isActive)
        {
            return;
        }

        _isActive = true;

        Observable.Interval(TimeSpan.FromSeconds(_UPDATE_TIME))
            .Where(condition => _isActive)
            .Subscribe(x =>
            {
                UpdateHealthPoint();
            })
            .AddTo(_disposables);
    }

    public void Stop()
    {
        _isActive = false;
        // Clear disposes the interval but leaves the CompositeDisposable usable, unlike Dispose,
        // so a later Start can add a new subscription to it.
        _disposables.Clear();
    }

    private void UpdateHealthPoint()
    {
        _hero.Hp.Value = _actor.HitPoints;
    }
    
}

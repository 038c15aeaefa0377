/*
 * Tells each hero in a match which surface type it stands on. On game start it picks a default
 * type from the current map id, turns the ambient object on and wraps each match hero in a
 * HeroSurface. Each HeroSurface polls its hero's position every 250 ms while the hero is alive and
 * moving. The surface is found in the static Surface list and passed to the hero, and positions
 * outside every surface get the default type.
 */
using System;
using System.Collections.Generic;
using UnityClient;
using UnityClient.Heroes.Models;
using UnityClient.GameMatch;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;
using Surf = UnityClient.AudioSystem.Surface;
using QuaneRel.Client;

// ReSharper disable ArrangeMethodOrOperatorBody
public class SurfaceHandler : IDisposable
{
    private readonly INetworkManager _networkManager;
    private readonly MatchManager _matchManager;
    /// <summary>
    /// The field is static, so the default picked for the latest match is shared by every
    /// HeroSurface.
    /// </summary>
    private static Surf.SurfaceType _defaultSurfaceType = Surf.SurfaceType.Ground;
    private readonly List<HeroSurface> _heroes = new List<HeroSurface>();
    private GameObject _ambSoundGO;

    public SurfaceHandler(INetworkManager networkManager, MatchManager matchManager)
    {
        _networkManager = networkManager;
        _matchManager = matchManager;
        // The ambient object stays hidden from construction until OnGameStarted turns it back on.
        _ambSoundGO = GameObject.Find("AMBSound");
        if (_ambSoundGO != null)
            _ambSoundGO.SetActive(false);

        // The start handler is attached only when sounds are on at construction; turning sounds on
        // later does not attach it.
        if (AudioManager.Instance.IsPlaySounds.Value)
        {
            _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
        }
    }

    private void SetDefaultSurfaceType()
    {
        // Map id 0 and any unlisted id use Ground; ids 1 to 3 use Stone.
        int currMap = MapManager.Instance.Current.Id;
        switch (currMap)
        {
            case 0:
                _defaultSurfaceType = Surf.SurfaceType.Ground;
                break;
            case 1:
                _defaultSurfaceType = Surf.SurfaceType.Stone;
                break;
            case 2:
                _defaultSurfaceType = Surf.SurfaceType.Stone;
                break;
            case 3:
                _defaultSurfaceType = Surf.SurfaceType.Stone;
                break;
            default:
                _defaultSurfaceType = Surf.SurfaceType.Ground;
                break;
        }
    }

    public void OnGameStarted()
    {
        //set matchrelated def surfacetype
        SetDefaultSurfaceType();

        //turn ambient sound on
        if (_ambSoundGO != null)
            _ambSoundGO.SetActive(true);

        foreach (var hero in _matchManager.Heroes)
        {
            _heroes.Add(new HeroSurface(hero.Value));
        }
    }

    public void Dispose()
    {
        foreach (var heroSurface in _heroes)
        {
            heroSurface.Dispose();
        }
        _networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
        _heroes.Clear();
        // Clears the static surface list, which affects every Surface object, not only this
        // match's.
        Surface.Dispose();
    }

    private class HeroSurface
    {
        private Surface _currentSurface;

        private Hero _hero;
        private IDisposable _disposable = Disposable.Empty;

        private ReactiveProperty<bool> _isMove = new ReactiveProperty<bool>();

        public HeroSurface(Hero hero)
        {
            _hero = hero;
            _hero.OnMoveTypeChanged += UpdateMoveType;
            _disposable = Observable.Interval(TimeSpan.FromMilliseconds(250)).Where(_ => !_hero.IsDead.Value && _isMove.Value)
                                    .Subscribe(_ =>
                                    {
                                        // A new search runs only when the hero has no current
                                        // surface or has left its bounds, so a hero moving within
                                        // one surface calls InteractWithSurface once.
                                        if (_currentSurface == null || !_currentSurface.CheckPosition(_hero.Position))
                                        {
                                            TryGetSurface();
                                        }
                                    });
        }

        private void UpdateMoveType(MoveType moveType)
        {
            _isMove.Value = moveType != MoveType.Idle;
        }

        private void TryGetSurface()
        {
            var currentSurface = FindSurfaceByPosition(_hero.Position);
            _currentSurface = currentSurface;
            // When no surface is found, _currentSurface stays null, so every later tick searches
            // again and reports the default type again while the hero moves.
            if (currentSurface != null)
            {
                _hero.InteractWithSurface(currentSurface.surfaceType);
            }
            else
            {
                _hero.InteractWithSurface(_defaultSurfaceType);
            }
        }

        private Surface FindSurfaceByPosition(Vector3 pos)
        {
            // Surfaces are checked in list order, so where two overlap, the one registered earlier
            // wins.
            for (int i = 0; i < Surface.surfaces.Count; i++)
            {
                if (Surface.surfaces[i].CheckPosition(pos))
                {
                    return Surface.surfaces[i];
                }
            }

            return null;
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}

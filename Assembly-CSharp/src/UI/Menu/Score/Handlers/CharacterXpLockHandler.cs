/*
 * Tracks whether a character level goes above the maximum level of the selected character's tier,
 * and exposes the result as bindable state for the score screen. Configure reads the selected
 * character's tier number from the client's user data. It then looks up that tier's limits in the
 * balance data and stores the lock flag and the tier number. Start reruns Configure. When the lock
 * flag has flipped, Start waits one second and then pushes the new flag through LockSbj. IsActive
 * stays true while Start is deciding or waiting, so callers can hold later steps until it clears.
 */
#region using directives

using System;
using EZData;
using QuaneRel.Common.GameBalance;
using QuaneRel.Common.GameBalance.Formulas;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityEngine;

#endregion

namespace UI.Menu.Score.Handlers
{
    public class CharacterXpLockHandler : Context
    {
        private readonly INetworkManager _networkManager;
        private readonly ReactiveProperty<bool> _isActive = new ReactiveProperty<bool>(false);
        private readonly ISubject<bool> _lockSbj = new Subject<bool>();
        private readonly ReactiveProperty<bool> _activated = new ReactiveProperty<bool>();

        private readonly Property<int> _privateCharacterTierProperty = new Property<int>();
        private readonly Property<bool> _privateLockedProperty = new Property<bool>();

        public CharacterXpLockHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public ReactiveProperty<bool> IsActive
        {
            get { return _isActive; }
        }

        public ISubject<bool> LockSbj
        {
            get { return _lockSbj; }
        }

        public void Configure(int characterLevel)
        {
            int newTierNr = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr;
            NewTierInfo info = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(newTierNr);

            // The test is strictly greater: with MaxLevel 10, level 10 stays unlocked and level 11
            // is locked.
            Locked = characterLevel > info.MaxLevel;
            CharacterTier = info.Nr;
        }

        public void Start(int characterLevel)
        {
            IsActive.Value = true;

            // The flag left by the previous Configure or Start is saved before Configure
            // overwrites it, so only an actual change starts the delayed notification.
            bool prevLocked = Locked;
            Configure(characterLevel);

            if (prevLocked != Locked)
            {
                TimeSpan delayTime = TimeSpan.FromMilliseconds(1000);
                Logger.Log(">>>>>>>>>>>>>> Need to show lock/unlock animation " + Locked);
                // The variable is set before Subscribe so the closure has a value to capture. The
                // timer fires only after Subscribe has returned, so the callback disposes the real
                // subscription.
                IDisposable timerDisposable = Disposable.Empty;
                timerDisposable = Observable.Timer(delayTime)
                                            .Subscribe(_ =>
                                                       {
                                                           LockSbj.OnNext(Locked);
                                                           IsActive.Value = false;
                                                           timerDisposable.Dispose();
                                                       });
            }
            else
            {
                IsActive.Value = false;
            }
        }

        public ReactiveProperty<bool> Activated
        {
            get { return _activated; }
        }

        public Property<int> CharacterTierProperty
        {
            get { return _privateCharacterTierProperty; }
        }

        public int CharacterTier
        {
            get { return CharacterTierProperty.GetValue(); }
            set { CharacterTierProperty.SetValue(value); }
        }

        public Property<bool> LockedProperty
        {
            get { return _privateLockedProperty; }
        }

        public bool Locked
        {
            get { return LockedProperty.GetValue(); }
            set { LockedProperty.SetValue(value); }
        }
    }
}

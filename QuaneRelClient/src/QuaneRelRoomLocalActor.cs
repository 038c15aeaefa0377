/*
 * Represents the player's own actor in a game room. It sends the local player's actions as
 * operations through the client: movement, jumps, attacks, abilities, shots, blocking, focus and
 * revive. It also reacts to room events addressed to this player. When the actor's properties
 * carry private character data, that data is configured and its user becomes the client's user.
 * Later XP change events copy the room-reported XP into that data and into the client's user. Some
 * local state is set alongside the request it belongs to, and a destroyed actor refuses to start
 * blocking or focusing.
 */
namespace QuaneRel.Client {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Db.Model.Entities;
    using Events;
    using Events.Game;
    using ExitGames.Client.Photon;
    using ExitGames.Client.Photon.LoadBalancing;
    using InGame;
    using Operations;
    using Operations.Game;
    using QuaneRel.Shared;
    using Serialization;
    using DataContract = QuaneRel.Client.Serialization.DataContract;
    using SlimMath;

    public class QuaneRelRoomLocalActor : QuaneRelRoomActor {
        /// <summary>
        /// Private character and user data received through actor properties. It stays null until a
        /// property update carries it, and the XP handlers do nothing until then.
        /// </summary>
        private PrivateCharacterInfo _characterData;

        public override bool IsLocal => true;

        /// <summary>
        /// Subscribes to the base actor's XP and destruction events so the cached character data
        /// and the focus target follow the room state.
        /// </summary>
        protected internal QuaneRelRoomLocalActor(int actorNr, QuaneRelClient client) : base(actorNr, client) {
            OnEarnedUserXPChanged += QuaneRelRoomLocalActor_OnEarnedUserXPChanged;
            OnEarnedCharacterXPChanged += QuaneRelRoomLocalActor_OnEarnedCharacterXPChanged;
            OnDestroyed += QuaneRelRoomLocalActor_OnDestroyed;
        }

        private void QuaneRelRoomLocalActor_OnDestroyed() {
            // Clears the focus locally without sending a request. Afterwards the FocusingTarget
            // setter on a destroyed actor accepts only null.
            _focusingTarget = null;
        }

        public PrivateCharacterInfo CharacterData => _characterData;

        void QuaneRelRoomLocalActor_OnEarnedUserXPChanged(object sender, ValueChangedExEventArgs<int> e) {
            // Copies the room's user XP into both the cached character data and the client's user
            // entity. This is skipped until private character data has arrived.
            if (CharacterData != null) CharacterData.User.DbEntity.UpdateableData.XP = this.Client.User.DbEntity.UpdateableData.XP = Info.User.XP;
        }

        void QuaneRelRoomLocalActor_OnEarnedCharacterXPChanged(object sender, ValueChangedExEventArgs<int> e) {
            if (CharacterData != null) {
                // The client may have no character of the same class as the room character; in
                // that case only the cached character data is updated.
                var clientCharacter = this.Client.User.TryGetCharacterByClass(Info.Character.ClassId);

                CharacterData.Character.PublicInfo.XP = Info.Character.XP;
                if (clientCharacter != null) clientCharacter.PublicInfo.XP = Info.Character.XP;
            }
        }

        protected internal override void CacheProperties(Dictionary<object, object> properties) {
            // Null or empty updates return before the base class sees them.
            if (properties == null || properties.Count == 0) return;
            base.CacheProperties(properties);

            // Runs only when the update carries private character data. The character and user are
            // configured against the client's static data, the user becomes the client's user, and
            // XP from the room info overrides the stored XP values.
            if (this.ReadPropertyValue(properties, ActorParameter.PrivateCharacterData, ref _characterData)) {
                _characterData.Character.Configure(this.Client.StaticData, _characterData.User);
                _characterData.User.DbEntity.Configure(this.Client.StaticData);
                this.Client.User = _characterData.User;
                _characterData.User.DbEntity.UpdateableData.XP = Info.User.XP;
                var character = _characterData.User.TryGetCharacterByClass(Info.Character.ClassId);
                if (character != null) character.PublicInfo.XP = Info.Character.XP;
            }
        }

        #region Request

        public void Move(TransformData transform, SlimVector3 velocity) {
            // The local transform and velocity are updated before the request is sent, not when
            // the server confirms it.
            this.TransformData = transform;
            this.Velocity = velocity;

            // The rotation is sent only as a packed Y angle taken from the Unity-style Euler
            // angles.
            this.Client.OpCustom(OperationCode.Move, new MoveRequest {
                Position = transform.Position,
                Velocity = velocity,
                YAngle = AnglePacker.Pack(transform.Rotation.Unity3dEulerAngles.Y)
            }, true);
        }

        public void Jump() {
            this.Client.OpCustom(OperationCode.Jump, new JumpRequest(), true);
        }

        public void MeleeAttack(params QuaneRelRoomActor[] victims) {
            // Sends only the actor IDs of the victims; calling with no arguments sends an empty
            // array.
            this.Client.OpCustom(OperationCode.MeleeAttack, new MeleeAttackRequest(victims.Select(v => v.ID).ToArray()), true);
        }

        public void TryStartAttackPreparation() {
            this.Client.OpCustom(OperationCode.PrepareAttack, new PrepareAttackRequest(), true);
        }

        public void AbilityUse(UserAbility ability, QuaneRelRoomActor target = null) {
            // A null target is sent as actor number 0.
            this.Client.OpCustom(OperationCode.AbilityUse, new AbilityUseRequest {
                TargetActorNr = target?.ID ?? 0,
                AbilityId = ability.AbilityId.Value
            }, true);
        }

        public void Shoot(int targetActorNr = 0) {
            // The sender is taken from the current game's local player; the target defaults to 0.
            this.Client.OpCustom(OperationCode.Shoot, new ShootRequest {
                SenderActorNr = this.Client.GameService.CurrentGame.LocalPlayer.ID,
                TargetActorNr = targetActorNr
            }, true);
        }

        /// <summary>
        /// Resolves to true only when the return code is 0. On success the response's
        /// GoldDifference is applied to gold, with a coin change of 0.
        /// </summary>
        public IOperationResult<bool> InstantRevive() => this.Client.RequestAsync(OperationCode.InstantRevive).Chain(r => {
            if (r.ReturnCode == 0) {
                var opRes = DataContract.Response<InstantReviveResponse>(r.Parameters);
                this.Client.MasterService.CurrenciesService.ChangeCurrencies(0, goldDiff: opRes.GoldDifference);
            }
            return r.ReturnCode == 0;
        });

        /// <summary>
        /// Resolves to the response's GoldDifference as the price, or to 0 when the return code is
        /// nonzero.
        /// </summary>
        public IOperationResult<int> GetInstantReviveGoldPrice() => this.Client.RequestAsync(OperationCode.GetInstantReviveGoldPrice).Chain(r =>
            r.ReturnCode != 0 ? 0 : DataContract.Response<InstantReviveResponse>(r.Parameters).GoldDifference);

        #endregion

        public void SetUsingBlock(bool isUsing) {
            // An unchanged value returns without a request or an event. Turning blocking on for a
            // destroyed actor throws, while turning it off is still allowed.
            if (isUsing == this.IsUsingBlock) return;
            if (isUsing && this.IsDestroyed) throw new InvalidOperationException("Destroyed");

            // The local flag is set first, then the request goes out, then subscribers are
            // notified, so handlers already see the new value.
            this.IsUsingBlock = isUsing;
            this.Client.OpCustom(OperationCode.ChangeIsBlockUsing, new ChangeIsBlockUsingRequest {
                IsUsingBlock = isUsing
            }, true);
            InvokeOnIsUsingBlockChanged();
        }

        #region Events handling

        public event Action OnInactivityPenalty;

        protected internal override bool TryHandleEvent(EventData photonEvent) {
            // Returns true for the three codes handled here and passes every other code to the
            // base actor's handler.
            switch ((Events.Game.EventCode)photonEvent.Code) {
                case Events.Game.EventCode.LootPickedUp:
                    var evt = DataContract.Event<LootPickedUpEvent>(photonEvent);
                    // The subscriber list is read before currencies and tournament XP change, and
                    // subscribers are called only after both updates.
                    var evtHandler = OnLootPickedUp;
                    var entity = this.Client.User.DbEntity;
                    this.Client.MasterService.CurrenciesService.ChangeCurrencies(coinsDiff: evt.CoinsAdded, goldDiff: evt.GoldAdded);
                    entity.TournamentXP = entity.TournamentXP + evt.XPAdded;
                    if (evtHandler != null) evtHandler(evt);
                    break;

                case Events.Game.EventCode.FocusedChanged:
                    var evt2 = DataContract.Event<FocusedChangedEvent>(photonEvent);
                    // Focused chooses between the start and stop events. The origin actor number
                    // is looked up among the room's players, and the player found is cast to the
                    // room actor type.
                    var evtHandler2 = evt2.Focused ? OnStartFocusOnYouAsTarget : OnStopFocusOnYouAsTarget;
                    Player player;
                    if (Room.PlayersDictionary.TryGetValue(evt2.OriginActorNr, out player)) {
                        if (evtHandler2 != null) evtHandler2((QuaneRelRoomActor)player);
                    }
                    else {
                        // An unknown origin actor is logged with the stack trace, and the event is
                        // still reported as handled.
                        Console.WriteLine("Can't find player " + evt2.OriginActorNr + ", " + Environment.StackTrace);
                    }
                    break;

                case Events.Game.EventCode.InactivityPenalty:
                    OnInactivityPenalty?.Invoke();
                    break;

                default:
                    return base.TryHandleEvent(photonEvent);
            }
            return true;
        }

        public event Action<LootPickedUpEvent> OnLootPickedUp;
        public event Action<QuaneRelRoomActor> OnStartFocusOnYouAsTarget;
        public event Action<QuaneRelRoomActor> OnStopFocusOnYouAsTarget;

        #endregion

        #region Focusing

        private QuaneRelRoomActor _focusingTarget;

        /// <summary>
        /// Set it to null to stop focus on enemy
        /// </summary>
        public QuaneRelRoomActor FocusingTarget {
            get { return _focusingTarget; }
            set {
                // Assigning the current value sends nothing.
                if (_focusingTarget == value) return;
                // A destroyed actor may only clear its focus, which happens locally without a
                // request; a non-null value throws.
                if (IsDestroyed) {
                    if (value != null) throw new InvalidOperationException("Can't focus on target when destroyed");
                    _focusingTarget = null;
                    return;
                }
                // Sends the target's ID, or 0 for null. The field is stored only after the request
                // was sent; a failed send throws and leaves the old target in place.
                var sucess = this.Client.OpCustom(OperationCode.SetFocusingTarget, new SetFocusingTargetRequest { TargetActorNr = value?.ID ?? 0 });
                if (!sucess) throw new InvalidOperationException("Can't send focusting target set request");
                _focusingTarget = value;
            }
        }

        #endregion
    }
}

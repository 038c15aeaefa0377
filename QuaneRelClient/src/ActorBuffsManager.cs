/*
 * Keeps the list of active buffs on one actor in step with game events sent by the server.
 * TryProcessEvent handles buff activation, deactivation and timer restart, updates the list, and
 * raises the matching event. It returns false for any other event code. Buff settings seen in
 * activation events are cached by settings id, so later activations can arrive without them.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Events.Game;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
    public class ActorBuffsManager
    {
        public QuaneRelRoomActor Actor { get; }

        public event TypedEventHandler<ActorBuffsManager, ActorBuff> OnBuffActivated;
        public event TypedEventHandler<ActorBuffsManager, ActorBuff> OnBuffDeactivated;
        public event TypedEventHandler<ActorBuffsManager, ActorBuff> OnBuffTimerRestarted;

        /// <summary>
        /// Settings cached by SettingsId from earlier activation events, used when an event carries
        /// only the id.
        /// </summary>
        private readonly Dictionary<int, BasicBuffSettings> _buffSettings = new Dictionary<int, BasicBuffSettings>();
        private readonly List<ActorBuff> _list = new List<ActorBuff>();

        internal ActorBuffsManager(QuaneRelRoomActor actor)
        {
            Actor = actor;
            // A read-only wrapper over _list, so callers see additions and removals but cannot
            // change the list.
            ActiveList = _list.AsReadOnly();
        }

        public IList<ActorBuff> ActiveList { get; }

        public bool TryProcessEvent(EventData eventData)
        {
            switch ((EventCode)eventData.Code)
            {
                case EventCode.BuffActivated:
                {
                    var ev = eventData.Event<BuffActivatedEvent>();
                    // When the event has no settings, they must already be cached; an id never
                    // seen before makes the dictionary lookup throw KeyNotFoundException.
                    if (ev.Buff != null)
                        _buffSettings[ev.SettingsId] = ev.Buff;
                    else
                        ev.Buff = _buffSettings[ev.SettingsId];
                    ComplexAbilitySettings sourceAbility;
                    // An unknown ability id leaves sourceAbility null, and the buff is still
                    // created.
                    Actor.Client.StaticData.Abilities.TryGetValue(ev.SourceAbilityId, out sourceAbility);
                    var buff = new ActorBuff(Actor, ev.Buff, ev.InstanceId, sourceAbility, ev.IsSourceAbilityBoosted, ev.UpgradeLevel, Actor.Client.ServerUtcNow);
                    _list.Add(buff);
                    OnBuffActivated.Raise(this, buff);
                    break;
                }
                case EventCode.BuffDeactivated:
                {
                    var ev = eventData.Event<BuffDeactivatedEvent>();
                    // First throws InvalidOperationException if no active buff has this instance
                    // id.
                    var buff = _list.First(el => el.InstanceId == ev.InstanceId);
                    _list.Remove(buff);
                    // The deactivator fields are set before Deactivate so the buff's own
                    // OnDeactivated handlers already see them.
                    buff.DeactivatorEffectAbilityId = ev.DeactivatorEffectAbilityId;
                    buff.DeactivatorEffectActorNr = ev.DeactivatorEffectActorNr;
                    buff.Deactivate();
                    OnBuffDeactivated.Raise(this, buff);
                    break;
                }
                case EventCode.BuffTimerRestarted:
                {
                    var ev = eventData.Event<BuffTimerRestartedEvent>();
                    var buff = _list.First(el => el.InstanceId == ev.InstanceId);
                    // The restart time is moved back by half the round trip, treated as
                    // milliseconds; with a round trip of 80, the timer starts 40 ms before the
                    // current server time.
                    buff.TimerStartedAtUtc = Actor.Client.ServerUtcNow - System.TimeSpan.FromMilliseconds(Actor.Client.RoundTripTime / 2f);
                    OnBuffTimerRestarted.Raise(this, buff);
                    break;
                }
                default:
                    // Unrecognised events return false so the caller can pass them on elsewhere.
                    return false;
            }
            return true;
        }
    }
}

/*
 * Keeps the map's Flag objects and the HUD flag tracker in step with the current game's flag
 * events. Configure collects the scene's flags by team and subscribes to OnFlagEvent. Configure
 * calls Destroy first, so a repeated Configure neither subscribes twice nor keeps stale flags.
 * Each event looks up the team's flag and remembered carrier, applies the pickup, drop, delivery
 * or return, and updates the tracker. A carrier is remembered only from a pickup until the next
 * event for that team.
 */
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Events.Game;
using SlimMathExtensions;
using UI.Match.Hud.Trackers;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.GameMatch.FlagSystem
{
    /// <summary>
    /// Moves the flags of the map after the server's flag events: the carrier is the living hero
    /// nearest to the event's position, and the flag markers follow the flags.
    /// </summary>
    public class FlagManager
    {
        private readonly INetworkManager _networkManager;
        private readonly MatchManager _matchManager;
        private readonly Dictionary<byte, Flag> _flags = new Dictionary<byte, Flag>();
        /// <summary>
        /// Carrier per team, set at pickup and removed by every event that follows it.
        /// </summary>
        private readonly Dictionary<byte, Hero> _carriers = new Dictionary<byte, Hero>();

        public FlagManager(INetworkManager networkManager, MatchManager matchManager)
        {
            _networkManager = networkManager;
            _matchManager = matchManager;
        }

        /// <summary>
        /// Takes the flags placed on the map, one per team.
        /// </summary>
        public void Configure()
        {
            Destroy();
            foreach (var flag in Object.FindObjectsOfType<Flag>())
            {
                // Flags sharing a Team value overwrite each other, so the last one found wins.
                _flags[flag.Team] = flag;
            }
            _networkManager.Client.GameService.CurrentGame.OnFlagEvent += OnFlagEvent;
        }

        public void Destroy()
        {
            var game = _networkManager.Client.GameService.CurrentGame;
            if (game != null)
            {
                game.OnFlagEvent -= OnFlagEvent;
            }
            _flags.Clear();
            _carriers.Clear();
        }

        private void OnFlagEvent(FlagEvent e)
        {
            Flag flag;
            // Events for a team with no flag in the scene are ignored.
            if (!_flags.TryGetValue(e.Team, out flag))
            {
                return;
            }

            Hero carrier;
            _carriers.TryGetValue(e.Team, out carrier);
            var position = e.TransformData.Position.ToUnityVector3();

            switch (e.TypeCasted)
            {
                case FlagEvent.FlagEventType.PickedUp:
                    // The event names no hero, so the carrier is taken to be the living hero
                    // nearest the pickup position. If none is alive, the flag is not attached, but
                    // the tracker still shows it as picked up.
                    carrier = NearestLivingHero(position);
                    if (carrier != null)
                    {
                        _carriers[e.Team] = carrier;
                        carrier.FlagHandler.PickUpFlag(flag);
                    }
                    SetTracker(flag, e.Team, true);
                    // Returning here skips the removal below, so the carrier is still known for
                    // the following drop or delivery.
                    return;
                case FlagEvent.FlagEventType.Dropped:
                    if (carrier != null)
                    {
                        carrier.FlagHandler.DropFlag(flag);
                    }
                    else
                    {
                        flag.HandleDrop();
                    }
                    // Set after the drop is handled, so the flag ends at the position the server
                    // reported rather than wherever the carrier's transform left it.
                    flag.transform.position = position;
                    break;
                case FlagEvent.FlagEventType.Delivered:
                    if (carrier != null)
                    {
                        carrier.FlagHandler.DeliverFlag(flag);
                    }
                    else
                    {
                        flag.HandleDeliver();
                    }
                    break;
                // Every other event type is treated as a return to base.
                default:
                    flag.HandleReturn();
                    break;
            }

            // Reached after a drop, delivery or return, so the tracker is told the flag is no
            // longer carried.
            _carriers.Remove(e.Team);
            SetTracker(flag, e.Team, false);
        }

        private Hero NearestLivingHero(Vector3 position)
        {
            // Squared distance gives the same order as distance without square roots.
            // FirstOrDefault yields null when every hero is dead.
            return _matchManager.Heroes.Values
                .Where(h => !h.IsDead.Value)
                .OrderBy(h => (h.Position - position).sqrMagnitude)
                .FirstOrDefault();
        }

        private void SetTracker(Flag flag, byte team, bool pickedUp)
        {
            var tracker = CTFFlagTracker.Instance;
            if (tracker == null)
            {
                return;
            }

            // The flag of the local player's team fills the tracker's local slot, and any other
            // team's flag fills the enemy slot.
            if (team == _networkManager.Client.GameService.CurrentGame.LocalPlayer.TeamId)
            {
                tracker.SetLocalFlagObj(flag);
            }
            else
            {
                tracker.SetEnemyFlagObj(flag);
            }

            if (pickedUp)
            {
                tracker.HandleFlagPickedUp(team);
            }
            else
            {
                tracker.HandleFlagDroppedDelivered(team);
            }
        }
    }
}

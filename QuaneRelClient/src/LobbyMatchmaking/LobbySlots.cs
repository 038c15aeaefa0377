/*
 * Mirrors the server's lobby slot list on the client. An initialization event rebuilds the whole
 * list, and later events change single slots by index; placement, removal and player-state changes
 * are also raised to listeners. TryHandleEvent is the only place the slots change, and it returns
 * false for event codes it does not handle. Index-based events assume initialization came first,
 * since indexing an empty list throws. KickPlayer sends a request and leaves the slots untouched.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client.LobbyMatchmaking
{
    /// <summary>
    /// Keeps the lobby's slots in step with the server's slot events.
    /// </summary>
    public class LobbySlots : IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;
        /// <summary>
        /// Position in this list equals the slot index set at initialization, and every later event
        /// addresses slots by that index.
        /// </summary>
        private readonly List<LobbySlot> _slots = new List<LobbySlot>();

        /// <summary>
        /// Exposes the live list, whose entries are changed in place, so a slot reference held by a
        /// listener sees later updates.
        /// </summary>
        public IReadOnlyList<LobbySlot> Slots => _slots;

        public event EventHandlerEx<SlotArgs> PlayerPlaced;
        public event EventHandlerEx<PlayerRemovedSlotArgs> PlayerRemoved;
        public event EventHandlerEx<SlotArgs> SlotPlayerStateChanged;

        public LobbySlots(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            _client = client;
        }

        public IOperationResult<bool> KickPlayer(int userId)
        {
            return _client.RequestAsync(OperationCode.LobbyKickPlayer, new LobbyKickPlayerRequest(userId), false).ChainAsOkOrError();
        }

        public bool TryHandleEvent(EventData photonEvent)
        {
            switch ((EventCode)photonEvent.Code)
            {
                case EventCode.LobbySlotsInitialization:
                {
                    var ev = photonEvent.Event<LobbySlotsInitializationEvent>();
                    _slots.Clear();
                    // SlotUsers sets the count, and the mode and state arrays are read at the same
                    // index, so a shorter array throws. For example, six users yield slots 0 to 5.
                    // No event is raised here.
                    for (var i = 0; i < ev.SlotUsers.Length; i++)
                        _slots.Add(new LobbySlot(i, (SlotMode)ev.SlotModeCodes[i], _client.ConfigureUserInfo(ev.SlotUsers[i]),
                            (SlotPlayerState)ev.SlotPlayerStateCodes[i]));
                    break;
                }
                case EventCode.LobbyPlayerPlaced:
                {
                    var ev = photonEvent.Event<LobbyPlayerPlacedEvent>();
                    // An out-of-range SlotIndex, such as one arriving before initialization,
                    // throws from the list indexer.
                    var slot = _slots[ev.SlotIndex];
                    slot.PlacedUser = _client.ConfigureUserInfo(ev.User);
                    PlayerPlaced?.Invoke(this, new SlotArgs(slot));
                    break;
                }
                case EventCode.LobbyPlayerRemoved:
                {
                    var ev = photonEvent.Event<LobbyPlayerRemovedEvent>();
                    var slot = _slots[ev.SlotIndex];
                    // Handlers get the slot as it was, with the user who left; the lobby's slot is emptied first.
                    var removed = new LobbySlot(slot.Index, slot.Mode, slot.PlacedUser, slot.PlayerState);
                    slot.PlacedUser = default(User.PublishedInfo);
                    // Listeners that read Slots during this event already see the slot empty; only
                    // the args keep the departed user.
                    PlayerRemoved?.Invoke(this, new PlayerRemovedSlotArgs(removed, ev.WasKicked));
                    break;
                }
                case EventCode.LobbySlotModeChanged:
                {
                    var ev = photonEvent.Event<LobbySlotModeChangedEvent>();
                    // A mode change raises no event, so listeners must read Slots to notice it.
                    _slots[ev.SlotIndex].Mode = ev.SlotMode;
                    break;
                }
                case EventCode.LobbySlotPlayerStateChanged:
                {
                    var ev = photonEvent.Event<LobbySlotPlayerStateChangedEvent>();
                    var slot = _slots[ev.SlotIndex];
                    slot.PlayerState = ev.PlayerState;
                    SlotPlayerStateChanged?.Invoke(this, new SlotArgs(slot));
                    break;
                }
                case EventCode.LobbySlotsSwapped:
                {
                    var ev = photonEvent.Event<LobbySlotsSwappedEvent>();
                    // The list is not reordered, since both slot objects stay at their indices,
                    // and no event is raised.
                    LobbySlot.SwapState(_slots[ev.Index1], _slots[ev.Index2]);
                    break;
                }
                default:
                    // False tells the caller that the event was not consumed here.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing runs per update; this class reacts only to events.
        /// </summary>
        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        /// <summary>
        /// Holds the live slot object, except on removal, where it holds a snapshot.
        /// </summary>
        public class SlotArgs
        {
            public LobbySlot Slot { get; }

            public SlotArgs(LobbySlot slot)
            {
                Slot = slot;
            }
        }

        public class PlayerRemovedSlotArgs : SlotArgs
        {
            /// <summary>
            /// True when the host kicked the player, false when the player left.
            /// </summary>
            public bool WasKicked { get; }

            public PlayerRemovedSlotArgs(LobbySlot slot, bool wasKicked) : base(slot)
            {
                WasKicked = wasKicked;
            }
        }
    }
}

/*
 * Applies per-player updates inside the current lobby as they arrive from the server.
 * Character-selection and nickname events are decoded and turned into an update function.
 * ApplyToPlayer runs that function on the host's info and on the info of the slot holding that
 * user. Only a slot match raises CharacterSelected or NicknameChanged, carrying the updated slot;
 * events with other codes are left unhandled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client.LobbyMatchmaking
{
    /// <summary>
    /// Tracks lobby's infos changes.
    /// </summary>
    public class PlayersTracking : IPhotonEventsHandler
    {
        /// <summary>
        /// The lobby whose Host and slot users are rewritten by ApplyToPlayer.
        /// </summary>
        private readonly Lobby _lobby;
        private readonly QuaneRelClient _client;

        internal PlayersTracking(Lobby lobby, QuaneRelClient client)
        {
            if (lobby == null)
                throw new ArgumentNullException("lobby");
            if (client == null)
                throw new ArgumentNullException("client");
            _lobby = lobby;
            _client = client;
        }

        /// <summary>
        /// Player's selected character changed.
        /// </summary>
        public event EventHandlerEx<LobbySlot> CharacterSelected;

        /// <summary>
        /// Player nickname changed.
        /// </summary>
        public event EventHandlerEx<LobbySlot> NicknameChanged;

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            var code = (EventCode) photonEvent.Code;
            switch (code)
            {
                case EventCode.LobbyPlayerCharacterSelected:
                {
                    var ev = photonEvent.Event<LobbyPlayerCharacterSelectedEvent>();
                    // The character is configured against the client's static data before it is
                    // stored in any player info.
                    ev.Character.Configure(_client.StaticData);
                    ApplyToPlayer(ev.UserId, CharacterSelected, x => ApplyCharacterSelected(x, ev.Character));
                    break;
                }

                case EventCode.LobbyPlayerNicknameChanged:
                {
                    var ev = photonEvent.Event<LobbyPlayerNicknameChangedEvent>();
                     ApplyToPlayer(ev.UserId, NicknameChanged, x => ApplyNicknameChanged(x, ev.Nickname));
                    break;
                }

                default:
                    return false;
            }

            return true;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        /// <summary>
        /// The host is updated even when no slot holds that user, but then no event fires. A user
        /// who is both host and seated has apply run on both copies, and only the slot update
        /// raises the event.
        /// </summary>
        private void ApplyToPlayer(int id, EventHandlerEx<LobbySlot> handler, Func<PublishedInfo, PublishedInfo> apply)
        {
            if (_lobby.Host.Id == id)
                _lobby.Host = apply(_lobby.Host);

            // Only the first slot whose placed user has the matching id is updated.
            var slot = _lobby.Slots.Slots.FirstOrDefault(x => x.PlacedUser.Id == id);
            if (slot != null)
            {
                slot.PlacedUser = apply(slot.PlacedUser);
                handler?.Invoke(this, slot);
            }
        }

        private PublishedInfo ApplyCharacterSelected(PublishedInfo info, CharacterPublicInfoHolder character)
        {
            // Looks for an existing character of the same class starting at index 0; a negative
            // index means none was found.
            var index = info.Characters.IndexOf(x => x.ClassId == character.ClassId, 0);
            if (index >= 0)
                info.Characters[index] = character;
            else
            {
                // A class not yet listed is appended by copying into a new, longer array. For
                // example, characters of classes 1 and 2 plus a class 3 selection give three
                // entries.
                info.Characters = new List<CharacterPublicInfoHolder>(info.Characters) {character}.ToArray();
            }
            // In both cases the incoming character also becomes the selected one.
            info.SelectedCharacter = character;
            return info;
        }

        private PublishedInfo ApplyNicknameChanged(PublishedInfo info, string nickname)
        {
            info.Nickname = nickname;
            return info;
        }
    }
}

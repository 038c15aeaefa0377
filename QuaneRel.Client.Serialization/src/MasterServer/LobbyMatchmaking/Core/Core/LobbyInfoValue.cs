namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Core
{
    using System;

    using QuaneRel.Db.Model;

    /// <summary>
    /// Contains all lobby information, published to the lobby list
    /// </summary>
    [AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
    public struct LobbyInfoValue
    {
        public int Slots { get; set; }

        public Guid Guid { get; set; }

        /// <summary>
        /// == UserNickname of the Owner of the lobby
        /// </summary>
        public string CreatedByUserNickname { get; set; }

        /// <summary>
        /// == UserId of the Owner of the lobby
        /// </summary>
        public int CreatedByUserId { get; set; }


        /// <summary>
        /// this() zeroes all auto-property backing fields first, which a struct constructor needs
        /// before setting properties.
        /// </summary>
        public LobbyInfoValue(int slots, Guid guid, string createdByUserNickname = null, int createdByUserId = 0)
            : this()
        {
            this.Slots = slots;
            this.CreatedByUserNickname = createdByUserNickname;
            this.Guid = guid;
            this.CreatedByUserId = createdByUserId;
        }


        /// <summary>
        /// Shows only the Guid, which identifies the lobby.
        /// </summary>
        public override string ToString()
        {
            return $"LobbyInfo ({this.Guid})";
        }
    }

    /// <summary>
    /// Concrete closed type so the serializer can register the container of lobby entries.
    /// </summary>
    [AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
    public class LobbyInfoValueContainer : Container<LobbyInfoValue>
    {
    }
}

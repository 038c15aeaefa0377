/*
 * Registers a fixed list of types with Photon's custom-type mechanism and serializes them all with
 * TypeModelHolder.Serializer. Registration runs once, in the static constructor. Each type gets a
 * one-byte code in the order it is registered, starting at 1, so the list order decides the wire
 * code of every type. Initialize exists only to force that constructor to run at a point the
 * caller chooses.
 */
using System;
using System.IO;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using static QuaneRel.Db.Model.Entities.Guild;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.InGame;

namespace QuaneRel
{
    // ReSharper disable RedundantStringFormatCall
    // ReSharper disable StaticFieldInGenericType
    public static class ProtocolTypesInitializer
    {
        /// <summary>
        /// The code the next registered type will get.
        /// </summary>
        private static int _counter;

        /// <summary>
        /// Reading the static field forces the static constructor, and with it all registrations,
        /// to run before this returns. The string is discarded.
        /// </summary>
        public static void Initialize()
        {
            _counter.ToString();
        }

        /// <summary>
        /// Codes follow line order: UserService gets 1, PrivateCharacterInfo 2, Character 3.
        /// Inserting, removing or moving a line changes the code of every type after it.
        /// </summary>
        static ProtocolTypesInitializer()
        {
            _counter = 1;
            RegisterCustomType(typeof(UserService));
            RegisterCustomType(typeof(PrivateCharacterInfo));
            RegisterCustomType(typeof(Character));
            RegisterCustomType(typeof(UserAbility));
            RegisterCustomType(typeof(TeamBase));
            RegisterCustomType(typeof(TransformData));
            RegisterCustomType(typeof(SlimMath.SlimVector3));
            RegisterCustomType(typeof(StaticDataService));
            RegisterCustomType(typeof(MatchResults));
            RegisterCustomType(typeof(QuaneRel.Common.GameBalance.StockV));
            RegisterCustomType(typeof(Aqla.DtoHelpers.Ref<QuaneRel.Common.GameBalance.StockV>));
            RegisterCustomType(typeof(DailyBonus));
            RegisterCustomType(typeof(UserItem));
            RegisterCustomType(typeof(QuaneRel.Db.Model.Entities.Guild.PublishedInfo));
            RegisterCustomType(typeof(QuaneRel.Db.Model.Entities.User.PublishedInfo));
            RegisterCustomType(typeof(GuildInvite));
            RegisterCustomType(typeof(QuaneRel.Db.Model.Entities.Static.Ability));
            RegisterCustomType(typeof(GuildShortInfo));
            RegisterCustomType(typeof(CharacterPublicInfoHolder));
            // Built-in value types are registered like the rest, each taking the next code.
            RegisterCustomType(typeof(ushort));
            RegisterCustomType(typeof(decimal));
            RegisterCustomType(typeof(Container<QuaneRel.Db.Model.BuffSettings.BasicBuffSettings>));
            RegisterCustomType(typeof(UserChallengeData));
            RegisterCustomType(typeof(MatchUserChallengeChanges));
            RegisterCustomType(typeof(TournamentState));
            RegisterCustomType(typeof(UserTournamentNewRewards));
            RegisterCustomType(typeof(QuaneRel.MasterServer.Tournament.TournamentUserPosition));
            RegisterCustomType(typeof(QuaneRel.MasterServer.Tournament.UserTopEntry));
            RegisterCustomType(typeof(QuaneRel.MasterServer.Tournament.GuildTopEntry));
            RegisterCustomType(typeof(ComplexAbilitySettings));
            RegisterCustomType(typeof(QuaneRel.Configuration.ConfigurationPair));
            RegisterCustomType(typeof(PublicCharacterInfo));
            RegisterCustomType(typeof(DateTime));
            RegisterCustomType(typeof(Guid));
            RegisterCustomType(typeof(QuaneRel.Operations.Master.SlotData));
            RegisterCustomType(typeof(Container<QuaneRel.Operations.Master.SlotData>));
            RegisterCustomType(typeof(Container<QuaneRel.Common.Cheats.CheatBase>));
            RegisterCustomType(typeof(QuaneRel.Events.Master.SmartChallengeRestartEvent.Challenge));
            RegisterCustomType(typeof(MatchUserSmartChallengeChanges));
            RegisterCustomType(typeof(GameCenterAuthArgs));
            RegisterCustomType(typeof(Container<QuaneRel.Db.Model.EffectSettings.CustomEvents.CustomEventBase>));
            RegisterCustomType(typeof(Container<QuaneRel.MasterServer.LobbyMatchmaking.Core.Core.LobbyInfoValue>));
            RegisterCustomType(typeof(Container<System.Collections.Generic.Dictionary<QuaneRel.Db.Model.Entities.User.PublishedInfo, int>>));
            RegisterCustomType(typeof(Container<QuaneRel.MasterServer.LobbyMatchmaking.Core.Core.LobbyMatchmakingPropertiesValue>));
            RegisterCustomType(typeof(QuaneRel.Events.Master.MatchingRoomPlayersEvent.Element));
            RegisterCustomType(typeof(UserFriendEntry));
            RegisterCustomType(typeof(UserChest));
            RegisterCustomType(typeof(ChestAbility));
            RegisterCustomType(typeof(QuaneRel.Common.Shared.ChestSlotState));
            RegisterCustomType(typeof(QuaneRel.Common.Shared.StoreDynamicData));
            RegisterCustomType(typeof(StorePackageDynamic));
        }

        private static void RegisterCustomType(Type type)
        {
            // The cast keeps only the low byte, so a code past 255 would wrap. Each deserializer
            // lambda captures its own type, while serialization uses one shared method.
            PhotonPeer.RegisterType(type, (byte)_counter, SerializeForPhoton, bytes => Deserialize(bytes, type));
            _counter++;
        }

        public static object Deserialize(byte[] arg, Type type)
        {
            using (var ms = new MemoryStream(arg))
                return TypeModelHolder.Serializer.Deserialize(ms, null, type);
        }

        /// <summary>
        /// Passes an existing object to the serializer's Deserialize together with the type.
        /// </summary>
        public static object Deserialize(byte[] arg, object obj, Type type)
        {
            using (var ms = new MemoryStream(arg))
                return TypeModelHolder.Serializer.Deserialize(ms, obj, type);
        }

        private static byte[] SerializeForPhoton(object arg)
        {
            var bytes = Serialize(arg);
            // The limit is checked against short.MaxValue, so a payload of 32766 bytes passes and
            // one of 40000 bytes throws, naming the object and its size.
            if (bytes.Length >= short.MaxValue)
                throw new InvalidOperationException(
                    String.Format("Can't serialize {0} - too big object, size = {1}", arg, bytes.Length));
            return bytes;
        }

        /// <summary>
        /// Has no size limit; only payloads that go through SerializeForPhoton are checked. ToArray
        /// returns just the bytes that were written.
        /// </summary>
        public static byte[] Serialize(object arg)
        {
            using (var ms = new MemoryStream())
            {
                TypeModelHolder.Serializer.Serialize(ms, arg);
                return ms.ToArray();
            }
        }
    }
}

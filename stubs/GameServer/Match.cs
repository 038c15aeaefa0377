// Stand-in for the game's matchmaker and game server: matching rooms, the match on the game endpoint and its results.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Lite.Events;
using Lite.Operations;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Game;
using QuaneRel.Events.Master;
using QuaneRel.InGame;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.Operations;
using QuaneRel.Operations.Game;
using QuaneRel.Operations.Master;
using GameCode = QuaneRel.Operations.Game.OperationCode;
using GameEvent = QuaneRel.Events.Game.EventCode;
using QuaneRel.Common;
using QuaneRel.Client.Serialization;
using ErrorCode = QuaneRel.Operations.ErrorCode;
using LiteEvent = ExitGames.Client.Photon.LoadBalancing.EventCode;
using ParameterCode = ExitGames.Client.Photon.LoadBalancing.ParameterCode;
using MasterCode = QuaneRel.Operations.Master.OperationCode;
using MasterEvent = QuaneRel.Events.Master.EventCode;

namespace GameServer
{
    /// <summary>
    /// Users waiting together for a match (one user, or a lobby's members).
    /// </summary>
    public class Ticket
    {
        public int[] Users;
        public GameMode Mode;
        public string Map;
        public bool Fast;
        public DateTime Since;
    }

    public class Actor
    {
        public int Nr;
        public Session Session;
        public UserService User;
        public Character Character;
        public PublicCharacterInfo Info;
        public byte Team;
        public int HitPoints;
        public int MaxHP;
        public StockV Stock;
        public bool Ready;
        public DateTime? DeadSince;
        public StatsEntry Stats;
        public int FocusedOn;
        public int Kills;
        public SlimMath.SlimVector3 Position;
        // since when its attack is prepared (charged)
        public DateTime? PreparingSince;
    }

    public class Match
    {
        public string Id;
        public GameMode Mode;
        public Map Map;
        public readonly List<Actor> Actors = new List<Actor>();
        public readonly Dictionary<long, int> AuthCodes = new Dictionary<long, int>();
        public bool IsMatchingDone;
        public DateTime? StartedAt;
        // what the match's mode adds (its rules are set up in _modeRules when the match is made)
        public Action Started;
        public Action<Actor> Moved;
        public Action<Actor, Actor> Killed;
        public Action Ticked;
        // the winning team as the mode's rules decide it (0: the one with the most kills)
        public byte Winner;
        // the teams' scores as the mode's rules count them (null: the teams' kills)
        public int[] Scores;
        // the loot lying on the map by its index (Loot.cs)
        public readonly Dictionary<int, SlimMath.SlimVector3> Loot = new Dictionary<int, SlimMath.SlimVector3>();
    }

    public partial class Server
    {
        private readonly List<Ticket> _tickets = new List<Ticket>();
        private readonly List<Match> _matches = new List<Match>();
        private readonly Dictionary<int, int[]> _lastMatchUsers = new Dictionary<int, int[]>();
        private readonly Dictionary<int, int> _votesLeft = new Dictionary<int, int>();
        private System.Threading.Timer _tick;
        private Action _afterReply;
        private readonly Dictionary<GameModeCommon, Action<Match>> _modeRules = new Dictionary<GameModeCommon, Action<Match>>();
        private static readonly GameMode[] PvpModes = { GameMode.Deathmatch, GameMode.Team, GameMode.TeamFlag, GameMode.TeamControlArea, GameMode.TeamPtk, GameMode.CastleDefense };
        private readonly Dictionary<int, int> _pvpBattles = new Dictionary<int, int>();

        private void RegisterMatch()
        {
            _masterHandlers[(byte)MasterCode.JoinRandomGame] = (s, r) =>
            {
                var q = Read<JoinRandomGameRequest>(r);
                var modes = q.GameModeCodes.Select(c => (GameMode)c).ToArray();
                Map map = null;
                if (modes.Length == 0 || IsMatching(s) || q.MapName != null && !StaticData.Maps.TryGetValue(q.MapName, out map))
                    return Fail(-3, "Can't match");
                // a PvP battle plays the modes played here, in turn for each user
                if (modes[0] == GameMode.PVP)
                {
                    _pvpBattles.TryGetValue(s.User.Id, out var battles);
                    _pvpBattles[s.User.Id] = battles + 1;
                    modes[0] = PvpModes[battles % PvpModes.Length];
                }
                var lobby = LobbyOf(s.User.Id);
                if (lobby != null)
                {
                    if (lobby.HostId != s.User.Id || lobby.State != LobbyStateEnum.AcceptingPlayers)
                        return Fail(-3, "Only the lobby's host starts its matchmaking");
                    lobby.Properties = new LobbyMatchmakingPropertiesValue(modes, map, q.ClosestServersTop);
                    SetLobbyState(lobby, LobbyStateEnum.DelegatedToMatchmaking);
                    _afterReply = () => TryMatchLobby(lobby);
                    return Ok();
                }
                var ticket = new Ticket { Users = new[] { s.User.Id }, Mode = modes[0], Map = q.MapName, Fast = q.DebugFast, Since = Now };
                _afterReply = () => AddTicket(ticket);
                return Ok();
            };
            // the client reads the cancel's answer under the join's code
            _masterHandlers[(byte)MasterCode.CancelMatching] = (s, r) =>
            {
                var answer = Check(CancelMatching(new[] { s.User.Id }), "Not matching");
                answer.OperationCode = (byte)MasterCode.JoinRandomGame;
                s.Peer.Send(answer, s.Peer.IsEncryptionAvailable);
                return null;
            };
            _masterHandlers[(byte)MasterCode.MatchFinishedSubmitVote] = (s, r) =>
            {
                var q = Read<MatchFinishedSubmitVoteRequest>(r);
                int[] participants;
                int left;
                if (!_lastMatchUsers.TryGetValue(s.User.Id, out participants) || !participants.Contains(q.UserId) || q.UserId == s.User.Id ||
                    !_votesLeft.TryGetValue(s.User.Id, out left) || q.Votes <= 0 || q.Votes > left)
                    return Fail(-3, "Can't vote");
                _votesLeft[s.User.Id] = left - q.Votes;
                FindUser(q.UserId).DbEntity.MatchFinishedVotes += q.Votes;
                foreach (var id in participants)
                    Push(id, (byte)MasterEvent.MatchFinishedVote, new MatchFinishedVoteEvent(q.UserId, q.Votes));
                return Ok();
            };

            RegisterRoundModes();
            RegisterAreaModes();
            _gameHandlers[(byte)GameCode.Authenticate] = GameAuthenticate;
            _gameHandlers[(byte)GameCode.StartReady] = (s, r) =>
            {
                var actor = ActorOf(s);
                actor.Ready = Read<StartReadyRequest>(r).LoadingPercent >= 100;
                Broadcast(s.Match, null, LiteEvent.PropertiesChanged, ActorProperties(actor, new Dictionary<object, object> { { (byte)ActorParameter.LoadingPercent, Read<StartReadyRequest>(r).LoadingPercent } }));
                if (s.Match.StartedAt == null && s.Match.IsMatchingDone && s.Match.Actors.Where(a => a.Session != null).All(a => a.Ready))
                    StartMatch(s.Match);
                return null;
            };
            _gameHandlers[(byte)GameCode.Move] = (s, r) =>
            {
                var q = Read<MoveRequest>(r);
                ActorOf(s).Position = q.Position;
                s.Match.Moved?.Invoke(ActorOf(s));
                PickUpLoot(s.Match, ActorOf(s));
                Broadcast(s.Match, s, (byte)GameEvent.Move, new MoveEvent { ActorNr = s.ActorNr, Position = q.Position, Velocity = q.Velocity, YAngle = q.YAngle, Timestamp = Environment.TickCount });
                return null;
            };
            _gameHandlers[(byte)GameCode.Jump] = (s, r) => InMatch(s, s, GameEvent.Jump, new JumpEvent());
            _gameHandlers[(byte)GameCode.PrepareAttack] = (s, r) =>
            {
                ActorOf(s).PreparingSince = Now;
                return InMatch(s, null, GameEvent.AttackPreparingStarted, new AttackPreparingStartedEvent { AttackType = StaticData.Classes[ActorOf(s).Character.PublicInfo.ClassId].Melee ? AttackType.Melee : AttackType.Range });
            };
            _gameHandlers[(byte)GameCode.ChangeIsBlockUsing] = (s, r) => InMatch(s, s, GameEvent.IsUsingBlockChanged, new IsUsingBlockChangedEvent { IsUsingBlock = Read<ChangeIsBlockUsingRequest>(r).IsUsingBlock });
            _gameHandlers[(byte)GameCode.MeleeAttack] = (s, r) =>
            {
                var victims = r.Parameters[0] as int[] ?? new int[0]; // MeleeAttackRequest.Victims
                var charge = Charge(ActorOf(s));
                InMatch(s, null, GameEvent.OutgoingAttackMelee, new OutgoingAttackMeleeEvent { ReceiverActorNrs = victims, ChargeK = charge });
                foreach (var victim in victims)
                    Hit(s.Match, ActorOf(s), victim, AttackType.Melee, 1, charge);
                return null;
            };
            _gameHandlers[(byte)GameCode.Shoot] = (s, r) =>
            {
                var q = Read<ShootRequest>(r);
                var charge = Charge(ActorOf(s));
                InMatch(s, null, GameEvent.OutgoingAttackRange, new OutgoingAttackRangeEvent { SenderActorNr = s.ActorNr, TargetActorNr = q.TargetActorNr, ChargeK = charge });
                if (q.TargetActorNr != 0)
                    Hit(s.Match, ActorOf(s), q.TargetActorNr, AttackType.Range, 1, charge);
                return null;
            };
            _gameHandlers[(byte)GameCode.AbilityUse] = (s, r) =>
            {
                var q = Read<AbilityUseRequest>(r);
                var ability = s.User.TryGetAbilityByInfo(q.AbilityId);
                if (ability == null || !ability.IsSelected || ActorOf(s).DeadSince != null)
                    return null;
                // without a named target a striking ability takes the nearest living enemy in the caster's reach, any other is the
                // caster's own; its target effects strike as the balance says
                var caster = ActorOf(s);
                var settings = StaticData.Abilities[q.AbilityId].Normal as TargetingAbilitySettings;
                var reach = StaticData.Classes[caster.Character.PublicInfo.ClassId].AttackDistance;
                Func<Actor, float> distance = a => (a.Position.X - caster.Position.X) * (a.Position.X - caster.Position.X) + (a.Position.Z - caster.Position.Z) * (a.Position.Z - caster.Position.Z);
                var target = q.TargetActorNr;
                if (target == 0 && settings?.TargetEffects.Count > 0)
                    target = s.Match.Actors.Where(a => a.Team != caster.Team && a.DeadSince == null && distance(a) <= reach * reach).OrderBy(distance).FirstOrDefault()?.Nr ?? 0;
                if (target == 0)
                    target = s.ActorNr;
                InMatch(s, null, GameEvent.AbilityUsed, new AbilityUsedEvent { AbilityId = q.AbilityId, TargetActorNr = target, UpgradeLevel = ability.UpgradeLevel });
                foreach (var effect in settings?.TargetEffects.OfType<HitPointsChangeEffectSettings>() ?? new HitPointsChangeEffectSettings[0])
                    Hit(s.Match, caster, target, AttackType.Ability, effect.ChangeK.ExactValue.Base);
                return null;
            };
            _gameHandlers[(byte)GameCode.SetFocusingTarget] = (s, r) =>
            {
                var actor = ActorOf(s);
                var target = Read<SetFocusingTargetRequest>(r).TargetActorNr;
                foreach (var nr in new[] { actor.FocusedOn, target }.Where(nr => nr != 0))
                    s.Match.Actors.FirstOrDefault(a => a.Nr == nr)?.Session?.Send((byte)GameEvent.FocusedChanged, new FocusedChangedEvent { ActorNr = nr, OriginActorNr = actor.Nr, Focused = nr == target });
                actor.FocusedOn = target;
                return null;
            };
            _gameHandlers[(byte)GameCode.GetInstantReviveGoldPrice] = (s, r) => Ok(new InstantReviveResponse { GoldDifference = StaticData.GameBalance.Match.GetReviveInstantCostGold() });
            _gameHandlers[(byte)GameCode.InstantRevive] = (s, r) =>
            {
                var actor = ActorOf(s);
                var price = StaticData.GameBalance.Match.GetReviveInstantCostGold();
                if (actor.DeadSince == null || s.User.DbEntity.Gold < price)
                    return Fail(-3, "Can't revive");
                s.User.DbEntity.ChangeGold(-price);
                Spawn(s.Match, actor);
                return Ok(new InstantReviveResponse { GoldDifference = -price });
            };
            _gameHandlers[(byte)GameCode.TutorialAllowBotAttack] = (s, r) => null;
            _gameHandlers[(byte)GameCode.TutorialAllowBotMovement] = (s, r) => null;
            _gameHandlers[(byte)GameCode.CustomLeaveGame] = (s, r) =>
            {
                LeaveMatch(s);
                s.Peer.Dispose();
                return null;
            };
            _gameHandlers[(byte)GameCode.Leave] = _gameHandlers[(byte)GameCode.CustomLeaveGame];

            _tick = new System.Threading.Timer(_ =>
            {
                lock (_lock)
                {
                    try
                    {
                        Tick();
                    }
                    catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                    {
                        // a peer dropped while the match ended: its own thread ends its session
                    }
                }
            }, null, 200, 200);
        }

        private bool IsMatching(Session s)
        {
            return _tickets.Any(t => t.Users.Contains(s.User.Id));
        }

        private Actor ActorOf(Session s)
        {
            return s.Match.Actors.First(a => a.Nr == s.ActorNr);
        }

        /// <summary>
        /// How far the actor's attack is charged, as its client measures it: the share of its class's longest preparation
        /// that it prepared for (0 unprepared). The attack ends the preparation.
        /// </summary>
        private float Charge(Actor actor)
        {
            var max = StaticData.Classes[actor.Character.PublicInfo.ClassId].AttackPreparationMaxTime;
            var charge = actor.PreparingSince == null || max <= 0 ? 0 : Math.Min((float)(Now - actor.PreparingSince.Value).TotalMilliseconds / max, 1);
            actor.PreparingSince = null;
            return charge;
        }

        private OperationResponse InMatch(Session s, Session except, GameEvent code, LiteEventBase e)
        {
            e.ActorNr = s.ActorNr;
            Broadcast(s.Match, except, (byte)code, e);
            return null;
        }

        private static void Broadcast(Match match, Session except, byte code, object e)
        {
            foreach (var actor in match.Actors.Where(a => a.Session != null && a.Session != except))
                actor.Session.Send(code, e);
        }

        private static Dictionary<byte, object> ActorProperties(Actor actor, Dictionary<object, object> properties)
        {
            return new Dictionary<byte, object> { { ParameterCode.TargetActorNr, actor.Nr }, { ParameterCode.Properties, properties } };
        }

        private void AddTicket(Ticket ticket)
        {
            var room = _tickets.Where(t => t.Mode == ticket.Mode).SelectMany(t => t.Users).ToArray();
            _tickets.Add(ticket);
            var players = _tickets.Where(t => t.Mode == ticket.Mode).SelectMany(t => t.Users).Select((id, i) => RoomPlayer(id, i)).ToArray();
            foreach (var id in ticket.Users)
                Push(id, (byte)MasterEvent.MatchingRoomSwitched, new MatchingRoomPlayersEvent(players));
            foreach (var id in room)
                Push(id, (byte)MasterEvent.MatchingRoomPlayerAdded, new MatchingRoomPlayersEvent(players.Where(p => ticket.Users.Contains(p.User.Id)).ToArray()));
            TryMatch(ticket.Mode);
        }

        private MatchingRoomPlayersEvent.Element RoomPlayer(int userId, int slot)
        {
            var user = FindUser(userId).DbEntity;
            var character = user.SelectedCharacter.PublicInfo;
            return new MatchingRoomPlayersEvent.Element
            {
                User = Published(user), ClassId = character.ClassId, PlayerLevel = user.Level, CharacterLevel = character.Level,
                Country = user.Country, Nickname = user.Nickname, RoomSlot = (byte)slot,
            };
        }

        private bool CancelMatching(IEnumerable<int> users)
        {
            var ticket = _tickets.FirstOrDefault(t => t.Users.Intersect(users).Any());
            if (ticket == null)
                return false;
            _tickets.Remove(ticket);
            var removed = new MatchingRoomPlayersEvent(ticket.Users.Select((id, i) => RoomPlayer(id, i)).ToArray());
            foreach (var id in _tickets.Where(t => t.Mode == ticket.Mode).SelectMany(t => t.Users))
                Push(id, (byte)MasterEvent.MatchingRoomPlayerRemoved, removed);
            return true;
        }

        /// <summary>
        /// A lobby goes to matchmaking once its host started it and all its members are ready.
        /// </summary>
        private void TryMatchLobby(PartyLobby lobby)
        {
            if (lobby.State == LobbyStateEnum.DelegatedToMatchmaking && lobby.Members.All(lobby.Ready.Contains) && !_tickets.Any(t => t.Users.Contains(lobby.HostId)))
                AddTicket(new Ticket { Users = lobby.Members.ToArray(), Mode = lobby.Properties.GameTypes[0], Map = lobby.Properties.Map?.Name, Since = Now });
        }

        private int PlayersFor(GameMode mode)
        {
            return Math.Max(1, mode.IsTeam() ? StaticData.MatchingTeamFightTeamSize * 2 : StaticData.MatchingDeathmatchPlayersCount);
        }

        /// <summary>
        /// Makes a match of the waiting users of the mode when they are enough, one asked for a fast match or the oldest
        /// waited past the matching timeout; bots take the places left.
        /// </summary>
        private void TryMatch(GameMode mode)
        {
            var tickets = _tickets.Where(t => t.Mode == mode).ToList();
            var needed = PlayersFor(mode);
            if (tickets.Count == 0 || tickets.Sum(t => t.Users.Length) < needed && !tickets.Any(t => t.Fast) &&
                (Now - tickets[0].Since).TotalMilliseconds < StaticData.MatchingTimeout2)
                return;
            var taken = new List<Ticket>();
            foreach (var ticket in tickets.Where(t => taken.Sum(x => x.Users.Length) + t.Users.Length <= Math.Max(needed, t.Users.Length)))
                taken.Add(ticket);
            _tickets.RemoveAll(taken.Contains);
            var mapName = taken.Select(t => t.Map).FirstOrDefault(m => m != null) ?? StaticData.Maps.Values.First(m => m.GameType == null || m.GameType == mode).Name;
            var match = new Match { Id = Guid.NewGuid().ToString("N"), Mode = mode, Map = StaticData.Maps[mapName] };
            foreach (var userId in taken.SelectMany(t => t.Users))
                AddActor(match, FindUser(userId));
            while (match.Actors.Count < needed)
                AddActor(match, null);
            Action<Match> rules;
            if (_modeRules.TryGetValue(mode.ToCommon(), out rules))
                rules(match);
            _matches.Add(match);
            foreach (var code in match.AuthCodes)
                Push(code.Value, (byte)MasterEvent.MatchingCompleted, new MatchingCompletedEvent(code.Key, GameAddress));
        }

        /// <summary>
        /// A user's actor plays its selected character; a bot plays the class asked for, else the first playable class, under a bot name.
        /// </summary>
        private void AddActor(Match match, UserService user, int classId = 0)
        {
            var nr = match.Actors.Count + 1;
            Character character;
            User.PublishedInfo published;
            if (user != null)
            {
                character = user.DbEntity.SelectedCharacter;
                published = Published(user.DbEntity);
                match.AuthCodes[((long)_random.Next() << 31) | (uint)_random.Next()] = user.Id;
            }
            else
            {
                var bot = new User { Nickname = StaticData.BotNames.Length > 0 ? StaticData.BotNames[_random.Next(StaticData.BotNames.Length)].Name : "Bot" + nr };
                bot.Configure(StaticData);
                character = new Character { PublicInfo = new CharacterPublicInfoHolder(bot, classId != 0 ? classId : StaticData.Classes.Values.First(c => c.Playable).Id) };
                published = new User.PublishedInfo { Nickname = bot.Nickname, Country = "XX" };
            }
            var stock = StaticData.GameBalance.Player.Class(character.PublicInfo.ClassId).GetCharacterCurrentStock(user ?? new UserService(new User()), character, Now);
            // the stats' class tier: the tier of the character's level
            var level = StaticData.GameBalance.Player.Class(character.PublicInfo.ClassId).GetCurrentLevelByXP(character.PublicInfo.XP);
            var actor = new Actor
            {
                Nr = nr,
                User = user,
                Character = character,
                Team = match.Mode.IsTeam() ? (byte)(nr % 2 + 1) : (byte)nr,
                Stock = stock,
                MaxHP = Math.Max(1, (int)stock.HitPoints),
                Info = new PublicCharacterInfo(nr)
                {
                    Character = character.PublicInfo,
                    User = published,
                    SelectedAbilities = user == null ? new int[0] : user.DbEntity.Abilities.Where(a => a.IsSelected).Select(a => a.AbilityId.Value).ToArray(),
                },
                Stats = new StatsEntry(published.Nickname, user?.Id ?? 0, character.PublicInfo.ClassId, StaticData.GameBalance.SharedCharacter.GetClassNewTierNr(level), published.Country, nr, nr),
            };
            actor.HitPoints = actor.MaxHP;
            actor.Stats.Team = actor.Team;
            match.Actors.Add(actor);
        }

        private Dictionary<object, object> Properties(Actor actor, bool own)
        {
            var properties = new Dictionary<object, object>
            {
                { (byte)ActorParameter.PublicCharacterInfo, actor.Info },
                { (byte)ActorParameter.TeamId, actor.Team },
                { (byte)ActorParameter.HitPoints, actor.HitPoints },
                { (byte)ActorParameter.MaxHP, actor.MaxHP },
                { (byte)ActorParameter.HPRegen, actor.Stock.HitPointsRegen },
                { (byte)ActorParameter.ManaMax, (int)actor.Stock.Mana },
                { (byte)ActorParameter.ManaCurrent, (int)actor.Stock.Mana },
                { (byte)ActorParameter.ManaRegen, (int)actor.Stock.ManaRegen },
                { (byte)ActorParameter.ChargeAttackMaximumTime, StaticData.Classes[actor.Character.PublicInfo.ClassId].AttackPreparationMaxTime },
                { (byte)ActorParameter.ActorType, (byte)(actor.User == null ? ActorType.Bot : ActorType.User) },
            };
            if (own)
                properties[(byte)ActorParameter.PrivateCharacterData] = new PrivateCharacterInfo { Character = actor.Character, User = actor.User, SelectedAbilities = actor.Info.SelectedAbilities };
            return properties;
        }

        private OperationResponse GameAuthenticate(Session s, OperationRequest r)
        {
            var q = Read<GameAuthenticateRequest>(r);
            int userId;
            var match = _matches.FirstOrDefault(m => m.AuthCodes.TryGetValue(q.AuthCode, out userId) && userId == q.UserDbId);
            if (match == null)
                return Fail((short)ErrorCode.InvalidAuthentication, "Unknown auth code");
            match.AuthCodes.Remove(q.AuthCode);
            var actor = match.Actors.First(a => a.User?.Id == q.UserDbId);
            actor.Session = s;
            s.User = actor.User;
            s.Match = match;
            s.ActorNr = actor.Nr;
            _online[s.User.Id] = s;
            var user = s.User.DbEntity;
            int potions, coins, gold;
            StaticData.GameBalance.CalculateMatchCosts(StaticData, s.User, Now, out potions, out coins, out gold);
            user.SetPotions(Math.Max(user.GetPotionsPrecise(Now) - potions, 0), Now);
            user.ChangeCoins(-coins);
            user.ChangeGold(-gold);
            s.Peer.Send(new OperationResponse
            {
                OperationCode = r.OperationCode,
                Parameters = DataContract.Request(new JoinResponse
                {
                    ActorNr = actor.Nr,
                    CurrentActorProperties = match.Actors.ToDictionary(a => (object)a.Nr, a => (object)Properties(a, a == actor)),
                    CurrentGameProperties = new Dictionary<object, object>
                    {
                        { GameRoomPropertyKeys.Id, match.Id },
                        { GameRoomPropertyKeys.GameType, (byte)match.Mode },
                        { GameRoomPropertyKeys.MapName, match.Map.Name },
                        { GameRoomPropertyKeys.MatchTime, match.Map.MatchTimeMax },
                        { GameRoomPropertyKeys.IsRoundsMode, match.Mode.ToCommon() == GameModeCommon.Ptk },
                        { GameRoomPropertyKeys.MatchingDecriminator, actor.Nr },
                        { (byte)GameParameter.IsOpen, true },
                    },
                }, typeof(JoinResponse)),
            }, true);
            s.Send(LiteEvent.Join, new Dictionary<byte, object> { { ParameterCode.ActorNr, actor.Nr }, { ParameterCode.ActorList, match.Actors.Select(a => a.Nr).ToArray() } });
            Broadcast(match, s, LiteEvent.Join, new Dictionary<byte, object> { { ParameterCode.ActorNr, actor.Nr }, { ParameterCode.PlayerProperties, Properties(actor, false) } });
            if (match.AuthCodes.Count == 0)
            {
                // everyone is in: the room closes and the clients load the match
                match.IsMatchingDone = true;
                Broadcast(match, null, LiteEvent.PropertiesChanged, new Dictionary<byte, object>
                {
                    { ParameterCode.Properties, new Dictionary<object, object> { { (byte)GameParameter.IsOpen, false }, { GameRoomPropertyKeys.GameIsStartingNow, true } } },
                });
            }
            return null;
        }

        private void StartMatch(Match match)
        {
            match.StartedAt = Now;
            Broadcast(match, null, (byte)GameEvent.GameStarted, new GameStartedEvent());
            foreach (var actor in match.Actors)
                Spawn(match, actor);
            match.Started?.Invoke();
        }

        private void Spawn(Match match, Actor actor)
        {
            actor.DeadSince = null;
            actor.HitPoints = actor.MaxHP;
            Broadcast(match, null, LiteEvent.PropertiesChanged, ActorProperties(actor, new Dictionary<object, object> { { (byte)ActorParameter.HitPoints, actor.HitPoints } }));
            Broadcast(match, null, (byte)GameEvent.SpawnStateChanged, new ActorSpawnStateChangedEvent { ActorNr = actor.Nr, State = ActorSpawnStateChangedEvent.SpawnStateType.Spawned });
            // its speed from the balance, in the game's hundredths of a unit (the client's hero scales it by a hundred)
            Broadcast(match, null, (byte)GameEvent.MaxSpeedChanged, new MaxSpeedChangedEvent { ActorNr = actor.Nr, MaxSpeed = actor.Stock.Speed / 100f });
            // the players appear at the origin and walk themselves; a bot stands 2 ahead of them
            if (actor.Session == null)
                Broadcast(match, null, (byte)GameEvent.Move, new MoveEvent { ActorNr = actor.Nr, Position = actor.Position = new SlimMath.SlimVector3(0, 0, 2), Timestamp = Environment.TickCount });
        }

        /// <summary>
        /// Damage from the balance's formulas (the attack charged by chargeK); a killed actor waits for its revive.
        /// </summary>
        private void Hit(Match match, Actor attacker, int victimNr, AttackType type, float abilityK = 1, float chargeK = 0)
        {
            var victim = match.Actors.FirstOrDefault(a => a.Nr == victimNr);
            if (match.StartedAt == null || victim == null || victim == attacker || victim.DeadSince != null || attacker.DeadSince != null)
                return;
            var classId = attacker.Character.PublicInfo.ClassId;
            var attack = StaticData.GameBalance.Player.Class(classId).GetChargeAttack(attacker.Stock.Attack, (int)(chargeK * StaticData.Classes[classId].AttackPreparationMaxTime));
            var damage = Math.Max(1, StaticData.GameBalance.Match.GetAttackDamage(attack, victim.Stock.Armor, abilityK, 0, 0, 0));
            victim.HitPoints = Math.Max(0, victim.HitPoints - damage);
            Broadcast(match, null, (byte)GameEvent.DamageApplied, new DamageAppliedEvent { ActorNr = attacker.Nr, ReceiverActorNr = victim.Nr, AttackTypeId = (byte)type, Damage = damage, ChargeK = chargeK });
            Broadcast(match, null, LiteEvent.PropertiesChanged, ActorProperties(victim, new Dictionary<object, object> { { (byte)ActorParameter.HitPoints, victim.HitPoints } }));
            if (victim.HitPoints > 0)
                return;
            victim.DeadSince = Now;
            BattleReward kill;
            if (StaticData.BattleRewards.TryGetValue("Kill", out kill))
                attacker.Stats.AddReward(kill, (int)kill.XP);
            attacker.Kills++;
            victim.Stats.Deaths++;
            victim.Stats.LastDestroyedByActorNr = attacker.Nr;
            // the killed player's death screen: its stats so far and who killed it
            if (victim.Session != null)
                victim.Session.Send((byte)GameEvent.RoundResultsEvent, new RoundResultsEvent
                {
                    Results = new MatchResults { UserId = victim.User.Id, MapName = match.Map.Name, GameMode = match.Mode, Team = victim.Team, Stats = match.Actors.Select(a => a.Stats).ToArray() },
                });
            Broadcast(match, null, (byte)GameEvent.Kill, new KillEvent { ActorNr = attacker.Nr, ReceiverActorNr = victim.Nr, KillAssisters = new int[0] });
            Broadcast(match, null, (byte)GameEvent.SpawnStateChanged, new ActorSpawnStateChangedEvent { ActorNr = victim.Nr, State = ActorSpawnStateChangedEvent.SpawnStateType.Killed });
            DropLoot(match, victim);
            match.Killed?.Invoke(attacker, victim);
        }

        /// <summary>
        /// A bot of the user's match strikes the user until it dies (no bot here fights on its own; a test makes it).
        /// </summary>
        public void BotKills(int userId)
        {
            lock (_lock)
            {
                var match = _matches.First(m => m.Actors.Any(a => a.User?.Id == userId));
                var victim = match.Actors.First(a => a.User?.Id == userId);
                var bot = match.Actors.First(a => a.User == null && a.DeadSince == null);
                while (victim.DeadSince == null && match.StartedAt != null)
                    Hit(match, bot, victim.Nr, AttackType.Melee);
            }
        }

        private void Tick()
        {
            foreach (var mode in _tickets.Select(t => t.Mode).Distinct().ToArray())
                TryMatch(mode);
            foreach (var match in _matches.Where(m => m.StartedAt != null).ToArray())
            {
                foreach (var actor in match.Actors.Where(a => a.DeadSince != null && (Now - a.DeadSince.Value).TotalMilliseconds >= StaticData.GameBalance.Match.GetReviveWaitingTime(false)))
                    Spawn(match, actor);
                match.Ticked?.Invoke();
                if ((Now - match.StartedAt.Value).TotalMilliseconds >= match.Map.MatchTimeMax)
                    EndMatch(match);
            }
        }

        private void LeaveMatch(Session s)
        {
            var match = s.Match;
            var actor = match.Actors.FirstOrDefault(a => a.Session == s);
            s.Match = null;
            if (_online.TryGetValue(s.User.Id, out var current) && current == s)
                _online.Remove(s.User.Id);
            if (actor == null)
                return;
            actor.Session = null;
            Broadcast(match, null, LiteEvent.Leave, new Dictionary<byte, object> { { ParameterCode.ActorNr, actor.Nr } });
            Results(match, actor, false);
            if (match.Actors.All(a => a.Session == null))
                _matches.Remove(match);
        }

        /// <summary>
        /// Ranks the actors by kills, gives the users their place rewards, then ends the game for everyone still in it: an
        /// unasked Leave response, after which the client goes back to the master, which sends the results.
        /// </summary>
        private void EndMatch(Match match)
        {
            if (!_matches.Remove(match))
                return;
            var ranked = match.Actors.OrderByDescending(a => a.Kills).ThenBy(a => a.Stats.Deaths).ToList();
            var users = match.Actors.Where(a => a.User != null).Select(a => a.User.Id).ToArray();
            foreach (var actor in match.Actors.Where(a => a.Session != null).ToArray())
            {
                Results(match, actor, true, ranked.IndexOf(actor) + 1, match.Winner != 0 ? match.Winner : ranked[0].Team);
                _lastMatchUsers[actor.User.Id] = users;
                _votesLeft[actor.User.Id] = StaticData.MatchFinishedVotesPerUser;
                var session = actor.Session;
                actor.Session = null;
                session.Match = null;
                session.Peer.Send(new OperationResponse { OperationCode = (byte)GameCode.Leave, Parameters = new Dictionary<byte, object>() }, true);
            }
        }

        private void Results(Match match, Actor actor, bool finished, int place = 0, byte winnerTeam = 0)
        {
            var user = actor.User.DbEntity;
            var character = actor.Character.PublicInfo;
            var reward = finished ? StaticData.GameBalance.Match.GetDeathmatchPlaceRewards(place, Math.Max(1, StaticData.GameBalance.Tier.GetTierIdByRating(user.Rating))) : new MatchRewardValue();
            var xp = reward.PlayerXP + actor.Stats.UserXP;
            var stat = actor.Character.StatisticsCumulative.FirstOrDefault(c => c.GameMode == match.Mode);
            if (stat == null)
                actor.Character.StatisticsCumulative.Add(stat = new CharacterStatisticsCumulative { Id = _nextId++, CharacterId = actor.Character.Id, GameMode = match.Mode, CounterTypeId = 1 });
            stat.Value += actor.Kills;
            var scores = match.Scores ?? new[] { 0, 1, 2 }.Select(team => match.Actors.Where(a => a.Team == team).Sum(a => a.Kills)).ToArray();
            var results = new MatchResults
            {
                UserId = user.Id,
                MapName = match.Map.Name,
                GameMode = match.Mode,
                IsMatchFinished = finished,
                Team = actor.Team,
                WinnerTeam = winnerTeam,
                Team1Score = scores[1],
                Team2Score = scores[2],
                Stats = match.Actors.Select(a => a.Stats).ToArray(),
                TeamToOppositeNexusesDestroyed = new int[3],
                CoinsGained = reward.Coins,
                GoldGained = reward.Gold,
                Reward = reward,
                UserChest = finished ? VictoryChest(actor.User) : null,
                StatisticsCumulativeUpdated = new[] { stat },
                UserXPBeforeMatch = user.XP,
                CharacterXPBeforeMatch = character.XP,
            };
            user.AddXP(xp);
            user.TournamentXP += xp;
            // the pot takes its share of the match's coins, for the user to claim
            user.PotBonusCollectibleCoins += (int)(reward.Coins * StaticData.PotBonusIntakeK);
            foreach (var challenge in finished ? actor.User.Challenges : new UserChallengeData[0])
                challenge.UserChallenge.Counter++;
            if (finished)
                CountSmartChallenges(user.Id, SmartChallengeCategory.PlayMore);
            character.XP += reward.CharacterXP + actor.Stats.CharacterXP;
            character.TotalBattles++;
            character.Kills += actor.Kills;
            character.Deaths += actor.Stats.Deaths;
            List<MatchResults> pending;
            if (!_pendingResults.TryGetValue(user.Id, out pending))
                _pendingResults[user.Id] = pending = new List<MatchResults>();
            pending.Add(results);
        }
    }
}

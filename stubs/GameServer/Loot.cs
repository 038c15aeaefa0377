// Stand-in for the game server's match loot: the drop a killed actor leaves and its pick-up.
using System.Linq;
using QuaneRel.Events.Game;
using QuaneRel.InGame.Lootable;
using GameEvent = QuaneRel.Events.Game.EventCode;

namespace GameServer
{
    public partial class Server
    {
        // the game's data names no pick-up reach: a unit around the loot
        private const float LootReach = 1f;
        private int _nextLoot;

        /// <summary>
        /// A killed actor leaves a drop where it fell.
        /// </summary>
        private void DropLoot(Match match, Actor victim)
        {
            match.Loot[++_nextLoot] = victim.Position;
            Broadcast(match, null, (byte)GameEvent.LootableObjectSpawned, new LootableObjectSpawnedEvent { ObjectIndex = _nextLoot, Type = (byte)LootableObjectType.Drop, Position = victim.Position });
        }

        /// <summary>
        /// A living player moving onto a drop takes it: the balance's drop gold or, past its gold/XP chance separator, its XP.
        /// </summary>
        private void PickUpLoot(Match match, Actor actor)
        {
            foreach (var loot in match.Loot.Where(l => actor.DeadSince == null && Near(actor.Position, l.Value, LootReach * LootReach)).ToArray())
            {
                match.Loot.Remove(loot.Key);
                Broadcast(match, null, (byte)GameEvent.LootableObjectRemoved, new LootableObjectRemovedEvent { ActorNr = actor.Nr, ObjectIndex = loot.Key });
                var drop = StaticData.GameBalance.Match.GetMultiplicableMatchRewards().Drop;
                var gold = _random.NextDouble() < drop.GoldXPChanceSeparator;
                var picked = new LootPickedUpEvent
                {
                    ActorNr = actor.Nr, Type = (byte)LootableObjectType.Drop,
                    GoldAdded = gold ? drop.Gold : 0, XPAdded = gold ? 0 : drop.PlayerXP, CharacterXPAdded = gold ? 0 : drop.CharacterXP,
                };
                actor.User.DbEntity.ChangeGold(picked.GoldAdded);
                actor.Stats.UserXP += picked.XPAdded;
                actor.Stats.UserXPOnlyLoot += picked.XPAdded;
                actor.Stats.CharacterXP += picked.CharacterXPAdded;
                actor.Stats.ItemsCollected++;
                actor.Stats.LootCount[LootableObjectType.Drop] = actor.Stats.LootCount.TryGetValue(LootableObjectType.Drop, out var count) ? count + 1 : 1;
                actor.Session.Send((byte)GameEvent.LootPickedUp, picked);
            }
        }
    }
}

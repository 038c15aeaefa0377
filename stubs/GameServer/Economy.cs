// Stand-in for the game's master server: purchases, in-app receipts, chests, store packages, tournaments and challenges.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.Common.Cheats;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Master;
using QuaneRel.Events.Shared;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;
using ErrorCode = QuaneRel.Operations.ErrorCode;
using OperationCode = QuaneRel.Operations.Master.OperationCode;

namespace GameServer
{
    public partial class Server
    {
        private readonly HashSet<string> _paidReceipts = new HashSet<string>();
        private readonly Dictionary<string, string> _verifiedTransactions = new Dictionary<string, string>();

        /// <summary>
        /// No store can be asked here whether a receipt was paid; a test may say so for its own receipt.
        /// </summary>
        public void MarkReceiptPaid(string receipt)
        {
            lock (_lock)
                _paidReceipts.Add(receipt);
        }

        private void RegisterEconomy()
        {
            _masterHandlers[(byte)SharedOperationCodes.BuyAmulet] = (s, r) =>
            {
                Amulet amulet;
                if (!StaticData.Amulets.TryGetValue(Read<BuyAmuletRequest>(r).AmuletId, out amulet))
                    return Fail(-3, "No such amulet");
                return Pay(s, amulet.CoinsPrice ?? 0, amulet.GoldPrice, () =>
                {
                    s.User.DbEntity.ActiveAmuletId = amulet.Id;
                    s.User.DbEntity.AmuletSetAtTime = Now;
                });
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyItem] = (s, r) =>
            {
                Item item;
                var user = s.User;
                if (!StaticData.Items.TryGetValue(Read<BuyItemRequest>(r).ItemId, out item) || user.TryGetUserItemByInfo(item) != null || user.TryGetCharacterByClass(item.Class) == null)
                    return Fail(-3, "Can't buy this item");
                return Pay(s, item.CoinsPrice, 0, () => user.DbEntity.Items.Add(new UserItem(item) { Id = _nextId++ }), true);
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyCharacter] = (s, r) =>
            {
                CharacterClass characterClass;
                if (!StaticData.Classes.TryGetValue(Read<BuyCharacterRequest>(r).ClassId, out characterClass) || s.User.TryGetCharacterByClass(characterClass) != null || !characterClass.Playable)
                    return Fail(-3, "Can't buy this character");
                if (s.User.DbEntity.Level < characterClass.ReqLevel)
                    return Fail(-3, "Level too low");
                return Pay(s, characterClass.CoinsPrice, characterClass.GoldPrice, () => AddCharacter(s.User.DbEntity, characterClass), true);
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyCharacterColor] = (s, r) =>
            {
                var q = Read<BuyCharacterColorRequest>(r);
                var character = s.User.TryGetCharacterByUniqueId(q.CharacterId);
                CharacterColorPreset preset;
                if (character == null || !StaticData.CharacterColorPresets.TryGetValue(q.ColorPresetId, out preset))
                    return Fail(-3, "No such colour");
                return Pay(s, preset.CoinsPrice, preset.GoldPrice, () =>
                {
                    character.PublicInfo.LastColorPresetId = preset.Id;
                    character.PublicInfo.ColorEndAt = Now + TimeSpan.FromHours(preset.DurationHours);
                    RestoreStock(s.User.DbEntity, character);
                });
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyCharacterTier] = (s, r) =>
            {
                var character = s.User.TryGetCharacterByClass(Read<BuyCharacterTierRequest>(r).ClassId);
                ClassNewTier tier = null;
                if (character != null)
                    character.PublicInfo.Class.Tiers.TryGetValue(character.PublicInfo.NewTierMaxNr + 1, out tier);
                if (tier == null)
                    return Fail(-3, "No next tier");
                return Pay(s, 0, tier.GoldCost, () => character.PublicInfo.NewTierMaxNr++);
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyAbilityUpgrade] = (s, r) =>
            {
                var ability = s.User.TryGetAbilityByInfo(Read<BuyAbilityUpgradeRequest>(r).AbilityInfoId);
                AbilityRarityLevel level = null;
                if (ability != null)
                    StaticData.Abilities[ability.AbilityId.Value].DbEntity.Rarity.Levels.TryGetValue(ability.UpgradeLevel + 1, out level);
                if (level == null || ability.Cards < level.CardsCost)
                    return Fail(-3, "Can't upgrade this ability");
                return Pay(s, level.CoinsCost, 0, () =>
                {
                    ability.Cards -= level.CardsCost;
                    ability.UpgradeLevel++;
                });
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyPotions] = (s, r) =>
            {
                var user = s.User.DbEntity;
                var missing = user.GetMaxPotions(Now) - user.GetPotions(Now);
                if (missing <= 0)
                    return Fail(-3, "Potions are full");
                // the game's price of a full refill, in gold
                return Pay(s, 0, StaticData.PotionGoldPrice, () => user.SetPotions(user.GetMaxPotions(Now), Now));
            };
            _masterHandlers[(byte)SharedOperationCodes.ConvertCurrency] = (s, r) =>
            {
                CurrencyExchange exchange;
                if (!StaticData.CurrencyExchanges.TryGetValue(Read<ConvertCurrencyRequest>(r).PackId, out exchange))
                    return Fail(-3, "No such exchange");
                return Pay(s, exchange.PriceCoins, exchange.PriceGold, () =>
                {
                    s.User.DbEntity.ChangeCoins(exchange.Coins, false);
                    s.User.DbEntity.ChangeGold(exchange.Gold);
                });
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyItemUpgrade] = (s, r) =>
            {
                var q = Read<BuyItemUpgradeRequest>(r);
                var user = s.User.DbEntity;
                var item = s.User.TryGetUserItemByUniqueId(q.UserItemId);
                if (item == null)
                    return Fail(-3, "No such item");
                var info = StaticData.Items[item.ItemInfoId];
                var character = s.User.TryGetCharacterByClass(info.Class);
                if (item.UpgradeEndAt != null)
                {
                    // quick delivery of an upgrade under way: delivered, the upgrade waits to be fitted (FinishUpgrade)
                    var balance = StaticData.GameBalance.Player.Class(info.Class).Items.CalculateUpgrade(user, character, item.UpgradeStage + 1, info, user.IsVip, Now);
                    var gold = balance.Value.GetInstantDeliveryGoldCost((int)(item.UpgradeEndAt.Value - Now).TotalMilliseconds);
                    return Pay(s, 0, q.Quick ? gold : 0, () => item.IsUpgradeQuickDeliveryDone = true);
                }
                var upgrade = character == null ? null : StaticData.GameBalance.Player.Class(info.Class).Items.CalculateUpgrade(user, character, item.UpgradeStage + 1, info, user.IsVip, Now);
                if (upgrade == null || character.PublicInfo.Level < upgrade.Value.MinClassLevel)
                    return Fail(-3, "No upgrade for this item");
                return Pay(s, q.Quick ? 0 : upgrade.Value.CoinsPrice, q.Quick ? upgrade.Value.GoldInstantPrice : 0, () =>
                {
                    if (q.Quick)
                        DeliverUpgrade(s.User, item);
                    else
                    {
                        item.UpgradeStartedAt = Now;
                        item.UpgradeEndAt = Now.AddMilliseconds(upgrade.Value.UpgradeTimeMs);
                    }
                });
            };
            _masterHandlers[(byte)SharedOperationCodes.BuyIAP] = (s, r) =>
            {
                var q = Read<BuyIAPRequest>(r);
                IAP iap;
                if (!StaticData.IAPs.TryGetValue(q.ItemId, out iap))
                    return Ok(new TransactionResponse(0, 0, false, q.TransactionId, IapCheckResult.WrongProduct));
                if (q.IapRequestMode == IapRequestModeEnum.Consume)
                {
                    string product;
                    if (q.TransactionId == null || !_verifiedTransactions.TryGetValue(q.TransactionId, out product) || product != iap.Id)
                        return Ok(new TransactionResponse(0, 0, false, q.TransactionId, IapCheckResult.ReceiptSourceIsNotVerified));
                    _verifiedTransactions.Remove(q.TransactionId);
                    var user = s.User.DbEntity;
                    int coins = q.Coins, gold = q.Gold;
                    StaticData.GameBalance.Vip.ApplyVipOnIap(user, Now, ref coins, ref gold);
                    user.ChangeCoins(coins, false);
                    user.ChangeGold(gold);
                    user.TotalPurchasedCoins += coins;
                    user.TotalPurchasedGold += gold;
                    user.SuccessIapsMade++;
                    StaticData.GameBalance.Vip.AddVipBalancePoints(user, q.VipBalancePoints, Now);
                    return Ok(new TransactionResponse(coins, gold, false, q.TransactionId));
                }
                s.User.DbEntity.TotalIapsMade++;
                // the receipt can only be checked against what a test marked as paid
                if (string.IsNullOrEmpty(q.ReceiptData) || !_paidReceipts.Remove(q.ReceiptData))
                    return Ok(new TransactionResponse(0, 0, false, q.TransactionId, IapCheckResult.ReceiptSourceIsNotVerified));
                var transactionId = Guid.NewGuid().ToString("N");
                _verifiedTransactions[transactionId] = iap.Id;
                return Ok(new TransactionResponse(0, 0, false, transactionId));
            };
            _masterHandlers[(byte)SharedOperationCodes.Cheat] = (s, r) =>
            {
                var q = Read<CheatRequest>(r);
                var user = s.User.DbEntity;
                if (user.AdminLevel <= 0 || q.Code != CheatCode)
                    return Fail((short)ErrorCode.OperationDenied, "No cheats");
                var cheat = q.Cheat.Value;
                if (cheat is ChangeMoneyCheat)
                {
                    user.ChangeCoins(((ChangeMoneyCheat)cheat).Coins, false);
                    user.ChangeGold(((ChangeMoneyCheat)cheat).Gold);
                }
                else if (cheat is AddUserXpCheat)
                    user.AddXP(((AddUserXpCheat)cheat).Xp);
                else if (cheat is SetRatingCheat)
                    user.Rating = ((SetRatingCheat)cheat).Rating;
                else if (cheat is RefillPotionsCheat)
                    user.SetPotions(user.GetMaxPotions(Now), Now);
                else if (cheat is SetVipRankCheat)
                    StaticData.GameBalance.Vip.SetVipRank(user, StaticData.VipRanks[((SetVipRankCheat)cheat).Rank], Now);
                else if (cheat is ChestCreateCheat)
                    AddChest(s.User, StaticData.GameBalance.Chest.ChestCreateFull(StaticData.ChestTypes[((ChestCreateCheat)cheat).ChestTypeId], user));
                else
                    return Fail(-2, "Cheat not known here: " + cheat.GetType().Name);
                PushUserData(s.User);
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.ChestOpen] = (s, r) =>
            {
                var q = Read<ChestOpenRequest>(r);
                var user = s.User.DbEntity;
                var chest = user.Chests.FirstOrDefault(c => c.Id == q.Id);
                if (chest == null)
                    return Fail(-3, "No such chest");
                var type = StaticData.ChestTypes[chest.ChestTypeId.Value];
                if (q.StartUnlock)
                {
                    if (!chest.IsLocked || user.Chests.Any(c => !c.IsLocked && c.TimeLock > Now))
                        return Ok(new ChestOpenResponse(ChestOpenResponseType.InternalServerError));
                    chest.IsLocked = false;
                    chest.TimeLock = Now.AddHours(type.TimeToOpenH);
                    return Ok(new ChestOpenResponse(ChestOpenResponseType.Ok));
                }
                var waiting = chest.IsLocked || chest.TimeLock > Now;
                if (waiting && !q.InstantOpen)
                    return Ok(new ChestOpenResponse(ChestOpenResponseType.InternalServerError));
                if (q.InstantOpen)
                {
                    if (user.Gold < type.GoldToOpen)
                        return Ok(new ChestOpenResponse(ChestOpenResponseType.NotEnoughGold));
                    user.ChangeGold(-type.GoldToOpen);
                }
                user.Chests.Remove(chest);
                var abilities = chest.Abilities.ToDictionary(a => a.AbilityId.Value, a => a.Cards);
                user.ChangeCoins(chest.Coins, false);
                StaticData.GameBalance.Ability.ApplyAddCardsMany(user, abilities);
                return Ok(new ChestOpenResponse(ChestOpenResponseType.Ok) { Coins = chest.Coins, Abilities = abilities, SlotStates = chest.SlotStates?.ToArray() });
            };
            _masterHandlers[(byte)OperationCode.ChestAwardGoldToOpen] = (s, r) =>
            {
                var user = s.User.DbEntity;
                var chest = user.Chests.FirstOrDefault(c => StaticData.ChestTypes[c.ChestTypeId.Value].IsVictorious);
                if (chest == null || user.TotalBattles > StaticData.ChestAmountOfTutorialBattles)
                    return Fail(-3, "No award");
                user.ChangeGold(StaticData.ChestTypes[chest.ChestTypeId.Value].GoldToOpen);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.PackagePurchase] = (s, r) =>
            {
                var q = Read<StorePurchasePackageRequest>(r);
                StorePackage package;
                if (!StaticData.StorePackages.TryGetValue(q.PackageId, out package) || !package.IsActive
                    || package.IsDynamic && (q.PackageDynamicId != package.Id || q.Amount < 1 || q.Amount > package.Count))
                    return Ok(new StorePurchasePackageResponse(StorePackageOpenResponseType.InternalServerError));
                var user = s.User.DbEntity;
                var price = package.StoreItemType == StoreItemType.Chests
                    ? StaticData.GameBalance.Chest.GetChestPriceInStore(package.SubTypeId.Value, user.Rating) : (package.Price ?? 0) * (package.IsDynamic ? q.Amount : 1);
                if (user.Gold < price)
                    return Ok(new StorePurchasePackageResponse(StorePackageOpenResponseType.NotEnoughGems));
                user.ChangeGold(-price);
                if (package.StoreItemType == StoreItemType.Coins)
                    user.ChangeCoins(package.Count ?? 0, false);
                else if (package.StoreItemType == StoreItemType.Chests)
                    AddChest(s.User, StaticData.GameBalance.Chest.ChestCreateFull(StaticData.ChestTypes[package.SubTypeId.Value], user));
                else if (package.StoreItemType == StoreItemType.Cards)
                    StaticData.GameBalance.Ability.AddAbilityCard(user, package.SubTypeId.Value, q.Amount);
                return Ok(new StorePurchasePackageResponse(StorePackageOpenResponseType.Ok) { PackageId = package.Id, ItemId = package.SubTypeId ?? 0, Gold = -price });
            };

            _masterHandlers[(byte)OperationCode.GetTournamentTop] = (s, r) =>
            {
                var users = Users().OrderByDescending(u => u.TournamentXP).ToArray();
                var guilds = _guilds.Values.OrderByDescending(g => g.TournamentXP).ToArray();
                var classId = _tournament.TournamentClassId;
                var league = s.User.DbEntity.League;
                return Ok(new GetTournamentTopResponse
                {
                    GlobalUsers = TopUsers(users),
                    GlobalUsersMaxPosition = users.Length,
                    ClassUsers = TopUsers(users.Where(u => u.Characters.Any(c => c.PublicInfo.ClassId == classId))),
                    ClassUsersMaxPosition = users.Length,
                    LeagueUsers = TopUsers(users.Where(u => u.League == league)),
                    LeagueUsersMaxPosition = users.Length,
                    Guilds = guilds.Select(g => new GuildTopEntry(g.Id, g.TournamentXP, GuildInfo(g, false))).ToArray(),
                    GuildsMaxPosition = guilds.Length,
                    LeagueGuilds = guilds.Where(g => g.League == league).Select(g => new GuildTopEntry(g.Id, g.TournamentXP, GuildInfo(g, false))).ToArray(),
                    LeagueGuildsMaxPosition = guilds.Length,
                });
            };
            _masterHandlers[(byte)OperationCode.CollectTournamentReward] = (s, r) =>
            {
                var q = Read<CollectTournamentRewardRequest>(r);
                var rewards = s.User.TournamentRewards.FirstOrDefault(t => t.Id == q.RewardsId);
                if (rewards == null || q.Global && (rewards.GlobalRewardCollected || rewards.GlobalReward == null))
                    return Fail(-3, "Nothing to collect");
                if (q.Global)
                {
                    rewards.GlobalRewardCollected = true;
                    Grant(s.User.DbEntity, rewards.GlobalReward);
                    PushUserData(s.User);
                }
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.CompleteChallenge] = (s, r) =>
            {
                var id = Read<CompleteChallengeRequest>(r).UserChallengeId;
                var challenge = s.User.Challenges.FirstOrDefault(c => c.UserChallenge.Id == id);
                if (challenge == null || !challenge.CanBeCollected)
                    return Fail(-3, "Challenge not done");
                s.User.Challenges = s.User.Challenges.Where(c => c != challenge).ToArray();
                var user = s.User.DbEntity;
                var balance = StaticData.GameBalance.Player;
                user.ChangeCoins(balance.GetChallengeRewardCoins(user.Level));
                user.ChangeGold(balance.GetChallengeRewardGold(user.Level));
                user.AddXP(balance.GetChallengeRewardXP(user.Level));
                Grant(user, challenge.ChallengeSettings.DbEntity.Reward);
                PushUserData(s.User);
                Push(user.Id, (byte)EventCode.ChallengeFinished, new ChallengeFinishedEvent { Challenge = challenge, Success = true });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SmartChallengeCollect] = (s, r) =>
            {
                var id = Read<SmartChallengeCollectRequest>(r).UserChallengeId;
                var challenge = s.User.DbEntity.SmartChallenges.FirstOrDefault(c => c.Id == id && c.Status == UserSmartChallengeStatus.Completed);
                if (challenge == null)
                    return Fail(-3, "Challenge not done");
                challenge.Status = UserSmartChallengeStatus.Collected;
                var user = s.User.DbEntity;
                if (challenge.RewardCategory == SmartChallengeRewardCategory.Coins)
                    user.ChangeCoins(challenge.Reward);
                else if (challenge.RewardCategory == SmartChallengeRewardCategory.Gold)
                    user.ChangeGold(challenge.Reward);
                else
                    user.AddXP(challenge.Reward);
                return Ok();
            };
        }

        /// <summary>
        /// Counts one event of the category (a match played, a purchase...) towards the user's smart challenges still open; one
        /// that reaches its criteria is completed. The online user is told each new counter.
        /// </summary>
        public void CountSmartChallenges(int userId, SmartChallengeCategory category)
        {
            lock (_lock)
            {
                foreach (var challenge in FindUser(userId).DbEntity.SmartChallenges.Where(c => c.Status == UserSmartChallengeStatus.New && c.SmartChallenge.Category == category))
                {
                    challenge.SuccessCounter++;
                    if (challenge.SuccessCounter >= challenge.SmartChallenge.SuccessCounterCriteria)
                        challenge.Status = UserSmartChallengeStatus.Completed;
                    Push(userId, (byte)EventCode.SmartChallengeCounterUpdated, new SmartChallengeCounterUpdatedEvent(challenge.Id, challenge.SuccessCounter));
                }
            }
        }

        /// <summary>
        /// The code that cheats need besides an admin user (the command line's --cheat-code; none known when it names none).
        /// </summary>
        public string CheatCode { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Today's offers of the dynamic packages: the package's item (SubTypeId), up to Count of it, at Price each.
        /// </summary>
        private StorePackageDynamic[] StoreOffers()
        {
            return StaticData.StorePackages.Values.Where(p => p.IsDynamic && p.IsActive).Select(p => new StorePackageDynamic
            {
                Id = p.Id, PackageId = p.Id, ItemId = p.SubTypeId ?? 0, MaxAmount = p.Count ?? 1, Price = p.Price ?? 0, GenerationTime = Now.Date,
            }).ToArray();
        }

        private static UserTopEntry[] TopUsers(IEnumerable<User> users)
        {
            return users.Take(50).Select(u => new UserTopEntry(u.Id, u.TournamentXP, u)).ToArray();
        }

        /// <summary>
        /// Charges the price if the user can pay it, does the change and answers with what the purse gained or lost; the
        /// user's data is sent instead when the change made entities the client can't make itself.
        /// </summary>
        private OperationResponse Pay(Session s, int coins, int gold, Action change, bool sendUserData = false)
        {
            var user = s.User.DbEntity;
            if (user.Coins < coins || user.Gold < gold)
                return Fail(1, "Not enough currency");
            int coinsBefore = user.Coins, goldBefore = user.Gold;
            user.ChangeCoins(-coins);
            user.ChangeGold(-gold);
            change();
            if (sendUserData)
                PushUserData(s.User);
            return Ok(new TransactionResponse(user.Coins - coinsBefore, user.Gold - goldBefore, sendUserData));
        }

        private void Grant(User user, Reward reward)
        {
            if (reward == null)
                return;
            user.ChangeCoins(reward.Coins);
            user.ChangeGold(reward.Gold);
            user.AddXP(reward.XP);
        }

        private void RestoreStock(User user, Character character)
        {
            character.PublicInfo.CurrentStock = StaticData.GameBalance.Player.Class(character.PublicInfo.ClassId).GetCharacterCurrentStock(user, character, Now).CloneAndMakeRef();
        }

        private void DeliverUpgrade(UserService user, UserItem item)
        {
            item.UpgradeStage++;
            item.UpgradeStartedAt = null;
            item.UpgradeEndAt = null;
            item.IsUpgradeQuickDeliveryDone = false;
            RestoreStock(user.DbEntity, user.TryGetCharacterByClass(StaticData.Items[item.ItemInfoId].Class));
            Push(user.Id, (byte)QuaneRel.Events.SharedEventCodes.UpgradeDelivered, new UpgradeDeliveredEvent { UserItemId = item.Id, UpgradeStage = item.UpgradeStage });
        }

        private void AddChest(UserService user, UserChest chest)
        {
            chest.Id = _nextId++;
            chest.SlotIndex = (short)user.DbEntity.Chests.Count;
            user.DbEntity.Chests.Add(chest);
            Push(user.Id, (byte)EventCode.ChestAdded, new ChestAddedEvent(new[] { chest }));
        }

        /// <summary>
        /// The chest a finished match gives, of a victorious type drawn by the user's rating; none (null) while the bonus
        /// slots are all taken. It reaches the client with the match's results.
        /// </summary>
        private UserChest VictoryChest(UserService user)
        {
            var chests = user.DbEntity.Chests.Count(c => !StaticData.ChestTypes[c.ChestTypeId.Value].IsDaily);
            var type = StaticData.ChestsSystemEnabled && chests < StaticData.ChestSlotsCountBonus
                ? StaticData.GameBalance.Chest.GetRandomBattleChestType(user.DbEntity.Rating) : null;
            if (type == null)
                return null;
            var chest = StaticData.GameBalance.Chest.ChestCreateFull(type, user.DbEntity);
            AddChest(user, chest);
            user.DbEntity.VictoryChestsCounter++;
            return chest;
        }
    }
}

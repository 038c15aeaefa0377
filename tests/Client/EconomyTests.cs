/*
 * Checks the client's spending and rewards against a fixture test server: loadout changes,
 * purchases through product adapters, receipts, chests, bonuses, tournament rewards, client
 * storage, and admin rights and cheats. Each test registers a user that starts with 500 coins, 50
 * gold and one knight of class 1, and most compare the client's copy of the user with the server's
 * record from _f.Server.GetUser. Operations are often started first and awaited afterwards,
 * several at once, and the Buy helpers poll with ServerFixture.Until until a transaction's Result
 * is set. The tournament and admin tests start their own server, so the user registered first
 * there is id 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Client.IAPS;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Common;
using QuaneRel.Common.Cheats;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;
using Xunit;

namespace QuaneRel.Tests.Client
{
    public class EconomyTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public EconomyTests(ServerFixture f)
        {
            _f = f;
        }

        /// <summary>
        /// Starts the purchase that the adapter describes and waits until the transaction holds a
        /// result: true when it went through, false when it was refused.
        /// </summary>
        private static ITransaction Buy<T>(QuaneRelClient client, ProductAdapter<T> adapter)
        {
            var transaction = client.MasterService.Purchase(adapter);
            ServerFixture.Until(client, () => transaction.Result != null);
            return transaction;
        }

        [Fact]
        public void C9_LoadoutCharacterItemsAbilitiesAndPotions()
        {
            var client = _f.Registered();
            var user = client.User.DbEntity;
            var knight = user.Characters.Single();
            // Abilities with info ids 8 and 9 must exist on a new user; 8 is equipped in slot 1,
            // and then the two swap slots.
            var charge = client.User.TryGetAbilityByInfo(8);
            var wall = client.User.TryGetAbilityByInfo(9);
            user.SetPotions(2, client.ServerUtcNow);
            // Select, equip and refill are all sent before any is awaited, while the item
            // selection answers at once with a bool.
            var select = client.MasterService.SelectCharacter(knight);
            var equip = client.MasterService.SetAbilityEquipped(charge, true, 1);
            var refill = client.MasterService.FuseRefillPotions(1);
            Assert.True(client.MasterService.SelectCharacterItem(knight, user.Items.First(i => i.ItemInfoId == 1)));
            Assert.True(ServerFixture.Await(client, select));
            Assert.True(ServerFixture.Await(client, equip));
            Assert.True(ServerFixture.Await(client, refill));
            Assert.True(ServerFixture.Await(client, client.MasterService.SlotSwapAbilities(charge, wall)));

            // The server record must show the swap (9 selected, 8 not) and the fuse refill as
            // used.
            var onServer = _f.Server.GetUser(client.User.Id);
            Assert.False(onServer.Abilities.Single(a => a.AbilityId == 8).IsSelected);
            Assert.True(onServer.Abilities.Single(a => a.AbilityId == 9).IsSelected);
            Assert.True(wall.IsSelected);
            Assert.True(onServer.IsFuseRefillUsed);

            // the greaves' first upgrade for 10 coins, fitted once its second has passed
            var greaves = user.Items.First(i => i.ItemInfoId == 6);
            // 500 - 10 = 490 coins.
            Assert.True(Buy(client, new ItemUpgradeAdapter(greaves, false)).Result);
            Assert.Equal(490, user.Coins);
            // A second's wait lets the upgrade time pass before its end is requested; the client
            // then sees stage 1.
            System.Threading.Thread.Sleep(1000);
            client.MasterService.RequestFinishItemUpgrade(greaves);
            ServerFixture.Until(client, () => greaves.UpgradeStage == 1);
            // Armour 5 grows by 5% at the first stage: 5 × 1.05 = 5.25, checked to 3 decimal
            // places.
            Assert.Equal(5 * 1.05f, knight.PublicInfo.CurrentStock.S.Armor, 3);
        }

        [Fact]
        public void C10_PurchasesChargeThePriceAndDeliver()
        {
            var client = _f.Registered();
            var data = client.StaticData;
            var user = client.User.DbEntity;
            // Each Buy waits for its result before the next one starts; the amulet is paid in gold
            // and becomes the active amulet.
            Assert.True(Buy(client, new AmuletAdapter(data.Amulets[1])).Result);
            Assert.Equal(1, user.ActiveAmuletId);
            Assert.True(Buy(client, new ItemAdapter(data.Items[4])).Result);
            Assert.True(Buy(client, new CharacterColorAdapter(user.Characters.Single(), data.CharacterColorPresets[1])).Result);
            Assert.True(Buy(client, new CurrencyExchangeAdapter(1)).Result);
            Assert.True(Buy(client, new CharacterTierAdapter(client.User.DbEntity.Characters.Single())).Result);
            Assert.True(Buy(client, new CharacterAdapter(data.Classes[2])).Result);
            // The new character arrives after the transaction result, so the test waits for a
            // second character and reads the user entity again before the checks.
            ServerFixture.Until(client, () => client.User.DbEntity.Characters.Count == 2);
            user = client.User.DbEntity;
            Assert.Contains(user.Items, i => i.ItemInfoId == 4);
            // The tier purchase raised the knight's NewTierMaxNr to 2.
            Assert.Equal(2, user.Characters.Single(c => c.PublicInfo.ClassId == 1).PublicInfo.NewTierMaxNr);
            // 500 coins - 100 sword - 50 colour + 100 exchanged - 300 archer; 50 gold - 5 amulet - 10 exchange - 10 tier
            Assert.Equal(150, user.Coins);
            // 50 - 5 - 10 - 10 = 25 gold, and both balances must match the server record.
            Assert.Equal(25, user.Gold);
            Assert.Equal(user.Coins, _f.Server.GetUser(user.Id).Coins);
            Assert.Equal(user.Gold, _f.Server.GetUser(user.Id).Gold);

            // Cards are set to 2 on both the server record and the client copy, so both sides hold
            // the same state before the ability upgrade takes it to level 2 for 20 coins.
            _f.Server.GetUser(user.Id).Abilities.Single(a => a.AbilityId == 8).Cards = 2;
            client.User.TryGetAbilityByInfo(8).Cards = 2;
            Assert.True(Buy(client, new AbilityUpgradeAdapter(client.User.TryGetAbilityByInfo(8))).Result);
            Assert.Equal(2, client.User.TryGetAbilityByInfo(8).UpgradeLevel);
            // The server record gets one potion, and after the potion purchase it counts 5.
            _f.Server.GetUser(user.Id).SetPotions(1, DateTime.UtcNow);
            Assert.True(Buy(client, new PotionAdapter()).Result);
            Assert.Equal(5, _f.Server.GetUser(user.Id).GetPotions(DateTime.UtcNow));

            var package = ServerFixture.Await(client, client.MasterService.StoreService.PurchasePackage(1));
            Assert.Equal(StorePackageOpenResponseType.Ok, package.Response);
            // 25 - 4 for the refill (the game's gold price) - 5 for the package
            Assert.Equal(16, client.User.DbEntity.Gold);
            // 150 - 20 ability upgrade + 200 from the package
            Assert.Equal(330, client.User.DbEntity.Coins);
        }

        [Fact]
        public void C10_PaidReceiptIsVerifiedThenConsumed()
        {
            var client = _f.Registered();
            // The test server treats this receipt as paid; verifying it returns the transaction id
            // that the consume request below names.
            _f.Server.MarkReceiptPaid("receipt-" + client.User.Id);
            var verified = Buy(client, null, () => client.MasterService.PurchaseIapVerify("gems_small", "receipt-" + client.User.Id));
            Assert.Equal(IapCheckResult.Ok, verified.TransactionResponse.IapCheck);
            var consume = new IAPProductAdapter(new IAPProduct("gems_small", "gems", ""), IAPTypeEnum.GemsTier, 0, 25, 0, 0)
            {
                IapRequestMode = IapRequestModeEnum.Consume,
                TransactionId = verified.TransactionResponse.TransactionId,
            };
            Assert.Equal(IapCheckResult.Ok, Buy(client, consume).TransactionResponse.IapCheck);
            // 50 + 25 from the consumed product = 75 gold, on the client and on the server.
            Assert.Equal(75, client.User.DbEntity.Gold);
            Assert.Equal(75, _f.Server.GetUser(client.User.Id).Gold);
        }

        private static ITransaction Buy(QuaneRelClient client, object unused, Func<ITransaction> purchase)
        {
            // Starts the purchase through the delegate and polls until its Result is set.
            var transaction = purchase();
            ServerFixture.Until(client, () => transaction.Result != null);
            return transaction;
        }

        [Fact]
        public void UnpaidReceiptIsRefusedAndGrantsNothing()
        {
            var client = _f.Registered();
            // A receipt the server was never told of fails verification, and consuming a made-up
            // transaction id fails the same way, so gold stays at the starting 50.
            var verified = Buy(client, null, () => client.MasterService.PurchaseIapVerify("gems_small", "forged receipt"));
            Assert.Equal(IapCheckResult.ReceiptSourceIsNotVerified, verified.TransactionResponse.IapCheck);
            var consume = new IAPProductAdapter(new IAPProduct("gems_small", "gems", ""), IAPTypeEnum.GemsTier, 0, 25, 0, 0)
            {
                IapRequestMode = IapRequestModeEnum.Consume,
                TransactionId = "made up",
            };
            Assert.Equal(IapCheckResult.ReceiptSourceIsNotVerified, Buy(client, consume).TransactionResponse.IapCheck);
            Assert.Equal(50, _f.Server.GetUser(client.User.Id).Gold);
        }

        [Fact]
        public void NotEnoughCurrencyRefusesThePurchase()
        {
            var client = _f.Registered();
            // 500 - 460 = 40 coins on the server, fewer than the colour preset's 50 from C10, so
            // the purchase is refused, the coins stay at 40 and no preset is recorded.
            _f.Server.GetUser(client.User.Id).ChangeCoins(-460);
            var transaction = Buy(client, new CharacterColorAdapter(client.User.DbEntity.Characters.Single(), client.StaticData.CharacterColorPresets[1]));
            Assert.False(transaction.Result);
            Assert.Equal(40, _f.Server.GetUser(client.User.Id).Coins);
            Assert.Null(_f.Server.GetUser(client.User.Id).Characters.Single().PublicInfo.LastColorPresetId);
        }

        [Fact]
        public void C11_ChestFromTheStoreIsUnlockedAndOpened()
        {
            var client = _f.Registered();
            var chests = client.MasterService.ChestsService;
            // Package 2 delivers a chest, which shows up on the client once the update arrives.
            var package = ServerFixture.Await(client, client.MasterService.StoreService.PurchasePackage(2));
            Assert.Equal(StorePackageOpenResponseType.Ok, package.Response);
            ServerFixture.Until(client, () => client.User.DbEntity.Chests.Count == 1);
            var chest = client.User.DbEntity.Chests.Single();
            Assert.Equal(ChestOpenResponseType.Ok, ServerFixture.Await(client, chests.ChestUnlockStart(chest.Id)).Response.Response);
            Assert.False(chest.IsLocked);
            // The chest is opened with instantOpen right after its unlock starts; the coins it
            // pays vary from 10 to 20, so the balance is checked against the amount in the
            // response.
            var opened = ServerFixture.Await(client, chests.ChestOpen(chest.Id, instantOpen: true));
            Assert.Equal(ChestOpenResponseType.Ok, opened.Response.Response);
            Assert.InRange(opened.Response.Coins, 10, 20);
            Assert.Equal(500 + opened.Response.Coins, client.User.DbEntity.Coins);
            Assert.Equal(50 - 4 - 3, client.User.DbEntity.Gold);
            Assert.Empty(_f.Server.GetUser(client.User.Id).Chests);
        }

        [Fact]
        public void C12_DailyBonusOnceAVideoRefillAndNoBonusesUnearned()
        {
            var client = _f.Registered();
            var master = client.MasterService;
            // All three bonuses and the discount cancel are sent before anything is awaited, and
            // only the daily bonus is earned by a new user.
            var daily = master.CollectDailyBonus();
            var pot = master.CollectPotBonus();
            var comeBack = master.CollectComeBackBonus();
            master.CancelDiscount();
            var bonus = ServerFixture.Await(client, daily);
            // Day 1 pays 20 coins, seen on the client once it reaches 520; the pot and come-back
            // bonuses answer false, and a second daily bonus on the same day gives null.
            Assert.Equal(1, bonus.Day);
            Assert.Equal(20, bonus.Coins);
            ServerFixture.Until(client, () => client.User.DbEntity.Coins == 520);
            Assert.False(ServerFixture.Await(client, pot));
            Assert.False(ServerFixture.Await(client, comeBack));
            Assert.Null(ServerFixture.Await(client, master.CollectDailyBonus()));
            // With potions at 0, watching a video refills them, and the server then counts 5.
            client.User.DbEntity.SetPotions(0, client.ServerUtcNow);
            Assert.True(ServerFixture.Await(client, master.ExternalRewardService.RefillForVideo()));
            Assert.Equal(5, _f.Server.GetUser(client.User.Id).GetPotions(DateTime.UtcNow));

            // back after three days away: the daily bonuses of days 2, 1, 2 (20 coins, 4 gold) over 3 days
            var key = client.User.DbEntity.DeviceAuthKey;
            client.Dispose();
            // The server's last login is moved 3 days back while the user is offline, so the next
            // login by device key counts as a return.
            _f.Server.GetUser(client.User.Id).LastLoginAt = DateTime.UtcNow.AddDays(-3);
            var back = _f.NewClient();
            Assert.True(ServerFixture.Await(back, back.ConnectWithLegacyAuthenticate(key)));
            Assert.True(ServerFixture.Await(back, back.MasterService.CollectComeBackBonus()));
            // The asserts expect those totals spread over the 3 days and rounded down: 20 / 3 = 6
            // coins and 4 / 3 = 1 gold.
            Assert.Equal(520 + 6, back.User.DbEntity.Coins);
            Assert.Equal(50 + 1, back.User.DbEntity.Gold);
            Assert.Equal(back.User.DbEntity.Coins, _f.Server.GetUser(back.User.Id).Coins);
        }

        [Fact]
        public void C13_TournamentTopRestartRewardAndChallenges()
        {
            // the first user registered (id 1) is the admin that the command line names
            using (var server = ServerFixture.StartServer("--admin", "1"))
            {
                var client = _f.Registered(server);
                // 100000 tournament XP on the server record puts this user first in the global
                // top; its only challenge is not finished, so collecting it fails.
                server.GetUser(client.User.Id).TournamentXP = 100000;
                var top = ServerFixture.Await(client, client.MasterService.TournamentService.RequestTop());
                Assert.Equal(client.User.Id, top.GlobalUsers[0].Id);
                Assert.False(ServerFixture.Await(client, client.MasterService.ChallengeService.CollectChallenge(client.User.Challenges.Single())));

                var restarted = false;
                // The flag is set only when the restart event carries exactly one reward, which is
                // then collected: 50 + 7 = 57 gold.
                client.MasterService.TournamentService.OnTournamentRestarted += (s, e) => restarted = e.Rewards.Length == 1;
                client.MasterService.AdminRestartTournament();
                ServerFixture.Until(client, () => restarted);
                var rewards = client.MasterService.TournamentService.CollectableRewards.Single();
                Assert.True(ServerFixture.Await(client, client.MasterService.TournamentService.Collect(rewards)));
                ServerFixture.Until(client, () => client.User.DbEntity.Gold == 57);
                Assert.Equal(57, server.GetUser(client.User.Id).Gold);
            }
        }

        [Fact]
        public void C14_ClientStorageStoreRetrieveDelete()
        {
            var client = _f.Registered();
            var storage = client.MasterService.ClientStorageService;
            // Store, delete and retrieve are sent in that order before any is awaited, and the
            // retrieval must already reflect the deletion: only layout comes back, with its bytes.
            var store = storage.StoreAll(new Dictionary<string, byte[]> { { "layout", new byte[] { 1, 2 } }, { "volume", new byte[] { 7 } } });
            var delete = storage.DeleteAll(new[] { "volume" });
            var retrieve = storage.RetrieveAll(new[] { "layout", "volume" });
            Assert.True(ServerFixture.Await(client, store));
            Assert.True(ServerFixture.Await(client, delete));
            var pairs = ServerFixture.Await(client, retrieve);
            Assert.Equal(new byte[] { 1, 2 }, pairs.Single().Value);
            Assert.Equal("layout", pairs.Single().Key);
        }

        [Fact]
        public void C17_AdminOperationsAndCheatsNeedRightsAndCode()
        {
            using (var server = ServerFixture.StartServer("--admin", "1", "--cheat-code", "code"))
            {
                // On this server the first user registered (id 1) is the admin, and the second is
                // not.
                var client = _f.Registered(server);
                var other = _f.Registered(server);
                // For the user without rights the admin call throws, and a cheat with the right
                // code is still refused.
                Assert.Throws<InvalidOperationException>(() => other.MasterService.AdminSetShutdownTimer(60, false));
                Assert.False(ServerFixture.Await(other, other.Cheat(new ChangeMoneyCheat { Coins = 5 }, "code")));

                client.MasterService.AdminSetShutdownTimer(60, false);
                // A wrong code fails; the right one adds 5 coins and 1 gold (505 and 51), and the
                // shutdown timer reaches the client.
                var wrongCode = client.Cheat(new ChangeMoneyCheat { Coins = 5 }, "guess");
                var cheat = client.Cheat(new ChangeMoneyCheat { Coins = 5, Gold = 1 }, "code");
                Assert.False(ServerFixture.Await(client, wrongCode));
                Assert.True(ServerFixture.Await(client, cheat));
                ServerFixture.Until(client, () => client.MasterService.ShutdownServerTime != null && client.User.DbEntity.Coins == 505);
                Assert.Equal(51, client.User.DbEntity.Gold);

                // past the level rows' caps: the last level, its stats grown by 5% a level
                Assert.True(ServerFixture.Await(client, client.Cheat(new AddUserXpCheat { Xp = 600 }, "code")));
                ServerFixture.Until(client, () => client.User.DbEntity.XP == 600);
                var knight = client.User.DbEntity.Characters.Single();
                Assert.Equal(4, client.User.DbEntity.Level);
                // Attack 10 at level 1 grows over three levels to level 4: 10 × 1.05³ ≈ 11.576,
                // checked to 3 decimal places.
                Assert.Equal(10 * 1.05f * 1.05f * 1.05f, client.Balance.Player.Class(1).GetCharacterCurrentStock(client.User, knight, client.ServerUtcNow).Attack, 3);
            }
        }
    }
}

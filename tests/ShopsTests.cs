/*
 * Exercises shop, gift code, charge, auction, activity, treasure disc, invitation and profile
 * flows end to end. Each test takes the shared Game, records a mark, sends a request through
 * GameData and waits for the named view callback that follows that mark. Reply wraps this mark,
 * request and wait pattern and returns the object passed with the callback. Refused narrows that
 * to the error code of a ShowErrorResult callback. Tests change player state that later tests
 * read, such as gems, names and activities, so several put back what they changed; the last three
 * tests build ShopData, UserData and activity objects directly and call their rules without the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Shops, gift code, charge, auction, activities, treasure disc, invitations and profile
    // through GameClient and the stand-in server, then the FenvaLia rules they rest on.
    [Collection("Game")]
    public class ShopsTests
    {
        /// <summary>
        /// Polls cond through TestPeer.WaitUntil, sleeping 10 milliseconds between checks. It is
        /// used where a state change, such as a gold or gem count, is checked directly and no
        /// callback is awaited; what describes the awaited condition.
        /// </summary>
        static void Until(Func<bool> cond, string what)
        {
            TestPeer.WaitUntil(cond, () => System.Threading.Thread.Sleep(10), what);
        }

        /// The first view call of that name after the request.
        static object Reply(Game g, string view, Action request)
        {
            // The mark is taken before the request is sent, so a callback that arrives at once is
            // still matched, while calls left over from earlier requests are not.
            int mark = g.Mark();
            request();
            return g.WaitFor(view, mark);
        }

        /// <summary>
        /// Returns the resCode of the first ShowErrorResult after the request; the cast throws if
        /// that callback carries anything but a PacketResult.
        /// </summary>
        static int Refused(Game g, Action request)
        {
            return ((PacketResult)Reply(g, "ShowErrorResult", request)).resCode;
        }

        [Fact]
        public void ShopIsOpenedBoughtFromAndRefusesWhatIsSoldOrUnpaid()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            UserData ud = gd.playerData;
            int mark = g.Mark();
            // Opening the normal shop answers with both ShopChanged and OnAdventureItem, and both
            // waits start from the same mark.
            gd.SimpleRequest((int)ReqId.OpenShop, (int)ShopType.Normal, 0);
            ShopData shop = (ShopData)g.WaitFor("ShopChanged", mark);
            g.WaitFor("OnAdventureItem", mark);
            Assert.NotNull(gd.adventureItem);
            // The gold and item count before buying are kept so the purchase can be checked as
            // exact differences.
            int gold = ud.gold, count = ud.GetItemCount(shop.items[0].itemId);
            // Slot 0 is priced in item 50001, which the gold check below treats as gold: buying it
            // lowers ud.gold by the price count.
            Assert.Equal(50001, shop.prices[0].itemId);

            // The shop returned with ShopChanged replaces the local one, so the sold check and the
            // second purchase both use the server's answer.
            shop = (ShopData)Reply(g, "ShopChanged", () => gd.BuyShopItem(shop, 0));
            Assert.Equal(gold - shop.prices[0].count, ud.gold);
            Assert.Equal(count + shop.items[0].count, ud.GetItemCount(shop.items[0].itemId));
            Assert.True(shop.IsItemSold(0));
            // Buying slot 0 again is refused with InvalidItem, since it is now sold.
            Assert.Equal((int)ErrCode.InvalidItem, Refused(g, () => gd.BuyShopItem(shop, 0)));

            int gem = ud.gem;
            // Gems are zeroed inside the request so the awaited refusal is the one for slot 1; the
            // old count is then restored and awaited, because the other tests share this player.
            Assert.Equal((int)ErrCode.NoEnoughGem, Refused(g, () => { gd.GMSendCommand("prop gem 0"); gd.BuyShopItem(shop, 1); }));
            gd.GMSendCommand("prop gem " + gem);
            Until(() => ud.gem == gem, "gems back");

            // The goblin shop answers with OnGoblinShow rather than ShopChanged; the test only
            // checks that the player's shops now hold it.
            Reply(g, "OnGoblinShow", () => gd.SimpleRequest((int)ReqId.OpenShop, (int)ShopType.Goblin, 0));
            Assert.True(ud.shops.ContainsKey((int)ShopType.Goblin));
        }

        [Fact]
        public void GiftCodeGivesItsRewardsUnknownCodeIsRefusedAndChargeAnswersUnpaid()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            int gold = gd.playerData.gold, gem = gd.playerData.gem;
            // Code "test" must add exactly 100 gold; no callback is awaited here, so the gold
            // itself is polled.
            gd.GetCodeGift("test", "web");
            Until(() => gd.playerData.gold == gold + 100, "code gift gold");
            // An unknown code is refused with InvalidData.
            Assert.Equal((int)ErrCode.InvalidData, Refused(g, () => gd.GetCodeGift("NOSUCHCODE", "web")));
            // The charge reply carries the string "unpaid", and the unchanged gem count shows that
            // the unpaid charge granted nothing.
            Assert.Equal("unpaid", Reply(g, "OnIosChargeDone", () => gd.RequestIosCharge(1, "tx", "receipt")));
            Assert.Equal(gem, gd.playerData.gem);
        }

        [Fact]
        public void AuctionListArrivesOnePacketPerLot()
        {
            Game g = Game.Get();
            // RequestAuctionData answers with one AuctionData call per lot; Reply returns the
            // first, and Until then waits for the remaining lots.
            AuctionItemData lot = (AuctionItemData)Reply(g, "AuctionData", () => GameData.instance.RequestAuctionData());
            // The auction list must hold twice as many lots as AuctionItemInfo has rows.
            Until(() => GameData.instance.auction.Count == 2 * AuctionItemInfo.table.Count, "every lot");
            Assert.Equal(50201, lot.item.itemId);
            // With no bid yet the next bid is priceMin; once bidPrice equals priceMin the next bid
            // is one step higher, so a minimum of 100 and a step of 10 gives 110.
            Assert.Equal(lot.priceMin, lot.GetBidPrice());
            lot.bidPrice = lot.priceMin;
            Assert.Equal(lot.priceMin + lot.priceStep, lot.GetBidPrice());
        }

        [Fact]
        public void ActivitiesLoadAndTheirGiftsAreClaimedAsTheirRowsSay()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            g.Sync(); // the activities a login loaded are in
            Reply(g, "ActivityRefreshed", () => gd.RefreshActivity());
            int mark = g.Mark();
            // LoadActivity yields both OnActivityData and ActivityRefreshed; the data object is
            // kept for the claim checks below.
            gd.SendSimplePkg((int)PIDC2S.LoadActivity, 0);
            UserActivityData act = (UserActivityData)g.WaitFor("OnActivityData", mark);
            g.WaitFor("ActivityRefreshed", mark);
            // After loading, each of these five current activities must be set.
            Assert.All(new object[] { ActivityChargeGift.current, ActivityVipGift.current, ActivityContinusLogin.current, ActivitySpecCharge.current, ActivitySpecConsume.current }, Assert.NotNull);
            Assert.True(ActivityOnlineGift.current.NowInPeriod());
            Assert.Equal(2, GrowPlanInfo.table.Count);
            Assert.NotEmpty(ActivityFirstChargeGift.items);
            // The player's data holds one claim counter per consume tier.
            Assert.Equal(ActivityConsumeGift.current.scoreNeed.Count, act.consumeGiftTimes.Count);

            // Tier 0 needs no score and may be taken once; tier 1 needs more score than there is.
            Assert.True(act.TestConsumeGift(0));
            Assert.False(act.TestConsumeGift(1));
            // Claiming tier 0 raises its counter to 1, and a second claim is refused with
            // NoMoreTimes.
            act = (UserActivityData)Reply(g, "OnActivityData", () => gd.GetActivityConsumeGift(0, 0));
            Assert.Equal(1, act.consumeGiftTimes[0]);
            Assert.Equal((int)ErrCode.NoMoreTimes, Refused(g, () => gd.GetActivityConsumeGift(0, 0)));

            ItemData gift = ActivityExchange.current.giftItems[0];
            int got = gd.playerData.GetItemCount(gift.itemId);
            // Whether the player holds the exchange materials depends on what earlier tests left,
            // so the branch follows TestExchange's prediction and checks that the server agrees
            // with it.
            if (act.TestExchange(0, gd.playerData))
            {
                act = (UserActivityData)Reply(g, "OnActivityData", () => gd.GetActivityExchangeGift(0, gift.itemId));
                Assert.Equal(1, act.exchangeTimes[0]);
                Assert.Equal(got + gift.count, gd.playerData.GetItemCount(gift.itemId));
            }
            else
                Assert.Equal((int)ErrCode.NeedMoreMaterial, Refused(g, () => gd.GetActivityExchangeGift(0, gift.itemId)));

            // Gift 1 is due at once and given once; gift 2 only after an hour online.
            foreach (int[] c in new[] { new[] { 1, 0 }, new[] { 1, (int)ErrCode.InvalidReq }, new[] { 2, (int)ErrCode.InvalidReq } })
            {
                // Each case pairs a gift index with an expected reply code, and the reply's num1
                // and num2 must equal that pair. Gift 1 first answers 0 and then InvalidReq.
                Packet2Int r = (Packet2Int)Reply(g, "OnPkgGetOnlineGift", () => gd.SendSimplePkg((int)PIDC2S.GetOnlineGift, c[0]));
                Assert.Equal(c, new[] { r.num1, r.num2 });
            }
        }

        [Fact]
        public void TreasureDiscIsDrawnItsLogTrimmedAndInviteesListed()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            int mark = g.Mark();
            // Opening the disc with 1 answers OnTreasureDiscData with 1 and a log list, and the
            // disc holds 24 items.
            gd.SendSimplePkg((int)PIDC2S.GetTreasureDisc, 1);
            Assert.Equal(1, g.WaitFor("OnTreasureDiscData", mark));
            g.WaitFor("OnTreasureLogList", mark);
            Assert.Equal(24, gd.playerData.treasure.treasureItems.Count);

            // Drawing max+1 times overfills the log by one, so its count must stay at max.
            int max = StaticData.GetConstVal("treasure_log_count");
            for (int i = 0; i <= max; i++)
            {
                mark = g.Mark();
                gd.SendSimplePkg((int)PIDC2S.BuyTreasure, 0);
                // The drawn index is stored in indexGot plus one, and every draw also sends a log
                // list update carrying true.
                int idx = (int)g.WaitFor("OnTreasureResult", mark);
                Assert.Equal(true, g.WaitFor("OnTreasureLogList", mark));
                Assert.Contains(idx + 1, gd.playerData.treasure.indexGot);
            }
            Assert.Equal(max, gd.lstTreasureLogs.Count);
            // Each of the max+1 draws must add a different entry to indexGot.
            Assert.Equal(max + 1, gd.playerData.treasure.indexGot.Distinct().Count());

            // This player has invited no one, so the invitee list is empty.
            Assert.Empty((List<InviteeInfo>)Reply(g, "OnInviteeList", () => gd.SendSimplePkg((int)PIDC2S.GetInviteeData, 0)));
        }

        [Fact]
        public void RenameRefusesTakenAndEmptyNamesSignatureAndRandomName()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            string name = gd.playerData.name;
            // Renaming to the current name is refused as taken, and renaming to an empty name is
            // refused as invalid.
            Assert.Equal((int)ErrCode.NameUsed, Refused(g, () => gd.RequestRename(name)));
            Assert.Equal((int)ErrCode.InvalidName, Refused(g, () => gd.RequestRename("")));
            // Renaming to name_x and then back leaves the original name in place for later tests.
            foreach (string n in new[] { name + "_x", name })
            {
                Assert.Equal(n, Reply(g, "Rename", () => gd.RequestRename(n)));
                Assert.Equal(n, gd.playerData.name);
            }

            Reply(g, "SignatureChanged", () => gd.SetSignature("hello 'world'"));
            // The stored signature has its single quotes turned into double quotes.
            Assert.Equal("hello \"world\"", gd.playerData.signature);
            // A random name starts with "player".
            Assert.StartsWith("player", (string)Reply(g, "OnRandName", () => gd.SendSimplePkg((int)PIDC2S.GetRandName, 0)));
        }

        [Fact]
        public void ShopRefreshPicksOneRowASlotAtTheDiscountedPriceSellsUntilTheNextPointAndCostsMoreEachTime()
        {
            Game.Get();
            // Two shops with the same id and refresh time, refreshed with the same arguments, must
            // list the same items, so the pick depends only on these inputs.
            ShopData a = new ShopData { shopId = (int)ShopType.Normal, refreshTime = 1000 }, b = new ShopData { shopId = (int)ShopType.Normal, refreshTime = 1000 };
            a.RefreshItems(7, 8);
            b.RefreshItems(7, 8);
            Assert.Equal(ShopInfo.instances[(int)ShopType.Normal].maxSlot, a.items.Count);
            Assert.Equal(a.items.Select(i => i.itemId), b.items.Select(i => i.itemId));
            // Slot 0 costs row [1][0]'s price times 8 divided by 10 in integer arithmetic, so a
            // price of 25 becomes 20.
            Assert.Equal(ShopInfo.instances[(int)ShopType.Normal].table[1][0].price.count * 8 / 10, a.prices[0].count);
            Assert.True(a.dtNextRefresh > DateTime.Now);
            Assert.False(a.AllSold());
            // With refreshTime 1000, slot 0 bought at 1000 counts as sold and the shop needs a
            // refresh. Moving refreshTime to the current refresh stamp clears both the refresh
            // need and the sold mark.
            a.buyTime[0] = 1000;
            Assert.True(a.IsItemSold(0));
            Assert.False(a.IsItemSold(1));
            Assert.True(a.NeedRefresh());
            a.refreshTime = ShopRefreshTimeInfo.table[(int)ShopType.Normal].currentStamp;
            Assert.False(a.NeedRefresh());
            Assert.False(a.IsItemSold(0));
            // A goblin shop with no refresh time set does not ask for a timed refresh.
            Assert.False(new ShopData { shopId = (int)ShopType.Goblin }.NeedRefresh());

            // A paid refresh costs more with each of the day's refreshes; a price is tested against its currency.
            UserData ud = new UserData();
            ud.props.InitProp("gold", 100);
            ud.props.InitProp("gem", 5);
            // With no refreshes today, the refresh cost is in item 50003, which the TestPrice
            // checks below treat as gems.
            Assert.Equal(50003, ud.GetRefreshShopCost((int)ShopType.Normal).itemId);
            // One refresh already done today makes the next one the second, priced by Times2Price
            // for 2.
            ud.today.props.InitProp("refresh_shop0", 1);
            Assert.Equal(Times2Price.GetRefreshShopCost(2), ud.GetRefreshShopCost((int)ShopType.Normal).count);
            // A goblin shop refresh costs 500 here.
            Assert.Equal(500, ud.GetRefreshShopCost((int)ShopType.Goblin).count);
            // A price of 100 gold passes against 100 gold, and 6 gems fail against 5. A price in
            // item 50201, of which this player has none, also fails.
            Assert.True(ud.TestPrice(new ItemData { itemId = 50001, count = 100 }));
            Assert.False(ud.TestPrice(new ItemData { itemId = 50003, count = 6 }));
            Assert.False(ud.TestPrice(new ItemData { itemId = 50201, count = 1 }));
        }

        [Fact]
        public void VipLevelFollowsChargedGemsAndChargeRowsShowAsBought()
        {
            Game.Get();
            // A level is reached at exactly its row's chargeGem; one gem less stays at level 0.
            Assert.Equal(0, VipInfo.GetVipLevel(VipInfo.table[1].chargeGem - 1));
            Assert.Equal(1, VipInfo.GetVipLevel(VipInfo.table[1].chargeGem));
            Assert.Equal(2, VipInfo.GetVipLevel(VipInfo.table[2].chargeGem));
            UserData ud = new UserData();
            // The player's level comes from total_charge_gem, here set to row 3's threshold, which
            // gives level 3.
            ud.props.InitProp("total_charge_gem", VipInfo.table[3].chargeGem);
            ud.props.InitProp("charge_flag", 0);
            Assert.Equal(3, ud.GetVipLevel());

            // A buyOnce row hides once its chargeId is done. A row naming prevChargeId shows only
            // after that earlier row is done.
            ChargeInfo once = new ChargeInfo { chargeId = 3, buyOnce = true }, next = new ChargeInfo { chargeId = 4, prevChargeId = 3 };
            Assert.True(ud.ChargeInfoVisible(once));
            Assert.False(ud.ChargeInfoVisible(next));
            ud.SetChargeIdDone(3);
            Assert.False(ud.ChargeInfoVisible(once));
            Assert.True(ud.ChargeInfoVisible(next));
            // An unknown platform still finds charge 1, at 60 gems.
            Assert.Equal(60, ChargeInfo.GetChargeInfoById(1, "no such platform").gem);
        }

        [Fact]
        public void ActivityTestsFollowTheCurrentActivities()
        {
            Game.Get();
            // The three current activities are saved here and put back in finally, because tests
            // that follow read them.
            var (consume, exchange, charge) = (ActivityConsumeGift.current, ActivityExchange.current, ActivityChargeGift.current);
            try
            {
                // This setup has one consume tier needing 10 score and claimable twice, one
                // exchange needing 3 of item 50201 and allowed once, and one charge gift at 100.
                ActivityConsumeGift.current = new ActivityConsumeGift { scoreNeed = { 10 }, timesLimit = { 2 }, giftItems = { new List<ItemData>() } };
                ActivityExchange.current = new ActivityExchange { timesLimit = { 1 }, giftItems = { new ItemData() }, matItems = { new List<ItemData> { new ItemData { itemId = 50201, count = 3 } } } };
                ActivityChargeGift.current = new ActivityChargeGift { gem2gifts = { { 100, new List<ItemData>() } } };
                UserActivityData act = new UserActivityData { consumeScoreTotal = 15, exchangeTimes = { 0 }, consumeGiftTimes = { 0 } };
                UserData ud = new UserData();
                ud.AddItem(50201, 2);

                // Score left 15 of 10 needed, then 9; taken 2 of 2 times; no tier 1.
                Assert.True(act.TestConsumeGift());
                act.consumeScoreUse = 6;
                Assert.False(act.TestConsumeGift(0));
                act.consumeScoreUse = 0;
                act.consumeGiftTimes[0] = 2;
                Assert.False(act.TestConsumeGift(0) || act.TestConsumeGift(1));

                // Holding 2 of the 3 materials allows no exchange. A third item makes index 0
                // available until its single allowed time is used.
                Assert.False(act.TestExchange(ud));
                ud.AddItem(50201, 1);
                Assert.True(act.TestExchange(0, ud));
                act.exchangeTimes[0] = 1;
                Assert.False(act.TestExchange(0, ud));

                // The charge gift tests true once chargeTotal reaches 100, and false again after
                // chargeGiftDone records 100.
                Assert.False(act.TestChargeGift());
                act.chargeTotal = 100;
                Assert.True(act.TestChargeGift());
                act.chargeGiftDone = 100;
                Assert.False(act.TestChargeGift());
            }
            finally
            {
                (ActivityConsumeGift.current, ActivityExchange.current, ActivityChargeGift.current) = (consume, exchange, charge);
            }
        }
    }
}

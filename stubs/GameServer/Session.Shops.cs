// Stand-in for the game server: shops, gift code, charge, auction, activities, treasure disc, invitations, profile (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        /// Currency items the player holds as properties; any other item is in the bag.
        static readonly Dictionary<int, string> currencyProps = new Dictionary<int, string> { { 50001, "gold" }, { 50003, "gem" }, { 50012, "medal" }, { 50013, "dkp" }, { 50014, "trial_money" }, { 50018, "wb_coin" } };
        static List<AuctionItemData> auctionLots;
        static List<TreasureLog> treasureLogs = new List<TreasureLog>();

        UserActivityData activity;
        HashSet<int> onlineGiftGot = new HashSet<int>();
        DateTime onlineSince = DateTime.Now;

        partial void InitShops()
        {
            if (ActivityConsumeGift.serial2activity == null) LoadActivities();
            requests[(int)ReqId.OpenShop] = sr => SendShop(OpenShop(sr.requestParam));
            requests[(int)ReqId.AuctionList] = OnAuctionList;
            conn.AddPacketHandler((int)PIDC2S.BuyShopItem, OnBuyShopItem);
            conn.AddPacketHandler((int)PIDC2S.GetGiftByCode, OnGetGiftByCode);
            conn.AddPacketHandler((int)PIDC2S.IosCharge, pk => { SendResult((int)PIDS2C.IosChargeDone, 1, "unpaid"); return 0; });
            conn.AddPacketHandler((int)PIDC2S.LoadActivity, OnLoadActivity);
            conn.AddPacketHandler((int)PIDC2S.GetActivityConsumeGift, OnGetActivityConsumeGift);
            conn.AddPacketHandler((int)PIDC2S.GetActivityExchangeGift, OnGetActivityExchangeGift);
            conn.AddPacketHandler((int)PIDC2S.GetOnlineGift, OnGetOnlineGift);
            conn.AddPacketHandler((int)PIDC2S.GetTreasureDisc, OnGetTreasureDisc);
            conn.AddPacketHandler((int)PIDC2S.BuyTreasure, OnBuyTreasure);
            conn.AddPacketHandler((int)PIDC2S.GetInviteeData, pk => { SendWith<PacketInviteeList>(PIDS2C.InviteeList, p => p.list = ud.listInvitee); return 0; });
            conn.AddPacketHandler((int)PIDC2S.Rename, OnRename);
            conn.AddPacketHandler((int)PIDC2S.GetRandName, pk => { SendWith<PacketString>(PIDS2C.RandName, p => p.str = "player" + Timer.rand.Next(100000)); return 0; });
            conn.AddPacketHandler((int)PIDC2S.SetSignature, pk => { ud.signature = ((PacketString)pk).str; return 0; });
            conn.AddPacketHandler((int)PIDC2S.ReportClientAct, pk => 0);
        }

        /// The activities of the stand-in: serial 1 of each activity table, running from today for a week.
        static void LoadActivities()
        {
            Console.WriteLine("Load activities {0}", ActivityFirstChargeGift.Load("server/activity_firstcharge") & GrowPlanInfo.Load("server/activity_growplan")
                & ActivityChargeGift.Load("server/activity_charge") & ActivityConsumeGift.Load("server/activity_consume")
                & ActivityExchange.Load("server/activity_exchange") & ActivityVipGift.Load("server/activity_vip")
                & ActivityOnlineGift.Load("server/activity_online") & ActivityContinusLogin.Load("server/activity_continuslogin")
                & ActivitySpecCharge.Load("server/activity_speccharge") & ActivitySpecConsume.Load("server/activity_specconsume"));
            ActivityChargeGift.current = Running(new ActivityChargeGift { gem2gifts = ActivityChargeGift.serial2activity[1] });
            ActivityConsumeGift.current = Running(ActivityConsumeGift.serial2activity[1]);
            ActivityExchange.current = Running(ActivityExchange.serial2activity[1]);
            ActivityVipGift.current = Running(ActivityVipGift.serial2activity[1]);
            ActivityOnlineGift.current = Running(ActivityOnlineGift.serial2activity[1]);
            ActivityContinusLogin.current = Running(ActivityContinusLogin.serial2activity[1]);
            ActivitySpecCharge.current = Running(ActivitySpecCharge.serial2activity[1]);
            ActivitySpecConsume.current = Running(ActivitySpecConsume.serial2activity[1]);
        }

        static T Running<T>(T p) where T : Period
        {
            p.dtBegin = DateTime.Today;
            p.dtEnd = DateTime.Today.AddDays(7);
            p.iconRes = p.imgRes = "";
            return p;
        }

        void SendWith<T>(PIDS2C id, Action<T> fill) where T : Packet
        {
            T p = Create<T>((int)id);
            fill(p);
            Send(p);
        }

        /// Adds (or with a negative count takes) an item and tells the client the new amount.
        void GiveItem(int itemId, int count, string reason)
        {
            string prop;
            if (currencyProps.TryGetValue(itemId, out prop))
            {
                SetProp(ud.props, prop, ud.props.GetIntProp(prop) + count, reason);
                return;
            }
            ItemData item = ud.AddItem(itemId, count);
            SendWith<PacketItemData>(PIDS2C.ItemData, p => p.item = item);
        }

        /// The shop of that id, made or refreshed from FenvaLia's shop tables once its refresh point
        /// has passed; the goblin shop is made when it is first opened.
        ShopData OpenShop(int shopId)
        {
            ShopData shop;
            if (!ud.shops.TryGetValue(shopId, out shop))
                ud.shops[shopId] = shop = new ShopData { shopId = shopId };
            else if (!shop.NeedRefresh())
                return shop;
            shop.refreshTime = shopId == (int)ShopType.Goblin ? Timer.TimestampNow() : ShopRefreshTimeInfo.table[shopId].currentStamp;
            shop.RefreshItems(ud.serial, 10);
            return shop;
        }

        /// The shop; with the normal shop, the adventure item on offer (the first row of its first slot).
        void SendShop(ShopData shop)
        {
            SendWith<PacketShopData>(PIDS2C.ShopData, p => p.shop = shop);
            if (shop.shopId != (int)ShopType.Normal) return;
            ShopItemInfo offer = ShopInfo.instances[shop.shopId].table[1][0];
            SendWith<PacketAdventureItem>(PIDS2C.AdventureItem, p => { p.item = offer.item; p.price = offer.price.count; });
        }

        int OnBuyShopItem(Packet pk)
        {
            PacketBuyShopItem req = (PacketBuyShopItem)pk;
            ShopData shop;
            if (!ud.shops.TryGetValue(req.shopId, out shop) || shop.refreshTime != req.refreshTime || shop.IsItemSold(req.itemIdx))
                return Deny(ErrCode.InvalidItem);
            ItemData price = shop.prices[req.itemIdx], item = shop.items[req.itemIdx];
            if (!ud.TestPrice(price))
                return Deny(price.itemId == 50003 ? ErrCode.NoEnoughGem : ErrCode.NoEnoughGold);
            GiveItem(price.itemId, -price.count, "shop");
            GiveItem(item.itemId, item.count, "shop");
            shop.buyTime[req.itemIdx] = Timer.TimestampNow();
            SendShop(shop);
            return 0;
        }

        int OnGetGiftByCode(Packet pk)
        {
            CodeGiftInfo gift;
            if (!CodeGiftInfo.table.TryGetValue(((PacketGiftCode)pk).code.ToUpper(), out gift))
                return Deny(ErrCode.InvalidData);
            foreach (ItemData it in gift.giftItems) GiveItem(it.itemId, it.count, "codegift");
            return 0;
        }

        /// Today's lots, drawn once by FenvaLia's auction table.
        void OnAuctionList(SimpleRequest sr)
        {
            if (auctionLots == null)
            {
                auctionLots = AuctionItemInfo.GetRandomAuction(DateTime.Today);
                for (int i = 0; i < auctionLots.Count; i++) auctionLots[i].auctionID = i + 1;
            }
            foreach (AuctionItemData lot in auctionLots)
                SendWith<PacketAuctionData>(PIDS2C.AuctionData, p => p.aucData = lot);
        }

        /// Every running activity, the player's activity data, then the answer to the request.
        int OnLoadActivity(Packet pk)
        {
            if (activity == null)
            {
                activity = new UserActivityData();
                activity.exchangeTimes.AddRange(new int[ActivityExchange.current.timesLimit.Count]);
                activity.consumeGiftTimes.AddRange(new int[ActivityConsumeGift.current.timesLimit.Count]);
            }
            SendWith<PacketItemList>(PIDS2C.ActivityFirstChargeGift, p => p.items = ActivityFirstChargeGift.items);
            SendWith<PacketIntList>(PIDS2C.ActivityGrowPlan, p => p.listInt = GrowPlanInfo.table.SelectMany(g => new[] { g.level, g.gems }).ToList());
            SendWith<PacketActivityChargeGift>(PIDS2C.ActivityChargeGift, p => p.activity = ActivityChargeGift.current);
            SendWith<PacketActivityConsumeGift>(PIDS2C.ActivityConsumeGift, p => p.activity = ActivityConsumeGift.current);
            SendWith<PacketActivityExchange>(PIDS2C.ActivityExchange, p => p.activity = ActivityExchange.current);
            SendWith<PacketActivityVipGift>(PIDS2C.ActivityVipGift, p => p.activity = ActivityVipGift.current);
            SendWith<PacketActivityOnlineGift>(PIDS2C.ActivityOnlineGift, p => p.activity = ActivityOnlineGift.current);
            SendWith<PacketActivityContinusLogin>(PIDS2C.ActContinusLogin, p => p.activity = ActivityContinusLogin.current);
            SendWith<PacketActivitySpecCharge>(PIDS2C.ActSpecCharge, p => p.activity = ActivitySpecCharge.current);
            SendWith<PacketActivitySpecConsume>(PIDS2C.ActSpecConsume, p => p.activity = ActivitySpecConsume.current);
            SendWith<PacketActivityData>(PIDS2C.ActivityData, p => p.data = activity);
            PacketResponse pr = Create<PacketResponse>((int)ProtocolId.PkgResp);
            pr.pr.reqPacketId = (int)PIDC2S.LoadActivity;
            Send(pr);
            return 0;
        }

        /// num1: the tier; its score is used and its items given while FenvaLia's test allows it.
        int OnGetActivityConsumeGift(Packet pk)
        {
            int idx = ((Packet2Int)pk).num1;
            if (!activity.TestConsumeGift(idx)) return Deny(ErrCode.NoMoreTimes);
            activity.consumeScoreUse += ActivityConsumeGift.current.scoreNeed[idx];
            activity.consumeGiftTimes[idx]++;
            foreach (ItemData it in ActivityConsumeGift.current.giftItems[idx]) GiveItem(it.itemId, it.count, "activity");
            SendWith<PacketActivityData>(PIDS2C.ActivityData, p => p.data = activity);
            return 0;
        }

        /// num1: the exchange; its materials are taken for its reward while FenvaLia's test allows it.
        int OnGetActivityExchangeGift(Packet pk)
        {
            int idx = ((Packet2Int)pk).num1;
            if (!activity.TestExchange(idx, ud)) return Deny(ErrCode.NeedMoreMaterial);
            foreach (ItemData it in ActivityExchange.current.matItems[idx]) GiveItem(it.itemId, -it.count, "activity");
            ItemData gift = ActivityExchange.current.giftItems[idx];
            GiveItem(gift.itemId, gift.count, "activity");
            activity.exchangeTimes[idx]++;
            SendWith<PacketActivityData>(PIDS2C.ActivityData, p => p.data = activity);
            return 0;
        }

        /// num: the gift's index, given once its seconds online have passed; the answer is (index, ErrCode).
        int OnGetOnlineGift(Packet pk)
        {
            int idx = ((PacketSimple)pk).num;
            OnlineGiftItem gift = ActivityOnlineGift.current.GetOnlineGiftItem(idx);
            bool ok = gift != null && (DateTime.Now - onlineSince).TotalSeconds >= gift.seconds && onlineGiftGot.Add(idx);
            if (ok) foreach (ItemData it in gift.items) GiveItem(it.itemId, it.count, "online");
            Send2Int((int)PIDS2C.GetOnlineGift, idx, (int)(ok ? ErrCode.OK : ErrCode.InvalidReq));
            return 0;
        }

        /// The player's disc (a new one from FenvaLia's disc tables when none is left to draw), then the log.
        int OnGetTreasureDisc(Packet pk)
        {
            UserTreasureData t = ud.treasure;
            if (t.indexGot.Count == t.treasureItems.Count)
            {
                ud.treasure = t = new UserTreasureData();
                List<int> counts = TreasureDisc.GetRandomDisc(ref t.quality);
                for (int q = 0; q < counts.Count; q++)
                    for (int n = 0; n < counts[q]; n++)
                    {
                        t.itemQuality.Add(q + 1);
                        t.treasureItems.Add(TreasureItemConf.GetTreasureItem(q + 1, ud.level));
                    }
            }
            SendWith<PacketTreasureDiscData>(PIDS2C.TreasureDiscData, p => { p.notifyType = ((PacketSimple)pk).num; p.treasure = t; });
            SendWith<PacketTreasureLogList>(PIDS2C.TreasureLogList, p => p.loglist.AddRange(treasureLogs));
            return 0;
        }

        /// One draw of an item not yet drawn from the disc (indexGot holds index + 1, as the client keeps it).
        int OnBuyTreasure(Packet pk)
        {
            UserTreasureData t = ud.treasure;
            List<int> left = Enumerable.Range(0, t.treasureItems.Count).Where(i => !t.indexGot.Contains(i + 1)).ToList();
            if (left.Count == 0) return Deny(ErrCode.NoMoreTimes);
            int idx = left[Timer.rand.Next(left.Count)];
            ItemData item = t.treasureItems[idx];
            t.indexGot.Add(idx + 1);
            GiveItem(item.itemId, item.count, "treasure");
            SendSimple((int)PIDS2C.TreasureResult, idx);
            TreasureLog log = new TreasureLog { index = idx, userSerial = ud.serial, userName = ud.name, itemId = item.itemId, itemCount = item.count, updateTime = Timer.TimestampNow() };
            treasureLogs.Insert(0, log);
            if (treasureLogs.Count > StaticData.GetConstVal("treasure_log_count")) treasureLogs.RemoveAt(treasureLogs.Count - 1);
            SendWith<PacketTreasureLogList>(PIDS2C.TreasureLogList, p => p.loglist.Add(log));
            return 0;
        }

        /// A new name that no player the server holds has.
        int OnRename(Packet pk)
        {
            string name = ((PacketResult)pk).resMsg;
            if (string.IsNullOrEmpty(name)) return Deny(ErrCode.InvalidName);
            lock (Program.sessions)
                if (Program.sessions.Any(s => s.ud != null && s.ud.name == name)) return Deny(ErrCode.NameUsed);
            ud.name = name;
            SendResult((int)PIDS2C.Rename, 0, name);
            return 0;
        }
    }
}

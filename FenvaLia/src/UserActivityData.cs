using System;
using System.Collections.Generic;
using System.IO;

namespace FenvaLia
{
    public class GrowPlanInfo
    {
        /// <summary>
        /// Charge id that ChargeIdDone must report as done before the plan pays out (see
        /// TestGrowPlan).
        /// </summary>
        public static int chargeId = 14;

        public int level;
        public int gems;

        /// <summary>
        /// Rows in file order; PlanDone treats the last row as the highest level.
        /// </summary>
        public static List<GrowPlanInfo> table;
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            int colNum = 0;
            GrowPlanInfo info = new GrowPlanInfo();
            info.level = Convert.ToInt32(fields[colNum++]);
            info.gems = Convert.ToInt32(fields[colNum++]);
            table.Add(info);
        }
        public static bool Load(string res)
        {
            // Replaced on each load, so rows from an earlier resource are dropped.
            table = new List<GrowPlanInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            table.Clear();
            return mmo.TableReader.Parse(content, ParseInfo) > 0;
        }
        /// <summary>
        /// Compares against the last row; with an empty table the index is -1 and List throws.
        /// </summary>
        public static bool PlanDone(int lastGetLv)
        {
            return lastGetLv >= table[table.Count - 1].level;
        }
        /// <summary>
        /// Sum of gems over all rows.
        /// </summary>
        public static int GetTotal()
        {
            int ret = 0;
            foreach (GrowPlanInfo info in table)
            {
                ret += info.gems;
            }

            return ret;
        }
        /// <summary>
        /// First row in file order with lastGetLv &lt; level &lt;= curLv, else 0, e.g. rows 10, 20,
        /// 30 with lastGetLv 10 and curLv 25 give 20.
        /// </summary>
        public static int GetCurCanGetLv(int lastGetLv, int curLv)
        {
            foreach (GrowPlanInfo info in table)
            {
                if (info.level > lastGetLv && info.level <= curLv)
                    return info.level;
            }
            return 0;
        }
    }

    public class ActivityFirstChargeGift
    {
        /// <summary>
        /// Only rows with a positive id and count are kept.
        /// </summary>
        public static List<ItemData> items;

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            int colNum = 0;
            ItemData item = new ItemData();
            item.itemId = Convert.ToInt32(fields[colNum++]);
            item.count = Convert.ToInt32(fields[colNum++]);
            if (item.itemId > 0 && item.count > 0)
            {
                items.Add(item);
            }
        }
        public static bool Load(string res)
        {
            items = new List<ItemData>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            items.Clear();
            return mmo.TableReader.Parse(content, ParseInfo) > 0;
        }
    }

    public class Period
    {
        /// <summary>
        /// Start is inclusive and end exclusive in NowInPeriod and DateTimeInPeriod.
        /// </summary>
        public DateTime dtBegin;
        public DateTime dtEnd;
        public String iconRes;
        public String imgRes;
        public int orderRate;

        public bool NowInPeriod()
        {
            return DateTime.Now >= dtBegin && DateTime.Now < dtEnd;
        }

        public bool DateTimeInPeriod(DateTime dt)
        {
            return dt >= dtBegin && dt < dtEnd;
        }

        /// <summary>
        /// Dates are stored as tick counts, so restored values keep the instant but come back with
        /// DateTimeKind.Unspecified; BinaryWriter.Write throws on a null string, so iconRes and
        /// imgRes must be set.
        /// </summary>
        virtual public void PackTo(BinaryWriter bw)
        {
            bw.Write(dtBegin.Ticks);
            bw.Write(dtEnd.Ticks);
            bw.Write(iconRes);
            bw.Write(imgRes);
            bw.Write(orderRate);
        }

        /// <summary>
        /// Reads the exact order PackTo wrote; subclasses call this first and then read their own
        /// data.
        /// </summary>
        virtual public void RestoreFrom(BinaryReader br)
        {
            dtBegin = new DateTime(br.ReadInt64());
            dtEnd = new DateTime(br.ReadInt64());
            iconRes = br.ReadString();
            imgRes = br.ReadString();
            orderRate = br.ReadInt32();
        }

        public void CopyPeriod(Period pd)
        {
            dtBegin = pd.dtBegin;
            dtEnd = pd.dtEnd;
            iconRes = pd.iconRes;
            imgRes = pd.imgRes;
            orderRate = pd.orderRate;
        }

        /// <summary>
        /// Overlap test with both ends inclusive, so a period that begins exactly at dtEnd still
        /// counts, e.g. [1,5] and [5,8] mix.
        /// </summary>
        public bool MixWith(Period perd)
        {
            if (perd.dtBegin > dtEnd || perd.dtEnd < dtBegin)
                return false;
            return true;
        }

        /// <summary>
        /// Begin equals end, so the window is empty and no time falls inside it.
        /// </summary>
        public void Reset()
        {
            dtBegin = new DateTime(2000, 1, 1);
            dtEnd = new DateTime(2000, 1, 1);
        }
    }

    public class ActivityChargeGift : Period
    {
        // key1 serial, key2 gem needed, value item
        public static Dictionary<int, Dictionary<int, List<ItemData>>> serial2activity;
        /// <summary>
        /// Set elsewhere; Load clears it to null, and TestChargeGift treats null as no activity.
        /// </summary>
        public static ActivityChargeGift current;

        /// <summary>
        /// Gem threshold to the items given on reaching it.
        /// </summary>
        public Dictionary<int, List<ItemData>> gem2gifts = new Dictionary<int, List<ItemData>>();

        override public void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);

            // Layout: tier count, then each tier's gem value, item count and items.
            int cnt = gem2gifts.Count;
            bw.Write(cnt);
            foreach (KeyValuePair<int, List<ItemData>> kp in gem2gifts)
            {
                bw.Write(kp.Key);
                bw.Write(kp.Value.Count);
                foreach (ItemData item in kp.Value)
                {
                    item.PackTo(bw);
                }
            }
        }
        /// <summary>
        /// Adds into gem2gifts, so it must start empty; Dictionary.Add throws if a gem key is
        /// already present.
        /// </summary>
        override public void RestoreFrom(BinaryReader br)
        {
            base.RestoreFrom(br);

            for (int i = br.ReadInt32(), j = 0; j < i; j++)
            {
                int gem = br.ReadInt32();
                int cnt = br.ReadInt32();
                List<ItemData> ls = new List<ItemData>();
                for (int k = 0; k < cnt; k++)
                {
                    ItemData item = new ItemData();
                    item.RestoreFrom(br);
                    ls.Add(item);
                }
                gem2gifts.Add(gem, ls);
            }
        }

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            // Columns: serial, gem threshold, then five id/count pairs.
            int colNum = 0;
            int serial = Convert.ToInt32(fields[colNum++]);
            if (!serial2activity.ContainsKey(serial))
            {
                serial2activity.Add(serial, new Dictionary<int, List<ItemData>>());
            }
            int gems = Convert.ToInt32(fields[colNum++]);
            // A repeated serial and gem pair is logged and skipped, so the first row wins.
            if (serial2activity[serial].ContainsKey(gems))
            {
                Console.WriteLine("InvalidActivityChargeGift {0},{1}", serial, gems);
                return;
            }
            List<ItemData> data = new List<ItemData>();
            for (int i = 0; i < 5; i++)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[colNum++]);
                item.count = Convert.ToInt32(fields[colNum++]);
                // Pairs without a positive id and count are dropped, so a tier may hold fewer than
                // five items or none.
                if (item.itemId > 0 && item.count > 0)
                {
                    data.Add(item);
                }
            }

            serial2activity[serial].Add(gems, data);
        }
        public static bool Load(string res)
        {
            serial2activity = new Dictionary<int, Dictionary<int, List<ItemData>>>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            serial2activity.Clear();
            current = null;
            return mmo.TableReader.Parse(content, ParseInfo) > 0;
        }

        /// <summary>
        /// 获取可领取的奖励等级
        /// </summary>
        /// <returns>大于0则表示该等级可领，等于0则为不可领取</returns>
        public int GetAwardLevel(int chargeTotal, int lastAwardLevel)
        {
            // Returns the first key, in enumeration order, with lastAwardLevel < gems <=
            // chargeTotal, e.g. tiers 100, 300, 600 with a charge of 350 and last 100 give 300.
            foreach(int gems in gem2gifts.Keys)
            {
                if (chargeTotal >= gems
                    && gems > lastAwardLevel)
                {
                    return gems;
                }
            }
            return 0;
        }
    }

    public class ActivityConsumeGift : Period
    {
        public static Dictionary<int, ActivityConsumeGift> serial2activity;
        public static ActivityConsumeGift current;

        /// <summary>
        /// Three lists in step by tier index: each parsed row and each restored entry appends to
        /// all of them at once.
        /// </summary>
        public List<int> scoreNeed = new List<int>();
        public List<int> timesLimit = new List<int>();
        public List<List<ItemData>> giftItems = new List<List<ItemData>>();

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            // Columns: serial, score needed, times limit, then five id/count pairs; rows add tiers
            // to their serial in file order.
            int colNum = 0;
            int serial = Convert.ToInt32(fields[colNum++]);
            if (!serial2activity.ContainsKey(serial))
            {
                serial2activity.Add(serial, new ActivityConsumeGift());
            }
            int needScore = Convert.ToInt32(fields[colNum++]);
            serial2activity[serial].scoreNeed.Add(needScore);
            int needTimes = Convert.ToInt32(fields[colNum++]);
            serial2activity[serial].timesLimit.Add(needTimes);
            List<ItemData> data = new List<ItemData>();
            for (int i = 0; i < 5; i++)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[colNum++]);
                item.count = Convert.ToInt32(fields[colNum++]);
                if (item.itemId > 0 && item.count > 0)
                {
                    data.Add(item);
                }
            }

            serial2activity[serial].giftItems.Add(data);
        }

        public static bool Load(string res)
        {
            serial2activity = new Dictionary<int, ActivityConsumeGift>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            serial2activity.Clear();
            current = null;
            return mmo.TableReader.Parse(content, ParseInfo) > 0;
        }

        override public void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);

            // Per tier: score, times limit, item count, items; RestoreFrom reads the same order.
            int cnt = scoreNeed.Count;
            bw.Write(cnt);
            for (int i = 0; i < cnt; i++)
            {
                bw.Write(scoreNeed[i]);
                bw.Write(timesLimit[i]);
                
                bw.Write(giftItems[i].Count);
                for (int j = 0; j < giftItems[i].Count; j++)
                {
                    giftItems[i][j].PackTo(bw);
                }
            }
        }

        override public void RestoreFrom(BinaryReader br)
        {
            base.RestoreFrom(br);

            // Appends to the existing lists, so restore into a fresh instance.
            for (int i = br.ReadInt32(), j = 0; j < i; j++)
            {
                scoreNeed.Add(br.ReadInt32());
                timesLimit.Add(br.ReadInt32());

                int cnt = br.ReadInt32();
                List<ItemData> ls = new List<ItemData>();
                for (int k = 0; k < cnt; k++)
                {
                    ItemData item = new ItemData();
                    item.RestoreFrom(br);
                    ls.Add(item);
                }
                giftItems.Add(ls);
            }
        }
    }

    public class ActivityExchange : Period
    {
        public static Dictionary<int, ActivityExchange> serial2activity;
        public static ActivityExchange current;

        /// <summary>
        /// In step by entry index with giftItems and matItems; each row and each restored entry
        /// appends to all three.
        /// </summary>
        public List<int> timesLimit = new List<int>();
        public List<ItemData> giftItems = new List<ItemData>();
        public List<List<ItemData>> matItems = new List<List<ItemData>>();

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            // Columns: serial, times limit, five material id/count pairs, then one gift pair.
            int colNum = 0;
            int serial = Convert.ToInt32(fields[colNum++]);
            if (!serial2activity.ContainsKey(serial))
            {
                serial2activity.Add(serial, new ActivityExchange());
            }
            int timesLimit = Convert.ToInt32(fields[colNum++]);
            serial2activity[serial].timesLimit.Add(timesLimit);
            List<ItemData> data = new List<ItemData>();
            for (int i = 0; i < 5; i++)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[colNum++]);
                item.count = Convert.ToInt32(fields[colNum++]);
                if (item.itemId > 0 && item.count > 0)
                {
                    data.Add(item);
                }
            }
            serial2activity[serial].matItems.Add(data);
            // The gift pair is stored as read, without the positive check the materials get.
            ItemData item1 = new ItemData();
            item1.itemId = Convert.ToInt32(fields[colNum++]);
            item1.count = Convert.ToInt32(fields[colNum++]);
            serial2activity[serial].giftItems.Add(item1);
        }
        public static bool Load(string res)
        {
            serial2activity = new Dictionary<int,ActivityExchange>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            serial2activity.Clear();
            current = null;
            return mmo.TableReader.Parse(content, ParseInfo) > 0;
        }

        override public void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);

            // Per entry: times limit, gift item, material count, materials; RestoreFrom reads the
            // same order.
            int cnt = timesLimit.Count;
            bw.Write(cnt);
            for (int i = 0; i < cnt; i++)
            {
                bw.Write(timesLimit[i]);
                giftItems[i].PackTo(bw);

                bw.Write(matItems[i].Count);
                foreach (ItemData item in matItems[i])
                {
                    item.PackTo(bw);
                }
            }
        }

        override public void RestoreFrom(BinaryReader br)
        {
            base.RestoreFrom(br);

            // Appends rather than replacing, so restore into a fresh instance.
            for (int i = br.ReadInt32(), j = 0; j < i; j++)
            {
                int tlm = br.ReadInt32();
                timesLimit.Add(tlm);
                ItemData item = new ItemData();
                item.RestoreFrom(br);
                giftItems.Add(item);

                int num = br.ReadInt32();
                List<ItemData> data = new List<ItemData>();
                for (int k = 0; k < num; k++)
                {
                    ItemData item2 = new ItemData();
                    item2.RestoreFrom(br);
                    data.Add(item2);
                }
                matItems.Add(data);
            }
        }
    }

    public class UserActivityData
    {
        public int chargeTotal = 0;
        /// <summary>
        /// Highest charge threshold already claimed; passed as lastAwardLevel to GetAwardLevel.
        /// </summary>
        public int chargeGiftDone = 0;
        /// <summary>
        /// Claims used per exchange entry, indexed like ActivityExchange.current; must have an
        /// entry for each index tested.
        /// </summary>
        public List<int> exchangeTimes = new List<int>();
        /// <summary>
        /// Claims used per consume tier, indexed like ActivityConsumeGift.current.scoreNeed.
        /// </summary>
        public List<int> consumeGiftTimes = new List<int>();
        public int consumeScoreUse = 0, consumeScoreTotal = 0;
        public List<int> vipGiftTime = new List<int>();
        public int continusDays = 0;
        /// <summary>
        /// Login-day thresholds already rewarded.
        /// </summary>
        public List<int> continusAward = new List<int>();

        /// <summary>
        /// Keyed by the dt of each AwardInfo4SpecActivity entry: His holds the amount counted,
        /// Award marks a claimed entry.
        /// </summary>
        public Dictionary<int, int> specChargeHis = new Dictionary<int, int>();
        public Dictionary<int, int> specChargeAward = new Dictionary<int, int>();
        public Dictionary<int, int> specConsumeHis = new Dictionary<int, int>();
        public Dictionary<int, int> specConsumeAward = new Dictionary<int, int>();

        public int consumeScoreRemain
        {
            get
            { 
                // e.g. total 500 and used 120 leave 380.
                return consumeScoreTotal - consumeScoreUse;
            }
        }

        /// <summary>
        /// Layout: fixed counters, then each list and dictionary as a count followed by its
        /// entries; the spec dictionaries go out as charge award, charge history, consume award,
        /// consume history, and RestoreFrom must follow this order.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(chargeTotal);
            bw.Write(chargeGiftDone);
            
            bw.Write(exchangeTimes.Count);
            foreach (int times in exchangeTimes)
            {
                bw.Write(times);
            }
            // Total is written before used, the reverse of how the fields are declared;
            // RestoreFrom reads them in this order.
            bw.Write(consumeScoreTotal);
            bw.Write(consumeScoreUse);
            bw.Write(consumeGiftTimes.Count);
            foreach (int times in consumeGiftTimes)
            {
                bw.Write(times);
            }
            bw.Write(vipGiftTime.Count);
            foreach (int times in vipGiftTime)
            {
                bw.Write(times);
            }
            bw.Write(continusDays);
            bw.Write(continusAward.Count);
            foreach (int v in continusAward)
            {
                bw.Write(v);
            }

            bw.Write(specChargeAward.Count);
            foreach (KeyValuePair<int, int> rec in specChargeAward)
            {
                bw.Write(rec.Key);
                bw.Write(rec.Value);
            }

            bw.Write(specChargeHis.Count);
            foreach (KeyValuePair<int, int> rec in specChargeHis)
            {
                bw.Write(rec.Key);
                bw.Write(rec.Value);
            }

            bw.Write(specConsumeAward.Count);
            foreach (KeyValuePair<int, int> rec in specConsumeAward)
            {
                bw.Write(rec.Key);
                bw.Write(rec.Value);
            }

            bw.Write(specConsumeHis.Count);
            foreach (KeyValuePair<int, int> rec in specConsumeHis)
            {
                bw.Write(rec.Key);
                bw.Write(rec.Value);
            }
        }

        /// <summary>
        /// Appends to the lists and adds to the dictionaries, so it needs a fresh instance; a key
        /// already present makes Dictionary.Add throw.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            chargeTotal = br.ReadInt32();
            chargeGiftDone = br.ReadInt32();

            int cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                exchangeTimes.Add(br.ReadInt32());
            }

            consumeScoreTotal = br.ReadInt32();
            consumeScoreUse = br.ReadInt32();
            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                consumeGiftTimes.Add(br.ReadInt32());
            }
            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                int v = br.ReadInt32();
                vipGiftTime.Add(v);
            }
            continusDays = br.ReadInt32();
            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                int v = br.ReadInt32();
                continusAward.Add(v);
            }

            cnt = br.ReadInt32();
            int key, value;
            for (int i = 0; i < cnt; i++)
            {
                key = br.ReadInt32();
                value = br.ReadInt32();
                specChargeAward.Add(key, value);
            }

            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                key = br.ReadInt32();
                value = br.ReadInt32();
                specChargeHis.Add(key, value);
            }

            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                key = br.ReadInt32();
                value = br.ReadInt32();
                specConsumeAward.Add(key, value);
            }

            cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                key = br.ReadInt32();
                value = br.ReadInt32();
                specConsumeHis.Add(key, value);
            }
        }

        /// <summary>
        /// True if any tier of the current consume activity can be claimed.
        /// </summary>
        public bool TestConsumeGift()
        {
            if (ActivityConsumeGift.current == null)
                return false;
            for (int i = 0; i < ActivityConsumeGift.current.scoreNeed.Count; i++)
            {
                if (TestConsumeGift(i))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Claimable when the remaining score covers the tier and its claim count is under the
        /// limit, e.g. need 200, remaining 380, 1 of 2 claims gives true.
        /// </summary>
        public bool TestConsumeGift(int idx)
        {
            ActivityConsumeGift acg = ActivityConsumeGift.current;
            if (acg == null || idx < 0 || idx >= acg.scoreNeed.Count)
                return false;
            if (consumeScoreRemain < acg.scoreNeed[idx])
                return false;
            if (consumeGiftTimes[idx] >= acg.timesLimit[idx])
                return false;
            return true;
        }

        public bool TestExchange(UserData playerData)
        {
            if (ActivityExchange.current == null)
                return false;
            for (int i = 0; i < ActivityExchange.current.giftItems.Count; i++)
            {
                if (TestExchange(i, playerData))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Claimable when the entry is under its times limit and the player holds every material in
        /// the required count.
        /// </summary>
        public bool TestExchange(int idx, UserData playerData)
        {
            ActivityExchange ae = ActivityExchange.current;
            if (ae == null || idx < 0 || idx >= ae.giftItems.Count)
                return false;
            if (exchangeTimes[idx] >= ae.timesLimit[idx])
                return false;
            foreach (ItemData item in ae.matItems[idx])
            {
                if (playerData.GetItemCount(item.itemId) < item.count)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when any charge tier above chargeGiftDone is reached by chargeTotal.
        /// </summary>
        public bool TestChargeGift()
        {
            ActivityChargeGift acg = ActivityChargeGift.current;
            if (acg == null)
                return false;
            if (acg.GetAwardLevel(chargeTotal, chargeGiftDone) > 0)
                return true;
            return false;
        }

        public bool TestGrowPlan(UserData playerData)
        {
            if (!playerData.ChargeIdDone(GrowPlanInfo.chargeId))
            {
                return false;
            }

            // Last claimed plan level, stored in the player's props; nothing is claimable once it
            // reaches the player's level.
            int lastGetLv = playerData.props.GetIntProp("grow_plan_get");
            if (lastGetLv >= playerData.level)
            {
                return false;
            }

            // Same window as GrowPlanInfo.GetCurCanGetLv, with the player's level as the upper
            // bound.
            foreach (GrowPlanInfo info in GrowPlanInfo.table)
            {
                if (info.level > lastGetLv
                    && info.level <= playerData.level)
                {
                    return true;
                }
            }

            return false;
        }

        public bool TestContinusLogin(UserData playerData)
        {
            ActivityContinusLogin act = ActivityContinusLogin.current;
            if (act == null)
                return false;
            // True if any day threshold is reached and not yet rewarded.
            foreach (int day in act.days2gift.Keys)
            {
                if (continusDays >= day
                    && !continusAward.Contains(day))
                    return true;
            }
            return false;
        }

        public bool TestSpecCharge(UserData playerData)
        {
            ActivitySpecCharge asc = ActivitySpecCharge.current;
            if (asc == null)
                return false;
            // An entry is claimable when it has history, no award record, and its recorded amount
            // reaches awi.gems.
            foreach (AwardInfo4SpecActivity awi in asc.listInfo)
            {
                if (specChargeHis.ContainsKey(awi.dt)
                    && !specChargeAward.ContainsKey(awi.dt))
                {
                    if (specChargeHis[awi.dt] >= awi.gems)
                        return true;
                }
            }
            return false;
        }

        public bool TestSpecConsume(UserData playerData)
        {
            ActivitySpecConsume ascm = ActivitySpecConsume.current;
            if (ascm == null)
                return false;
            // Same rule as TestSpecCharge, using the consume records.
            foreach (AwardInfo4SpecActivity awi in ascm.listInfo)
            {
                if (specConsumeHis.ContainsKey(awi.dt)
                    && !specConsumeAward.ContainsKey(awi.dt))
                {
                    if (specConsumeHis[awi.dt] >= awi.gems)
                        return true;
                }
            }
            return false;
        }
    }
}

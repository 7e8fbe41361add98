/*
 * Builds timed, randomized shop stock from static tables. ShopRefreshTimeInfo holds each shop's
 * daily refresh times and gives the latest passed and the next refresh moment; ShopInfo holds
 * weighted item rows per slot and draws one item per slot from a seed. ShopData is one player's
 * stock: RefreshItems draws through ShopInfo.instances, NeedRefresh compares refreshTime with the
 * latest refresh stamp, and PackTo/RestoreFrom move it as binary. Both tables must be loaded
 * before ShopData methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using mmo;

namespace FenvaLia
{
    public class ShopItemInfo
    {
        public int rate = 0;
        public int slot = 0;
        public ItemData item = new ItemData();
        public ItemData price = new ItemData();
    }

    public class ShopRefreshTimeInfo
    {
        public List<TimeSpan> autoRefreshTime = new List<TimeSpan>();
        public static Dictionary<int, ShopRefreshTimeInfo> table;
        
        /// <summary>
        /// Replaces table with an empty one before parsing, so a failed load leaves it empty, not
        /// holding old rows; returns false when no content is loaded.
        /// </summary>
        public static bool Load(string res)
        {
            table = new Dictionary<int, ShopRefreshTimeInfo>();
            String content = StaticData.LoadContent(res);
            if (content == null) return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }
        /// <summary>
        /// Row 0 is a header. Each row is shopId, a count N, then N times as hour*100+minute: 930
        /// gives 9:30, 2100 gives 21:00. currentStamp and nextDateTime assume ascending times. A
        /// repeated shopId makes Dictionary.Add throw.
        /// </summary>
        static private void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            ShopRefreshTimeInfo info = new ShopRefreshTimeInfo();
            int idx = 0;
            int shopId = Convert.ToInt32(fields[idx++]);
            int count = Convert.ToInt32(fields[idx++]);
            for (int i = 0; i < count; ++i)
            {
                int refreshTime = Convert.ToInt32(fields[idx++]);
                TimeSpan ts = new TimeSpan(refreshTime / 100, refreshTime % 100, 0);
                info.autoRefreshTime.Add(ts);
            }
            table.Add(shopId, info);
        }

        /// <summary>
        /// last and first need at least one refresh time, or the index throws.
        /// </summary>
        public TimeSpan last
        {
            get
            {
                return autoRefreshTime[autoRefreshTime.Count - 1];
            }
        }

        public TimeSpan first
        {
            get
            {
                return autoRefreshTime[0];
            }
        }

        /// <summary>
        /// Timestamp of the latest refresh point at or before now. With 9:00 and 21:00: at 8:00 it
        /// is yesterday's 21:00; at 15:00 the loop stops at 21:00 and gives today's 9:00; at 22:00
        /// it is today's 21:00.
        /// </summary>
        public int currentStamp {
            get
            {
                if (DateTime.Now.TimeOfDay < autoRefreshTime[0])
                {
                    DateTime dt = DateTime.Today;
                    dt = dt.AddDays(-1);
                    dt = dt.Add(last);
                    return Timer .ToTimestamp(dt);
                }
                for (int i = 1; i < autoRefreshTime.Count; ++i )
                {
                    if (DateTime.Now.TimeOfDay < autoRefreshTime[i])
                    {
                        DateTime dt = DateTime.Today;
                        dt = dt.Add(autoRefreshTime[i - 1]);
                        return Timer.ToTimestamp(dt);
                    }
                }
                return Timer.ToTimestamp(DateTime.Today.Add(last));
            }
        }

        /// <summary>
        /// First refresh point after the current time of day; once all have passed it is tomorrow's
        /// first, so with 9:00 and 21:00 at 22:00 it gives tomorrow 9:00.
        /// </summary>
        public DateTime nextDateTime
        {
            get
            {
                int idx=0;
                for (; idx < autoRefreshTime.Count; ++idx)
                {
                    if (DateTime.Now.TimeOfDay < autoRefreshTime[idx])
                    {
                        break;
                    }
                }

                DateTime dt = DateTime.Today;
                if (idx < autoRefreshTime.Count)
                {
                    return dt.Add(autoRefreshTime[idx]);
                }
                else
                {
                    return dt.AddDays(1).Add(autoRefreshTime[0]);
                }
            }
        }
    }

    /// <summary>
    /// instances has five entries indexed by shop id. totalRate keeps the sum of rates per slot for
    /// the weighted draw; maxSlot is the highest slot loaded.
    /// </summary>
    public class ShopInfo
    {
        public static ShopInfo[] instances = new ShopInfo[5];
        public Dictionary<int, List <ShopItemInfo>> table = new Dictionary<int,List<ShopItemInfo>>();
        private Dictionary<int, int> totalRate = new Dictionary<int, int>();
        public int maxSlot = 0;

        public bool  Load(string res)
        {
            table = new Dictionary<int, List<ShopItemInfo>>();
            String content = StaticData.LoadContent(res);
            if (content == null) return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }
        /// <summary>
        /// Columns: id (skipped), item id, name (skipped), rate, item count, price item id, price
        /// count, slot. Rows whose item or price id is not in ItemInfo.table are logged and
        /// dropped, adding no rate.
        /// </summary>
        private void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            ShopItemInfo info = new ShopItemInfo();
            int idx = 0;
            idx++;      // id
            info.item.itemId = Convert.ToInt32(fields[idx++]);   // 道具ID
            idx++; // 道具名称
            info.rate = Convert.ToInt32(fields[idx++]);         // 概率
            info.item.count = Convert.ToInt32(fields[idx++]);     // 道具数量
            info.price.itemId = Convert.ToInt32(fields[idx++]);   // 价格ID
            info.price.count = Convert.ToInt32(fields[idx++]);    // 价格数量
            info.slot = Convert.ToInt32(fields[idx++]);       // slot

            if (!ItemInfo.table.ContainsKey(info.item.itemId) ||
                !ItemInfo.table.ContainsKey(info.price.itemId))
            {
                Console.WriteLine("Line {0} invalid ", lineIdx);
                return;
            }
            if (!table.ContainsKey (info.slot))
            {
                table.Add(info.slot, new List<ShopItemInfo>());
                totalRate.Add(info.slot,0);
            }
            table[info.slot].Add (info);
            totalRate[info.slot] += info.rate;

            if (info.slot > maxSlot)
                maxSlot = info.slot;
        }

        /// <summary>
        /// Cycles through slots 1..maxSlot, one per requested item, and picks by weight: with rates
        /// 30 and 70, a roll of 45 passes the first (45 &gt;= 30), drops to 15 and hits the second.
        /// Slots with no rows add nothing, so the list can be shorter than itemCount. maxSlot must
        /// be nonzero when itemCount is positive, because of i % maxSlot.
        /// </summary>
        public List<ShopItemInfo> GetRandomItems(int randSeed, int itemCount)
        {
            List<ShopItemInfo> items = new List<ShopItemInfo>();

            MyRandom myRandom = new MyRandom(randSeed);
            for (int i = 0; i < itemCount; ++i)
            {
                int slot = 1 + i % maxSlot;
                if (table.ContainsKey (slot))
                {
                    int rate = myRandom.Next(totalRate[slot]);
                    foreach (ShopItemInfo item in table[slot])
                    {
                        if (rate < item.rate)
                        {
                            items .Add (item);
                            break;
                        }
                        rate -= item.rate;
                    }
                }
            }
            return items;
        }
    }

    /// <summary>
    /// items, prices and buyTime are parallel lists indexed by stock position; refreshTime is the
    /// refresh stamp this stock belongs to.
    /// </summary>
    public class ShopData
    {
        public int shopId;
        public int refreshTime;  // 刷新时间点
        public DateTime dtNextRefresh;
        public List<ItemData> items = new List<ItemData>();
        public List<ItemData> prices = new List<ItemData>();
        public List<int> buyTime = new List<int>();

        /// <summary>
        /// Sold means bought at or after refreshTime, so purchases from an earlier period read as
        /// unsold without clearing buyTime; idx must be below buyTime.Count.
        /// </summary>
        public bool IsItemSold(int idx)
        {
            return buyTime[idx] >= refreshTime;
        }
        /// <summary>
        /// Returns true for an empty stock.
        /// </summary>
        public bool AllSold()
        {
            for (int i = 0; i < items.Count; ++i)
                if (!IsItemSold(i)) return false;
            return true;
        }
 
        /// <summary>
        /// Each position is written as item, price, buy time; prices and buyTime need at least
        /// items.Count entries.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(shopId);
            bw.Write(refreshTime);
            bw.Write(dtNextRefresh.Ticks);
            bw.Write(items.Count);
            for (int i = 0; i < items.Count; ++i)
            {
                items[i].PackTo(bw);
                prices[i].PackTo(bw);
                bw.Write(buyTime[i]);
            }
        }

        /// <summary>
        /// Appends to the existing lists without clearing them, so restore into a fresh instance.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            shopId = br.ReadInt32();
            refreshTime = br.ReadInt32();
            dtNextRefresh =  new DateTime(br.ReadInt64());
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                ItemData item = new ItemData();
                item.RestoreFrom(br);
                ItemData price = new ItemData();
                price.RestoreFrom(br);
                items.Add(item);
                prices.Add(price);
                int bt = br.ReadInt32();
                buyTime.Add(bt);
            }
        }

        /// <summary>
        /// The Goblin shop never refreshes on schedule; any other shop is stale once refreshTime is
        /// older than the latest stamp, and needs an entry in ShopRefreshTimeInfo.table.
        /// </summary>
        public bool NeedRefresh()
        {
            if (shopId == (int)ShopType.Goblin) return false;
            if (refreshTime < ShopRefreshTimeInfo.table[shopId].currentStamp)
                return true;
            return false;
        }
        /// <summary>
        /// The seed is playerId + refreshTime, so refreshTime should be set before the call for a
        /// new period to draw new stock. discount is in tenths with integer math: price 150 at 8
        /// gives 120, 15 at 7 gives 10. buyTime only grows. An exception is logged and the lists
        /// stay as far as they got.
        /// </summary>
        public void RefreshItems(int playerId, int discount)
        {
            try
            {
                items.Clear();
                prices.Clear();

                dtNextRefresh = ShopRefreshTimeInfo.table[shopId].nextDateTime;

                int seed = playerId + refreshTime;
            
                if (shopId >= 0 && shopId < (int)ShopType.Max)
                {
                    List<ShopItemInfo> itemList = ShopInfo.instances[shopId].GetRandomItems(seed, ShopInfo.instances[shopId].maxSlot);
                    for (int i = 0; i < itemList.Count; ++i)
                    {
                        ShopItemInfo item = itemList[i];
                        items.Add(item.item);
                        ItemData price = new ItemData();
                        price.itemId = item.price.itemId;
                        price.count = item.price.count * discount / 10;
                        prices.Add(price);

                        if (buyTime.Count < items.Count)
                            buyTime.Add(0);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("RefreshShopItems {0}:{1}", shopId, e.Message);
            }
        }

    }

}

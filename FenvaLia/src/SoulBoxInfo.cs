/*
 * Draws items for soul boxes. SoulBoxItemInfo holds one weighted item list per table row, and
 * GetRandResult draws one item from each. SoulBoxInfo keeps a list of ids per day: Load sets fixed
 * weights, then ParseInfo reads each day's row. GetRandomSoul picks either that day's first entry
 * or a hero's soul stone in a random count.
 */
using System;
using System.Collections.Generic;
using mmo;


namespace FenvaLia
{
    public class SoulBoxItemInfo
    {
        /// <summary>
        /// One entry per row; GetRandResult returns one item for each, in row order.
        /// </summary>
        public static List<SoulBoxItemInfo> table;

        public List<int> itemIds = new List<int>();

        public List<int> rates = new List<int>();
        public List<int> cntMin = new List<int>();
        public List<int> cntMax = new List<int>();
        public int rateTotal = 0;

        /// <summary>
        /// Cumulative walk over rates: with rates 10 and 30, a roll of 12 skips the first, leaves 2
        /// and picks the second. The count comes from the chosen entry's cntMin and cntMax; if
        /// nothing is picked, the ItemData stays as constructed.
        /// </summary>
        public ItemData GetRandItem()
        {
            ItemData ret = new ItemData();
            int r = Timer.rand.Next(rateTotal);
            for (int i = 0; i < rates.Count; i++)
            {
                if (r < rates[i])
                {
                    ret.itemId = itemIds[i];
                    ret.count = Timer.rand.Next(cntMin[i], cntMax[i]);
                    break;
                }
                r -= rates[i];
            }
            return ret;
        }

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            // Field 0 is skipped, and each group of four is itemId, rate, cntMin, cntMax.
            // fields.Length / 4 groups are read, so a row of 13 fields yields three groups from
            // fields 1 to 12.
            int i = 1;

            SoulBoxItemInfo info = new SoulBoxItemInfo();

            for (int j = 0; j < fields.Length / 4; j++)
            {
                int itemId = Convert.ToInt32(fields[i++]);
                int rate = Convert.ToInt32(fields[i++]);
                int cntMin = Convert.ToInt32(fields[i++]);
                int cntMax = Convert.ToInt32(fields[i++]);

                // Groups with itemId 0 or below add nothing, including no weight to rateTotal.
                if(itemId > 0)
                {
                    info.itemIds.Add(itemId);
                    info.rates.Add(rate);
                    info.rateTotal += rate;
                    info.cntMin.Add(cntMin);
                    info.cntMax.Add(cntMax);
                }
            }
            table.Add(info);
        }

        public static List<ItemData> GetRandResult()
        {
            List<ItemData> ret = new List<ItemData>();

            foreach (SoulBoxItemInfo info in table)
            {
                ret.Add(info.GetRandItem());
            }
            return ret;
        }

        public static bool Load(string res)
        {
            table = new List<SoulBoxItemInfo>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }
    }

    public class SoulBoxInfo
    {
        public static int showVipLv = 8;
        public static int buyVipLv = 10;
        public static int boxPrice = 400;
        static int totalRate = 0;
        /// <summary>
        /// Weights for the four positions of a day's list: 20 for position 0 and 27 each for
        /// positions 1 to 3, totalling 101.
        /// </summary>
        static List<int> listRate;

        /// <summary>
        /// Weights for soul stone counts 3 to 10, totalling 100.
        /// </summary>
        static int[] countRate = new int[] { 40, 19, 15, 10, 5, 4, 4, 3 };

        static int countRateTotal = 0;

        public static Dictionary<DateTime, List<int>> soulstoneOfDay;

        /// <summary>
        /// A roll of 45 passes 40 and leaves 5, which is below 19, so the count is 4. The trailing
        /// 3 is reached only if the roll lies outside the total.
        /// </summary>
        static int GetRandomCnt()
        {
            int rnd = Timer.rand.Next(countRateTotal);
            for (int i = 0; i < countRate.Length; i++)
            {
                if (rnd < countRate[i])
                    return 3 + i;
                rnd -= countRate[i];
            }
            return 3;
        }

        public static bool Load(string res)
        {
            totalRate = 0;
            listRate = new List<int>();

            listRate.Add(20);
            listRate.Add(27);
            listRate.Add(27);
            listRate.Add(27);

            foreach (int i in listRate)
            {
                totalRate += i;
            }

            countRateTotal = 0;
            foreach (int i in countRate)
            {
                countRateTotal += i;
            }

            soulstoneOfDay = new Dictionary<DateTime, List<int>>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Looks up dt.Date, matching the midnight dates that ParseInfo stores. A roll of 0 to 19
        /// returns position 0 as an item with count 1, 20 to 46 uses position 1, and so on.
        /// Positions 1 to 3 are keys into HeroInfo.table, so a day's list needs at least four
        /// values.
        /// </summary>
        public static ItemData GetRandomSoul(DateTime dt)
        {
            ItemData soul = new ItemData();
            soul.itemId = 0;
            soul.count = 1;
            if (!soulstoneOfDay.ContainsKey(dt.Date))
                return null;

            List<int> soulVal = soulstoneOfDay[dt.Date];
            int rnd = Timer.rand.Next(totalRate);

            for (int i = 0; i < listRate.Count; i++)
            {
                if (rnd < listRate[i])
                {
                    if (i == 0)
                    {
                        soul.itemId = soulVal[i]; // 金币或经验
                        soul.count = 1;
                    }
                    else
                    {
                        soul.itemId = HeroInfo.table[soulVal[i]].soulStoneId;
                        soul.count = GetRandomCnt();
                    }
                    return soul;
                }
                rnd -= listRate[i];
            }
            return null;
        }

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            if (fields.Length <= 0)
                return;

            int i = 0;
            i++;//第一列文档分类，无需key值
            int day = System.Convert.ToInt32(fields[i++]);
            // day is read as year*10000 + month*100 + day of month and split apart by division and
            // remainder.
            DateTime dt = new DateTime(day / 10000, day / 100 % 100, day % 100);

            List<int> list = new List<int>();
            // Add throws if the same date appears twice.
            soulstoneOfDay.Add(dt, list);

            for (; i < fields.Length; i++)
            {
                int tmp = System.Convert.ToInt32(fields[i]);
                // Position 0 is kept as read; every later id is replaced by its ItemInfo
                // productItemId, which GetRandomSoul then looks up in HeroInfo.table.
                if (list.Count > 0)//不是金币或经验
                {
                    tmp = ItemInfo.table[tmp].productItemId;
                }
                list.Add(tmp);
            }
        }
    }
}

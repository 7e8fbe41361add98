/*
 * Two weighted draw tables for treasure rewards. TreasureDisc rows, keyed by discType, carry a
 * weight for choosing the disc and two alternative lists of five item counts, each with its own
 * sub-weight. GetRandomDisc picks a disc by weight and reports its discType as the quality, while
 * GetRandomItemByQuality skips that step for a known quality. TreasureItemConf groups item rows by
 * quality and then level, with summed weights per bucket, and GetTreasureItem draws one item from
 * a bucket. Both Load methods swap in fresh tables only after the resource text is found.
 */
using System;
using System.Collections.Generic;
using mmo;
 

namespace FenvaLia
{
    public class TreasureDisc
    {
        public int discType;
        public int rate;
        public List<int> itemCountByQuality1 = new List<int>();
        public int subRate1;
        public List<int> itemCountByQuality2 = new List<int>();
        public int subRate2;


        /// <summary>
        /// Sum of the rate of every parsed row; it is the upper bound for the disc roll.
        /// </summary>
        public static int totalRate = 0;
        public static Dictionary<int, TreasureDisc> table = new Dictionary<int, TreasureDisc>();

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            var info = new TreasureDisc();
            info.discType = Convert.ToInt32(fields[pos++]);
            info.rate = Convert.ToInt32(fields[pos++]);
            TreasureDisc.totalRate += info.rate;

            // Row layout: discType, rate, subRate1, five counts, subRate2, five counts, twelve
            // columns in all.
            info.subRate1 = Convert.ToInt32(fields[pos++]);
            for (int i = 0; i < 5; ++i)
            {
                info.itemCountByQuality1.Add(Convert.ToInt32(fields[pos++]));
            }
            info.subRate2 = Convert.ToInt32(fields[pos++]);
            for (int i = 0; i < 5; ++i)
            {
                info.itemCountByQuality2.Add(Convert.ToInt32(fields[pos++]));
            }
            TreasureDisc.table.Add(info.discType, info);
        }
        public static bool Load(string res)
        {
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            // Tables are reset only once content is available, so a missing resource leaves the
            // previous data and total in place.
            TreasureDisc.table = new Dictionary<int, TreasureDisc>();
            TreasureDisc.totalRate = 0;
            return TableReader.Parse(content, ParseInfo) > 0;
        }

        /// <summary>
        /// quality is written only when a disc is found; on a null return it keeps the caller's
        /// value.
        /// </summary>
        public static List<int> GetRandomDisc(ref int quality)
        {
            int rate = Timer.rand.Next(totalRate);
            TreasureDisc disc = null;
            foreach (TreasureDisc treasureDisc in table.Values)
            {
                if (rate < treasureDisc.rate)
                {
                    disc = treasureDisc;
                    break;
                }
                rate -= treasureDisc.rate;
            }
            if (disc == null)
            {
                return null;
            }
            quality = disc.discType;
            // The second roll chooses between the two lists. With subRate1 3 and subRate2 1 the
            // roll bound is 4, so a roll of 2 returns the first list and a roll of 3 the second.
            int subRate = Timer.rand.Next(disc.subRate1 + disc.subRate2);
            if (subRate < disc.subRate1)
            {
                // The stored list itself is returned, so changes made by the caller alter the
                // table.
                return disc.itemCountByQuality1;
            }
            else
            {
                return disc.itemCountByQuality2;
            }
        }

        public static List<int> GetRandomItemByQuality(int quality)
        {
            if(!table.ContainsKey(quality))
            {
                return null;
            }

            var treasureDisc = table[quality];
            int subRate = Timer.rand.Next(treasureDisc.subRate1 + treasureDisc.subRate2);
            if (subRate < treasureDisc.subRate1)
            {
                return treasureDisc.itemCountByQuality1;
            }
            else
            {
                return treasureDisc.itemCountByQuality2;
            }
        }
        
    }

    public class TreasureItemConf
    {
        public ItemData item = new ItemData();
        public int quality;
        public int level;
        public int rate;


        // 首先按品级分类 ，  然后在按等级再次分类，
        public static Dictionary<int, Dictionary<int,List<TreasureItemConf>>> table = new Dictionary<int, Dictionary<int, List<TreasureItemConf>>>();
        // 计算出同品级同等级的总权重 ，方便后面做随机
        public static Dictionary<int, Dictionary<int, int>> tableRate = new Dictionary<int, Dictionary<int, int>>();

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            var info = new TreasureItemConf();
            info.quality = Convert.ToInt32(fields[pos++]);
            info.level = Convert.ToInt32(fields[pos++]);
            info.rate = Convert.ToInt32(fields[pos++]);
            info.item.itemId = Convert.ToInt32(fields[pos++]);
            info.item.count = Convert.ToInt32(fields[pos++]);


            if (!table.ContainsKey(info.quality))
            {
                table.Add(info.quality, new Dictionary<int, List<TreasureItemConf>>());
            }
            if (!table[info.quality].ContainsKey(info.level))
            {
                table[info.quality].Add(info.level, new List<TreasureItemConf>());
            }
            // Rows are appended to their quality and level bucket in parse order; tableRate below
            // keeps the matching weight sum.
            table[info.quality][info.level].Add(info);


            if (!tableRate.ContainsKey(info.quality))
            {
                tableRate.Add(info.quality, new Dictionary<int, int>());
            }
            if (!tableRate[info.quality].ContainsKey(info.level))
            {
                tableRate[info.quality].Add(info.level, 0);
            }

            tableRate[info.quality][info.level] += info.rate;
            
        }
        public static bool Load(string res)
        {
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            // Uses the same reset-after-content rule as TreasureDisc.Load.
            table = new Dictionary<int, Dictionary<int,List<TreasureItemConf>>>();
            tableRate = new Dictionary<int, Dictionary<int, int>>();

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        public static ItemData GetTreasureItem(int quality,int userLevel)
        {
            // The bucket looked up is always level 1.
            int level = 1;

            if (!table.ContainsKey(quality) || !tableRate.ContainsKey(quality))
            {
                return null;
            }

            if (!table[quality].ContainsKey(level) || !tableRate[quality].ContainsKey(level))
            {
                return null;
            }

            // Uses the same weighted walk as the disc draw. The returned ItemData is the table's
            // own instance, and null comes back when the quality or its level-1 bucket is missing.
            int rate = Timer.rand.Next(tableRate[quality][level]);

            foreach (TreasureItemConf info in table[quality][level])
            {
                if (rate < info.rate)
                {
                    return info.item;
                }
                rate -= info.rate;
            }
            return null;
        }
    }
}

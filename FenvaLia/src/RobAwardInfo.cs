/*
 * Keeps a weighted table of loot awards and draws one while leaving out given ids. Load rebuilds
 * the table and sums all rates. GetRandomAward shrinks that sum by the excluded rates and walks
 * the rest.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class RobAwardInfo
    {
        public int index;
        public ItemData awardItem;
        public int minCount;
        public int maxCount;
        public int rate;
        /// <summary>
        /// Static and added to in ParseInfo; Load resets it before parsing, so loading again
        /// counts every rate once.
        /// </summary>
        static public int totalRate = 0;

        public static Dictionary<int, RobAwardInfo> table;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            RobAwardInfo robInfo = new RobAwardInfo();
            robInfo.awardItem = new ItemData();
            robInfo.index = System.Convert.ToInt32(fields[i++]);
            robInfo.awardItem.itemId = System.Convert.ToInt32(fields[i++]);
            robInfo.minCount = System.Convert.ToInt32(fields[i++]);
            robInfo.maxCount = System.Convert.ToInt32(fields[i++]);
            robInfo.rate = System.Convert.ToInt32(fields[i++]);

            totalRate += robInfo.rate;
            table.Add(robInfo.index, robInfo);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, RobAwardInfo>();
            totalRate = 0;

            string content = StaticData.LoadContent(res);

            if (content != null)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Example with rates 10, 20, 30 and the 20 excluded: the roll covers 40, and a roll of 15
        /// passes 10 (leaving 5), skips the excluded row and lands on 30. The returned object is
        /// the table's own entry, so each draw rewrites its awardItem.count.
        /// </summary>
        public static RobAwardInfo GetRandomAward(List<int> exceptIDs)
        {
            int rnd = totalRate;

            // 减去排除的概率
            foreach (int id in exceptIDs)
            {
                if (table.ContainsKey(id))
                {
                    rnd -= table[id].rate;
                }
            }

            rnd = Timer.rand.Next(rnd);
            foreach (RobAwardInfo info in table.Values)
            {
                if (exceptIDs.Contains(info.index))
                    continue;

                rnd -= info.rate;
                if (rnd < 0)
                {
                    info.awardItem.count = Timer.rand.Next(info.minCount, info.maxCount);
                    return info;
                }
            }
            return null;
        }
    }
}

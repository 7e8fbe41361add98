/*
 * Loads stage award rows grouped by step and draws one award per call. Load replaces the table,
 * and ParseInfo appends each row to the list for its step. GetFarAward maps a stage to its step,
 * keeps the rows whose levelLimit the level meets, and picks one of them by weight.
 */
using System;
using System.Collections.Generic;
using mmo;


namespace FenvaLia
{
    public class FarAwardInfo
    {
        public int index;
        public int step;
        public int itemId;
        public int minCount;
        public int maxCount;
        public int weight;
        public int levelLimit;

        /// <summary>
        /// Maps a step to its rows in file order; rows sharing a step are all kept.
        /// </summary>
        static Dictionary<int, List<FarAwardInfo>> table;

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            FarAwardInfo info = new FarAwardInfo();
            info.index = System.Convert.ToInt32(fields[i++]);
            info.step = System.Convert.ToInt32(fields[i++]);
            info.itemId = System.Convert.ToInt32(fields[i++]);
            info.minCount = System.Convert.ToInt32(fields[i++]);
            info.maxCount = System.Convert.ToInt32(fields[i++]);
            info.weight = System.Convert.ToInt32(fields[i++]);
            info.levelLimit = System.Convert.ToInt32(fields[i++]);

            if (table.ContainsKey(info.step))
            {
                table[info.step].Add(info);
            }
            else
            {
                List<FarAwardInfo> list = new List<FarAwardInfo>();
                list.Add(info);
                table.Add(info.step, list);
            }
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, List<FarAwardInfo>>();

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

        public static ItemData GetFarAward(int farStage, int level)
        {
            ItemData ret = new ItemData();

            // Five stages share a step: stages 1 to 5 give step 1 and 6 to 10 give step 2; stage
            // 12 gives (11 / 5) + 1 = 2.
            int step = (farStage - 1) / 5 + 1;

            if (table.ContainsKey(step))
            {
                int totalWeight = 0;

                List<FarAwardInfo> list = new List<FarAwardInfo>();

                foreach (FarAwardInfo info in table[step])
                {
                    if (info.levelLimit <= level)
                    {
                        totalWeight += info.weight;
                        list.Add(info);
                    }
                }

                // Subtracts before testing. With weights 5 and 15 and a roll of 7, the first row
                // leaves 2 and the second leaves -13, so the second row is picked. A step missing
                // from the table returns the ItemData as constructed.
                int rnd = Timer.rand.Next(totalWeight);
                foreach (FarAwardInfo info in list)
                {
                    rnd -= info.weight;
                    if (rnd < 0)
                    {
                        ret.itemId = info.itemId;
                        ret.count = Timer.rand.Next(info.minCount, info.maxCount);
                        break;
                    }
                }
            }

            return ret;
        }
    }
}

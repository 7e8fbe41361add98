/*
 * Loads tutorial rewards grouped by level. Each row adds one item to its level's entry. Load
 * replaces the table, and ParseInfo merges rows that share a level.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class TutorialRewardInfo
    {
        public int level;
        public List<ItemData> items = new List<ItemData>();

        public static Dictionary<int, TutorialRewardInfo> table;

        public static bool Load(string res)
        {
            table = new Dictionary<int, TutorialRewardInfo>();
            string content = StaticData.LoadContent(res);

            if (content == null)
                return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }

        private static void ParseInfo(int line, string[] fields)
        {
            if (line == 0) return;
            int idx = 0;
            TutorialRewardInfo info = new TutorialRewardInfo();
            info.level = Convert.ToInt32(fields[idx++]);

            ItemData reward = new ItemData();
            reward.itemId = Convert.ToInt32(fields[idx++]);
            reward.count = Convert.ToInt32(fields[idx++]);
            // Only the first row for a level creates the entry; later rows for that level append
            // to it, so two rows for level 3 give one entry with two items.
            if (!table.ContainsKey(info.level))
            {
                table.Add(info.level,info);
            }
            info = table[info.level];
            // Unlike the other reward tables, an item id of 0 is kept here.
            info.items.Add(reward);
        }
    }
}

/*
 * Loads level-up rewards keyed by level, and finds a level the player has reached but not yet
 * claimed. Load replaces the table, and ParseInfo reads one level followed by five item pairs per
 * row.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class LevelRewardInfo
    {
        public int level;
        public List<ItemData> awardItems = new List<ItemData>();

        public static Dictionary<int, LevelRewardInfo> table;
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            LevelRewardInfo info = new LevelRewardInfo();
            int idx = 0;
            info.level = Convert.ToInt32(fields[idx++]);
            // Exactly five pairs are read, so each row needs 11 fields; pairs with an item id of 0
            // or less are dropped.
            for (int i = 0; i < 5; ++i)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[idx++]);
                item.count = Convert.ToInt32(fields[idx++]);
                if (item.itemId > 0)
                {
                    info.awardItems.Add(item);
                }
            }
            // Dictionary.Add throws on a repeated level.
            table.Add(info.level, info);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, LevelRewardInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null) return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }

        /// <summary>
        /// Returns the first level in dictionary enumeration order that lies above curRewardLevel
        /// and at or below curLevel, and 0 if none does. For example, with levels 10, 20 and 30,
        /// curLevel 25 and curRewardLevel 10, the result is 20.
        /// </summary>
        public static int GetNextLevelReward(int curLevel, int curRewardLevel)
        {
            foreach (int level in table.Keys)
            {
                if (level > curRewardLevel && level <= curLevel )
                {
                    return level;
                }
            }
            return 0;
        }
    }
}

/*
 * Loads login rewards keyed by day count; each row holds the day followed by item id and count
 * pairs. Load replaces the table, and its result is true only when the parse count is positive.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class LoginRewardInfo
    {
        public int days;
        public List<ItemData> rewards = new List<ItemData>();

        public static Dictionary<int, LoginRewardInfo> table;
        private static void ParseInfo(int line, string[] fields)
        {
            if (line == 0) return;
            int idx = 0;
            LoginRewardInfo info = new LoginRewardInfo();
            info.days = Convert.ToInt32(fields[idx++]);
            // A row of 5 fields gives 2 pairs; pairs with an item id of 0 or less are left out.
            for (int i = 0; i < fields.Length / 2; i++)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[idx++]);
                item.count = Convert.ToInt32(fields[idx++]);
                if (item.itemId > 0)
                    info.rewards.Add(item);
            }
            // Dictionary.Add throws on a repeated day count.
            table.Add(info.days, info);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, LoginRewardInfo>();
            string content = StaticData.LoadContent(res);

            if (content == null)
                return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }
    }
}

/*
 * Loads the charge table from a static resource into per-platform lists and answers lookups by
 * platform and by charge id. Load resets the shared dictionary, reads the content, and passes each
 * row to ParseInfo through TableReader.Parse. It then sorts every list. Each row names its
 * platforms in its last column, comma separated, and the one ChargeInfo object built for that row
 * is added to the list of each platform it names. GetListForPlatform and GetChargeInfoById read
 * the dictionary that Load builds, so Load must run first.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class ChargeInfo
    {
        public int chargeId;
        public int rmb;
        public int gem;
        public int gemEx;
        public string desc;
        public string title;
        public string icon;
        public bool comment;
        public bool buyOnce;
        public int prevChargeId;
        /// <summary>
        /// Keyed by platform string and rebuilt on every Load. One ChargeInfo can appear in several
        /// lists.
        /// </summary>
        private static Dictionary<string, List<ChargeInfo>> platform2table;

        /// <summary>
        /// An unknown platform falls back to the "pelbefen" list. That key must exist and Load must
        /// have run, or the lookup throws.
        /// </summary>
        public static List<ChargeInfo> GetListForPlatform(string platform)
        {
            if (platform2table.ContainsKey(platform))
                return platform2table[platform];
            return platform2table["pelbefen"];
        }

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            // The row with index 0 is never read as data.
            if (0 == lineIdx)
                return;

            int idx = 0;
            ChargeInfo info = new ChargeInfo();
            info.chargeId = Convert.ToInt32(fields[idx++]);
            info.rmb = Convert.ToInt32(fields[idx++]);
            info.gem = Convert.ToInt32(fields[idx++]);
            info.gemEx = Convert.ToInt32(fields[idx++]);
            info.title = fields[idx++];
            info.desc = fields[idx++];
            info.icon = fields[idx++];  // 图标
            info.comment = 0 != Convert.ToInt32(fields[idx++]);   // 热门
            info.buyOnce = 0 != Convert.ToInt32(fields[idx++]);   // buy once
            info.prevChargeId = Convert.ToInt32(fields[idx++]);
            // Eleven columns are read in this fixed order. The last column is split on commas with
            // no trimming, so "a,b" adds the same object to lists "a" and "b", and a space would
            // become part of a key.
            string plats = fields[idx++];
            string[] parr = plats.Split(',');
            foreach (string item in parr)
            {
                if (!platform2table.ContainsKey(item))
                    platform2table.Add(item, new List<ChargeInfo>());
                platform2table[item].Add(info);
            }
        }

        public static bool Load(string res)
        {
            platform2table = new Dictionary<string, List<ChargeInfo>>();
            string val = StaticData.LoadContent(res);
            if (null == val)
                return false;

            // The result is true only when Parse reports more than zero. The lists are sorted
            // whether or not that holds.
            bool success = TableReader.Parse(val, ParseInfo) > 0;
            foreach (List<ChargeInfo> item in platform2table.Values)
            {
                SortTable(item);
            }
            return success;
        }

        /// <summary>
        /// Linear search of the platform's list, or of the fallback list. Returns null when the id
        /// is not found.
        /// </summary>
        public static ChargeInfo GetChargeInfoById(int chargeId, string plat)
        {
            List<ChargeInfo> lst = GetListForPlatform(plat);
            foreach (ChargeInfo item in lst)
            {
                if (item.chargeId == chargeId)
                    return item;
            }
            return null;
        }

        private static void SortTable(List<ChargeInfo> tab)
        {
            // Entries flagged comment come first, and ties are broken by ascending chargeId. For
            // example, (id 5, comment) sorts before (id 2, no comment), and among unflagged
            // entries id 2 sorts before id 5.
            tab.Sort(delegate(ChargeInfo left, ChargeInfo right)
            {
                if (left.comment && !right.comment)
                    return -1;
                if (!left.comment && right.comment)
                    return 1;
                if (left.chargeId < right.chargeId)
                    return -1;
                return 1;
            });
        }
    }
}

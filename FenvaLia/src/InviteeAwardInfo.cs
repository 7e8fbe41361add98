/*
 * Reads award rows from a text resource into a static table keyed by infoId. Each row holds a
 * condition, line, maximum times, one award item and a description.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class InviteeAwardInfo
    {
        public int infoId;
        public int condition;
        public int line;
        public int maxTimes;
        public ItemData awardItem = new ItemData();
        public string desc;

        public static Dictionary<int, InviteeAwardInfo> table;
        /// <summary>
        /// table is replaced before loading, so a missing resource leaves it empty; returns true
        /// only if Parse reports more than zero.
        /// </summary>
        public static bool Load(string res)
        {
            table = new Dictionary<int, InviteeAwardInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            InviteeAwardInfo conf = new InviteeAwardInfo();
            conf.infoId = Convert.ToInt32(fields[pos++]);
            conf.condition = Convert.ToInt32(fields[pos++]);
            conf.line = Convert.ToInt32(fields[pos++]);
            conf.maxTimes = Convert.ToInt32(fields[pos++]);
            // The award item takes two consecutive columns, id then count.
            conf.awardItem.itemId = Convert.ToInt32(fields[pos++]);
            conf.awardItem.count = Convert.ToInt32(fields[pos++]);
            conf.desc = fields[pos++];

            // A repeated infoId makes Dictionary.Add throw.
            table.Add(conf.infoId, conf);
        }
    }
}

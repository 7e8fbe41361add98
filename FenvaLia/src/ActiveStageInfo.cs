/*
 * Loads stage schedule rows into a static table keyed by id, groups rows by type, and decides
 * whether a row is open on a given date. Load must run first, since the lookups and IsOpenTime all
 * read table.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class ActiveStageInfo
    {
        public int id;
        public int type;
        public List<int> openDays = new List<int>();
        public string name;
        public string picName;
        public List<int> stageIds = new List<int>();

        public static Dictionary<int, ActiveStageInfo> table;

        /// <summary>
        /// table is replaced even when the resource is missing, and that case returns false;
        /// otherwise success means Parse returned a count above zero.
        /// </summary>
        public static bool Load(string res)
        {
            table = new Dictionary<int, ActiveStageInfo>();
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
            ActiveStageInfo conf = new ActiveStageInfo();
            conf.id = Convert.ToInt32(fields[pos++]);
            conf.type = Convert.ToInt32(fields[pos++]);
            conf.name = fields[pos++];
            // Days may be separated by ASCII or full-width commas and semicolons; empty pieces are
            // skipped.
            foreach (string str in fields[pos++].Split(",，;；".ToCharArray()))
            {
                if (str.Length > 0)
                {
                    int day = Convert.ToInt32(str);
                    conf.openDays.Add(day);
                }
            }
            conf.picName = fields[pos++];
            // Exactly six stage id columns follow the picture name. A repeated id then makes
            // Dictionary.Add throw.
            for (int i = 0; i < 6; ++i)
            {
                conf.stageIds.Add(Convert.ToInt32(fields[pos++]));
            }

            table.Add(conf.id, conf);
        }
        public static List<ActiveStageInfo> GetConfigGroup(int type)
        {
            List<ActiveStageInfo> group = new List<ActiveStageInfo>();
            foreach (ActiveStageInfo info in table.Values)
            {
                if (info.type == (int)type)
                {
                    group.Add(info);
                }
            }
            return group;
        }
        public static ActiveStageInfo GetConfig(int type, int index)
        {
            List<ActiveStageInfo> group = new List<ActiveStageInfo>();
            foreach (ActiveStageInfo info in table.Values)
            {
                if (info.type == type)
                {
                    group.Add(info);
                }
            }
            // index counts only rows of this type, in dictionary enumeration order; an index past
            // the end gives null.
            if (index < group.Count)
            {
                return group[index];
            }
            return null;
        }

        public bool IsOpenTime(DateTime time)
        {
                if (type == 3)
                {
                    // Type 3 rotates over the type-3 rows: whole days since
                    // Timer.ToGameDateTime(0), modulo their count, plus one. With 10 days and 3
                    // rows, 10 % 3 = 1, so day 2 is checked.
                    int now_group_id = (time - Timer.ToGameDateTime(0)).Days % GetConfigGroup(type).Count;
                    now_group_id++;
                    return openDays.Contains(now_group_id);
                }
                else
                {
                    // Other types match DayOfWeek, which runs from 0 for Sunday to 6 for Saturday.
                    return openDays.Contains((int)time.DayOfWeek);
                }
        }
    }
}

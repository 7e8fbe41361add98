/*
 * Loads a level-race activity table keyed by serial and tells whether enough users have reached
 * the goal. Each row overwrites targetLevel and endCnt, so the last row for a serial wins, and
 * appends its items. reachUsers is static, shared by every instance, and Load does not clear it.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class ActivityLevelRush : Period
    {
        public static ActivityLevelRush current = null;
        public static Dictionary<int, ActivityLevelRush> serial2activity = new Dictionary<int, ActivityLevelRush>(); //序列到对象的映射
        public int targetLevel;
        public int endCnt;
        public List<ItemData> items = new List<ItemData>();
        public static List<int> reachUsers = new List<int>();
        private static void ParseInfo(int lineIdx, string[] fields)
		{
			// 跳过表头
			if (lineIdx == 0)
				return;
			
			// Row layout is serial, target level, end count, then five (itemId, count) pairs;
			// pairs with id <= 0 are dropped.
			int ptr = 0;
			int seri = Convert.ToInt32(fields[ptr++]);
			if (!serial2activity.ContainsKey(seri))
				serial2activity.Add(seri, new ActivityLevelRush());

			serial2activity[seri].targetLevel = Convert.ToInt32(fields[ptr++]);
			serial2activity[seri].endCnt = Convert.ToInt32(fields[ptr++]);

			for(int i = 0; i < 5; ++i)
			{
				ItemData item = new ItemData();
				item.itemId = Convert.ToInt32(fields[ptr++]);
				item.count = Convert.ToInt32(fields[ptr++]);
				if (item.itemId > 0)
				{
					serial2activity[seri].items.Add(item);	
				}
			}
		}
		
		public static bool Load(string res)
		{
			string raw = StaticData.LoadContent(res);
			if(raw == null)
				return false;
				
			serial2activity = new Dictionary<int, ActivityLevelRush>();
			current = null;
			int lines = TableReader.Parse(raw, ParseInfo);
			return lines > 0;
		}

        /// <summary>
        /// Compares the shared reachUsers count with this instance's endCnt; with endCnt 0 it is
        /// true even before any user reaches the level.
        /// </summary>
        public bool ReachGoal()
        {
            return reachUsers.Count >= endCnt;
        }

        public List<ItemData> GetGiftItems()
        {
            return items;
        }
    }
}

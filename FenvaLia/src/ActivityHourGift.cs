/*
 * Loads an hourly gift table into one activity object per serial, each holding a flat item list.
 * Load resets the static map and current, then TableReader.Parse feeds each row to ParseInfo, and
 * rows with the same serial append to one list.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    //整点礼包
    public class ActivityHourGift : Period
    {
        public static ActivityHourGift current = null;
        public List<ItemData> items = new List<ItemData>();
        public static Dictionary<int, ActivityHourGift> serial2activity = new Dictionary<int, ActivityHourGift>(); //序列到对象的映射

        private static void ParseInfo(int lineIdx, string[] fields)
		{
			// 跳过表头
			if (lineIdx == 0)
				return;
			
			// Row layout is serial then five (itemId, count) pairs.
			int ptr = 0;
			int seri = Convert.ToInt32(fields[ptr++]);
			if (!serial2activity.ContainsKey(seri))
				serial2activity.Add(seri, new ActivityHourGift());

			for(int i = 0; i < 5; ++i)
			{
				ItemData item = new ItemData();
				item.itemId = Convert.ToInt32(fields[ptr++]);
				item.count = Convert.ToInt32(fields[ptr++]);
				// Only the id is checked here, so a positive id with a zero count is still kept.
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
				
			serial2activity = new Dictionary<int, ActivityHourGift>();
			current = null;
			int lines = TableReader.Parse(raw, ParseInfo);
			return lines > 0;
		}

        /// <summary>
        /// Returns the live list, so changes made through it alter the activity itself.
        /// </summary>
        public List<ItemData> GetGiftItems()
        {
            return items;
        }
    }
}

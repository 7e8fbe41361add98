/*
 * Models an online-time gift activity: each serial owns a table of indexed gift steps, each with a
 * seconds value and up to five items. Load resets the static map and current, and
 * TableReader.Parse calls ParseInfo per row, so each row becomes one OnlineGiftItem stored under
 * its index. OnlineGiftItem packs and restores one step, and the activity wraps those steps with a
 * count after the Period base data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mmo;

namespace FenvaLia
{
    public class OnlineGiftItem
    {
        public int index;
        public int seconds;
        public List<ItemData> items = new List<ItemData>();
        /// <summary>
        /// Layout is index, seconds, item count, then each item; RestoreFrom reads the same order.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(index);
            bw.Write(seconds);
            bw.Write(items.Count);
            foreach (var item in items)
            {
                item.PackTo(bw);
            }
        }

        /// <summary>
        /// Items are appended, so restoring into a non-empty step keeps its old items.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            index = br.ReadInt32();
            seconds = br.ReadInt32();
            var cnt = br.ReadInt32();
            for (var i = 0; i < cnt; i++)
            {
                var item = new ItemData();
                item.RestoreFrom(br);
                items.Add(item);
            }
        }
    }
    //在线礼包
    public class ActivityOnlineGift : Period
    {
        public static ActivityOnlineGift current = null;
        public static Dictionary<int, ActivityOnlineGift> serial2activity = new Dictionary<int, ActivityOnlineGift>(); //序列到对象的映射
        public Dictionary<int, OnlineGiftItem> itemTable = new Dictionary<int, OnlineGiftItem>();
        private static void ParseInfo(int lineIdx, string[] fields)
		{
			// 跳过表头
			if (lineIdx == 0)
				return;
			
			// Row layout is serial, index, seconds, then five (itemId, count) pairs; slots with id
			// <= 0 are skipped.
			int ptr = 0;
			int seri = Convert.ToInt32(fields[ptr++]);
			if (!serial2activity.ContainsKey(seri))
				serial2activity.Add(seri, new ActivityOnlineGift());

			var item = new OnlineGiftItem();
            item.index = Convert.ToInt32(fields[ptr++]);
            item.seconds = Convert.ToInt32(fields[ptr++]);
			for(int i = 0; i < 5; ++i)
			{
				ItemData itemData = new ItemData();
				itemData.itemId = Convert.ToInt32(fields[ptr++]);
				itemData.count = Convert.ToInt32(fields[ptr++]);
				if (itemData.itemId > 0)
				{
                    item.items.Add(itemData);	
				}
			}
            // Two rows of the same serial with the same index make Add throw.
            serial2activity[seri].itemTable.Add(item.index, item);
		}
		
		public static bool Load(string res)
		{
			string raw = StaticData.LoadContent(res);
			if(raw == null)
				return false;
				
			serial2activity = new Dictionary<int, ActivityOnlineGift>();
			current = null;
			int lines = TableReader.Parse(raw, ParseInfo);
			return lines > 0;
		}

        /// <summary>
        /// An unknown index yields null rather than an exception.
        /// </summary>
        public OnlineGiftItem GetOnlineGiftItem(int index)
        {
            if (itemTable.ContainsKey(index))
            {
                return itemTable[index];
            }
            return null;
        }

        public override void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);
			bw.Write(itemTable.Count);
			foreach(var item in itemTable.Values)
			{
				item.PackTo(bw);
			}
		}
		
		public override void RestoreFrom(BinaryReader br)
		{
			base.RestoreFrom (br);
			
			int cnt = br.ReadInt32();
			for (int i = 0; i < cnt; i++)
			{
				var item = new OnlineGiftItem();
				item.RestoreFrom(br);
                // Each step's own index becomes its key, so a repeated index in the stream throws.
                itemTable.Add(item.index, item);
			}
		}
    }
}

/*
 * Loads a VIP gift-card table: per serial, each VIP level maps to an item list and a price, kept
 * in two dictionaries with the same keys. Load resets the map and current, and TableReader.Parse
 * calls ParseInfo per row. PackTo writes, for each level, the level, price, item count and items,
 * and RestoreFrom reads them back into both dictionaries in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mmo;

namespace FenvaLia
{
	//Vip礼包卡
	public class ActivityVipGift : Period
	{
		public static ActivityVipGift current = null;
		public static Dictionary<int, ActivityVipGift> serial2activity = new Dictionary<int, ActivityVipGift>();//序列到对象的映射
		public Dictionary<int, List<ItemData>> vipGifts = new Dictionary<int, List<ItemData>>();//V级到列表MAP<VIP等级，道具信息>
		public Dictionary<int, int> vipGiftPrice = new Dictionary<int, int>();//价格

		private static void ParseInfo(int lineIdx, string[] fields)
		{
			// 跳过表头
			if (lineIdx == 0)
				return;
			
			// Row layout is serial, VIP level, price, then six (itemId, count) pairs, fifteen
			// columns in all.
			int ptr = 0;
			int seri = Convert.ToInt32(fields[ptr++]);
			if (!serial2activity.ContainsKey(seri))
				serial2activity.Add(seri, new ActivityVipGift());

			int vipLv = Convert.ToInt32(fields[ptr++]);
			int viplvPrice = Convert.ToInt32(fields[ptr++]);
			
			List<ItemData> items = new List<ItemData>();
			for(int i = 0; i < 6; ++i)
			{
				ItemData item = new ItemData();
				item.itemId = Convert.ToInt32(fields[ptr++]);
				item.count = Convert.ToInt32(fields[ptr++]);
				// A slot needs a positive id and count to be kept.
				if (item.itemId > 0 && item.count > 0)
				{
					items.Add(item);	
				}
			}
			// Each VIP level is one row, so a repeated level within a serial makes Add throw here.
			serial2activity[seri].vipGifts.Add(vipLv, items);//道具信息
            serial2activity[seri].vipGiftPrice.Add(vipLv, viplvPrice);

		}
		
		public static bool Load(string res)
		{
			// The map is replaced before the null check, so a failed load still empties it, while
			// current is reset only once content was found.
			serial2activity = new Dictionary<int, ActivityVipGift>();
			
			string raw = StaticData.LoadContent(res);
			if(raw == null)
				return false;
				
			serial2activity.Clear();
			current = null;
			int lines = TableReader.Parse(raw, ParseInfo);
			return lines > 0;
		}
		
		public override void PackTo(BinaryWriter bw)
		{
			base.PackTo(bw);
			int cnt = vipGifts.Count;
			bw.Write(cnt);
			//遍历VIP礼包项.id
			//Dictionary<int,List<ItemData>>(vipLV, List<ItemData>)
			foreach(KeyValuePair<int,List<ItemData>> kp in vipGifts)
			{
				bw.Write(kp.Key);//vip等级
				// Price is looked up by the same key, which relies on vipGiftPrice having every
				// key of vipGifts, as ParseInfo and RestoreFrom both ensure.
				bw.Write(vipGiftPrice[kp.Key]);//价格
				bw.Write(vipGifts[kp.Key].Count);//列表个数
				foreach (ItemData item in kp.Value)
				{
					item.PackTo(bw);//道具信息
				}
			}
		}
		
		public override void RestoreFrom(BinaryReader br)
		{
			base.RestoreFrom (br);
			
			int cnt = br.ReadInt32();
			for (int i = 0; i < cnt; i++)
			{
				var vipLV = br.ReadInt32();
                var viplvPrice = br.ReadInt32();
                var itemsCnt = br.ReadInt32();
                var items = new List<ItemData>();
                for (int j = 0; j < itemsCnt; j++)
                {
                    var item = new ItemData();
                    item.RestoreFrom(br);
                    items.Add(item);
                }
                vipGifts.Add(vipLV, items);
                vipGiftPrice.Add(vipLV, viplvPrice);
			}
		}
	}
    
}

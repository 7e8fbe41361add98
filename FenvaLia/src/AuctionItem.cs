/*
 * Loads weighted auction item rows from a table resource into per-random-type lists, then draws
 * daily auction lots from them. Load resets the shared static tables and passes each parsed line
 * to ParseInfo, which groups rows by randType and sums their rates. GetRandomAuction reads both
 * dictionaries, so Load must run before it. Each drawn AuctionItemData carries a price range and a
 * time window, and is serialized field by field.
 */
namespace FenvaLia
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using mmo;

	// 拍卖道具类型信息 
	// 用于加载拍卖道具的批量配置
	public class AuctionItemInfo
	{
		public ItemData item = new ItemData();					// 物品信息
		public int price;						// 拍卖最小价格
		public int priceMax;					// 拍卖最大价格，可低于此价在拍卖
		public int randType;					// 随机类型，每次随机多少个，及品质
		public int rate;						// 概率
		/// <summary>
		/// Static and keyed by randType; it stays null until Load runs.
		/// </summary>
		public static Dictionary<int,List<AuctionItemInfo>> table = null;
		private static Dictionary<int, int> totalRate;	// 某种随机类型，概率之和
		// 加载配置数据
		public static bool Load(string res)
		{
			table = new Dictionary<int,List<AuctionItemInfo>>();
			totalRate = new Dictionary<int, int>();
			string content = StaticData.LoadContent(res);
			if (content == null) return false;
			// Returns false when the resource has no content; otherwise true only when
			// TableReader.Parse reports more than zero.
			return TableReader.Parse(content,ParseInfo) > 0;
		}
		private static void ParseInfo(int lineIdx, string[] fields)
		{
			// Row 0 is a header, and t starts past the first column, so the item id is read from
			// column 1.
			if (lineIdx == 0) return;
			int t = 0;
			++t;
			AuctionItemInfo item = new AuctionItemInfo();
			item.item.itemId = Convert.ToInt32(fields[t++]);
			item.item.count = Convert.ToInt32(fields[t++]);
			item.price = Convert.ToInt32(fields[t++]);
			item.priceMax = Convert.ToInt32(fields[t++]);
			item.randType = Convert.ToInt32(fields[t++]);
			item.rate = Convert.ToInt32(fields[t++]);
			// The type key is created even when the row's item id turns out to be unknown, so a
			// type can end up with an empty list and a total of 0.
			if (!table.ContainsKey(item.randType))
			{
				table.Add(item.randType, new List<AuctionItemInfo>());
				totalRate.Add(item.randType, 0);

			}
			if (ItemInfo.table.ContainsKey(item.item.itemId))
			{
				table[item.randType].Add(item);
				totalRate[item.randType] += item.rate;
			}
			else
			{
				Console.WriteLine("Auction Invalid item id {0}", item.item.itemId);
			}
		}

		public static List<AuctionItemData> GetRandomAuction(DateTime date)
		{
			List<AuctionItemData> ret = new List<AuctionItemData> ();
			foreach (KeyValuePair<int, List<AuctionItemInfo>> kv in table)
			{
				int randtype = kv.Key;
				List<AuctionItemInfo> info = kv.Value;
				// Two independent weighted draws are made per randType, so the same row can be
				// picked twice.
				for (int t = 0; t < 2; t += 1)
				{
					AuctionItemData tmp = new AuctionItemData ();
					// Weighted pick: with rates 30, 50, 20 (total 100) and curRate 65, the first
					// row fails (65 ≥ 30) and leaves 35, which is below 50, so the second row
					// wins.
					int curRate = Timer.rand.Next (totalRate [randtype]);
					for (int i = 0;i < info.Count; i++)
					{
						if (curRate < info [i].rate)
						{
							AuctionItemInfo tmpInfo = info [i];
							tmp.item = tmpInfo.item;
							tmp.priceMin = tmpInfo.price;
							tmp.priceMax = tmpInfo.priceMax;
							tmp.priceStep = StaticData.GetConstVal ("bid_price_step_min");
							tmp.state = 0;
							// The lot starts at the configured refresh hour on date's day and
							// lasts bid_item_duration hours, converted to seconds.
							tmp.timeBegin = Timer.ToTimestamp(new DateTime(date.Year,date.Month,date.Day, StaticData.GetConstVal("bid_item_refresh_hour"), 0, 0));
							tmp.timeEnd = tmp.timeBegin + StaticData.GetConstVal ("bid_item_duration") * 3600;
							ret.Add (tmp);
							break;
						}
						else
						{
							curRate -= info [i].rate;
						}
					}
				}
			}
			return ret;
		}
	}

	// 拍卖数据
	// 一定时间段刷新，拍卖结束，发送邮件通知获拍玩家
	public class AuctionItemData
	{
		public int auctionID;
		public ItemData item = new ItemData();					// 物品信息
		public int priceMin;					// 拍卖最小价格
		public int priceMax;					// 拍卖最大价格。
		public int priceStep = 100;					//加价梯度
		public int timeBegin;					// 拍卖开始时间
		public int timeEnd;						// 拍卖结束时间
		public int state;						// 状态，还未拍卖完成	
		public int bidPrice;					// 当前的价格
		public int bidder;						// 拍卖玩家
		// 序列化
		public void PackTo(BinaryWriter bw)
		{
			bw.Write(this.auctionID);
			item.PackTo(bw);
			bw.Write(this.priceMin);
			bw.Write(this.priceMax);
			bw.Write(this.timeBegin);
			bw.Write(this.timeEnd);
			bw.Write(this.state);
			bw.Write(this.bidPrice);
			bw.Write(this.bidder);
			bw.Write(this.priceStep);
		}
		// 从字节流还原
		public void RestoreFrom(BinaryReader br)
		{
			this.auctionID = br.ReadInt32();
			item.RestoreFrom(br);
			this.priceMin = br.ReadInt32();
			this.priceMax = br.ReadInt32();
			this.timeBegin = br.ReadInt32();
			this.timeEnd = br.ReadInt32();
			this.state = br.ReadInt32();
			this.bidPrice = br.ReadInt32();
			this.bidder = br.ReadInt32();
			this.priceStep = br.ReadInt32();
		}
		// 以防万一检查价格是否最小价格，再加价
		public int GetBidPrice()
		{
			// With priceMin 1000 and no bid yet (0), the next bid is 1000; after a bid of 1200
			// with step 100, it is 1300.
			if (this.bidPrice < this.priceMin) return this.priceMin;
			return this.bidPrice + this.priceStep;
		}

		public int GetRemainMinutes()
		{
			int dt = this.timeEnd - Timer.TimestampNow();
			if (dt < 0) dt = 0;
			// Negative time left is clamped to 0, and leftover seconds are truncated, so 119
			// seconds left gives 1 minute.
			return dt / 60;
		}

		public string GetRemainTimeStr()
		{
			int m = GetRemainMinutes();
			// 125 minutes formats as "02:05".
			return ((int)(m / 60)).ToString("D2") + ":" + (m % 60).ToString("D2");
		}
		
	}
}

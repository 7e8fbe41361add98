/*
 * Loads guild shop item tables and rolls a guild's daily stock from them. Each table row gives an
 * item, its price, a weight, a slot position and a guild level range. RefreshShopItems groups
 * eligible rows by position and makes one weighted pick per position, seeded by guild id plus day
 * of year. The picks go into a GuildShopData as parallel lists of item ids and remaining counts,
 * which PackTo and RestoreFrom serialize in pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mmo;
namespace FenvaLia
{
    #region GuildShopItemInfo
    public class GuildShopItemInfo
    {
        public int id;
        public ItemData item;
        public ItemData price;
        public int guildLvMin;
        public int guildLvMax;
        public int rate;
        public int posType;
        public int totalCount;
        public bool LevelInRange(int lv)
        {
            return lv >= guildLvMin && lv <= guildLvMax;
        }
    }

    public class GuildShopInfo
    {
        public Dictionary<int, GuildShopItemInfo> shopItems = new Dictionary<int, GuildShopItemInfo>();
        public static GuildShopInfo normal = new GuildShopInfo();
        public static GuildShopInfo good = new GuildShopInfo();

        /// <summary>
        /// Replaces the table before parsing; returns false when the resource has no content,
        /// otherwise whether Parse returned more than 0.
        /// </summary>
        public bool Load(string res)
        {
            shopItems = new Dictionary<int, GuildShopItemInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }

        private void ParseInfo(int lineIdx, string[] fields)
        {
            // Row 0 is the header.
            if(lineIdx == 0)
                return;

            int i = 0;
            GuildShopItemInfo info = new GuildShopItemInfo();
            info.id = Convert.ToInt32(fields[i++]);
            info.item = new ItemData();
            info.item.itemId = Convert.ToInt32(fields[i++]);
            // One column between the item id and the rate is skipped.
            i++;
            info.rate = Convert.ToInt32(fields[i++]);
            info.item.count = Convert.ToInt32(fields[i++]);
            info.price = new ItemData();
            info.price.itemId = Convert.ToInt32(fields[i++]);
            info.price.count = Convert.ToInt32(fields[i++]);
            info.posType = Convert.ToInt32(fields[i++]);
            info.guildLvMin = Convert.ToInt32(fields[i++]);
            info.guildLvMax = Convert.ToInt32(fields[i++]);
            info.totalCount = Convert.ToInt32(fields[i++]);

            shopItems.Add(info.id, info);
        }

        public void RefreshShopItems(GuildData guild, GuildShopData shop)
        {
            Dictionary<int, int> poses = new Dictionary<int, int>();
            foreach (GuildShopItemInfo info in shopItems.Values)
            {
                // Shop type 0 accepts every row regardless of guild level; other shops take only
                // rows whose level range covers the guild's level.
                if (info.LevelInRange(guild.guildLevel) || shop.shopType == 0)
                {
                    if(!poses.ContainsKey(info.posType))
                        poses.Add(info.posType, 0);
                    poses[info.posType] += info.rate;

                }
            }
            // The same guild on the same day of the year gets the same seed, so the generator is
            // started identically for that day.
            int seed = guild.guildId + Timer.GameNow().DayOfYear;
            MyRandom randomer = new MyRandom(seed);

            // One item is appended per position that has eligible rows.
            foreach(KeyValuePair<int, int> pair in poses)
            {
                // Weighted pick: with rates 30 and 70 at one position the total is 100; a draw of
                // 45 skips the first row (45 >= 30, leaving 15) and takes the second (15 < 70).
                int v = randomer.Next(pair.Value);
                int p = pair.Key;
                foreach(GuildShopItemInfo info in shopItems.Values)
                {
                    if (info.LevelInRange(guild.guildLevel) || shop.shopType == 0)
                    {
                        if (info.posType == p)
                        {
                            if (v < info.rate)
                            {
                                shop.goodsRemain.Add(info.totalCount);
                                shop.goodsId.Add(info.id);
                                break;
                            }
                            v -= info.rate;
                        }
                    }
                }
            }
        }
    }
    #endregion
    public class GuildShopData
    {
        public int discount = 10;
        public int shopType = 0;
        public List<int> goodsRemain = new List<int>();
        public List<int> goodsId = new List<int>();
        /// <summary>
        /// goodsId and goodsRemain must be the same length, because each pair is written together.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(shopType);
            bw.Write(discount);
            bw.Write(goodsId.Count);

            for (int i = 0; i < goodsId.Count; i++)
            {
                bw.Write(goodsId[i]);
                bw.Write(goodsRemain[i]);
            }
        }

        public void RestoreFrom(BinaryReader br)
        {
            shopType = br.ReadInt32();
            discount = br.ReadInt32();
            int count = br.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                int gd = br.ReadInt32();
                goodsId.Add(gd);
                int gr = br.ReadInt32();
                goodsRemain.Add(gr);
            }
        }
    }
  
}

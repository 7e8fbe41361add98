/*
 * Holds the weighted loot tables for boxes. Load clears the pools and parses a table into
 * BoxItemInfo rows. Each row goes into every VIP pool from its own vipLevel up, and also into a
 * separate guaranteed pool when rate2 is positive. GetRandomBox and GetRandomGoodBox draw by
 * cumulative weight and return a copy of the chosen row. PackTo and RestoreFrom write and read
 * that copy as six ints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mmo;


namespace FenvaLia
{
    public class BoxItemInfo
    {
        public int heroId;      // 英雄id
        public int level;       // 等级, 碎片时无效
        public int star;        // 星级, 碎片时无效
        public int rate;        // 权重
        public int idInTable;   // 在表中的id
        public int vipLevel;    // vip等级
        public int rate2;       // 权重, 该道具是否是保底
        public int count;       // 数量
        public int resultSerial = 0;

        public bool IsHero()
        {
            return ItemInfo.IsHero(heroId);
        }

        /// <summary>
        /// Copies field by field into this instance, so the draw methods can hand out a separate
        /// object that callers may change without touching the shared pool entry.
        /// </summary>
        public void Clone(BoxItemInfo info)
        {
            this.heroId = info.heroId;
            this.level = info.level;
            this.star = info.star;
            this.rate = info.rate;
            this.idInTable = info.idInTable;
            this.count = info.count;
            this.vipLevel = info.vipLevel;
            this.resultSerial = info.resultSerial;
        }

        /// <summary>
        /// Writes six Int32 values in a fixed order, and RestoreFrom must read them back in the
        /// same order; rate, vipLevel and rate2 are not written, so they keep their defaults after
        /// a restore.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(this.idInTable);
            bw.Write(this.heroId);
            bw.Write(this.level);
            bw.Write(this.star);
            bw.Write(this.count);
            bw.Write(this.resultSerial);
        }

        public void RestoreFrom(BinaryReader br)
        {
            this.idInTable = br.ReadInt32();
            this.heroId = br.ReadInt32();
            this.level = br.ReadInt32();
            this.star = br.ReadInt32();
            this.count = br.ReadInt32();
            this.resultSerial = br.ReadInt32();
        }
    }

    public class BoxPoolInfo
    {
        /// <summary>
        /// Static array of four slots; every slot is null until something assigns a BoxPoolInfo to
        /// it.
        /// </summary>
        public static BoxPoolInfo[] instances = new BoxPoolInfo[4];

        /// <summary>
        /// Sum of rate over boxPool[v] for each VIP level v, indexed 0 to VipInfo.MaxLevel, used as
        /// the roll range by GetRandomBox.
        /// </summary>
        private int[] totalBoxRates = new int[VipInfo.MaxLevel + 1];
        
        /// <summary>
        /// One list per VIP level: a row whose vipLevel is 3 sits in lists 3 through MaxLevel, so
        /// higher levels can draw everything lower levels can. A level that no row reaches keeps a
        /// null list.
        /// </summary>
        private List<BoxItemInfo>[] boxPool = new List<BoxItemInfo>[VipInfo.MaxLevel + 1];

        private int totalRateGood = 0;

        private List<BoxItemInfo> goodPool = new List<BoxItemInfo>();
		
        /// <summary>
        /// Load calls this first, so loading again rebuilds the pools instead of adding every row
        /// and rate a second time.
        /// </summary>
        private void Reset()
        {
            totalBoxRates = new int[VipInfo.MaxLevel + 1];
            boxPool = new List<BoxItemInfo>[VipInfo.MaxLevel + 1];
            totalRateGood = 0;
            goodPool = new List<BoxItemInfo>();
        }

        private void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;

            BoxItemInfo info = new BoxItemInfo();
            info.idInTable = System.Convert.ToInt32(fields[i++]);
            info.heroId = System.Convert.ToInt32(fields[i++]);
            info.level = System.Convert.ToInt32(fields[i++]);
            info.star = System.Convert.ToInt32(fields[i++]);
            info.rate = System.Convert.ToInt32(fields[i++]);
            i++;
			info.count = System.Convert.ToInt32(fields[i++]);
            info.vipLevel = System.Convert.ToInt32(fields[i++]);
            info.rate2 = System.Convert.ToInt32(fields[i++]);

            for (int j = info.vipLevel; j <= VipInfo.MaxLevel; j++)
            {
                if (boxPool[j] == null)
                {
                    boxPool[j] = new List<BoxItemInfo>();
                    this.totalBoxRates[j] = 0;
                }
                this.boxPool[j].Add(info);
                this.totalBoxRates[j] += info.rate;
            }

            // rate2 is a separate weight for the guaranteed pool; a value of zero or below keeps
            // the row out of goodPool and out of totalRateGood.
            if (info.rate2 > 0)
            {
                this.goodPool.Add(info);
                this.totalRateGood += info.rate2;
            }
        }

        public bool Load(string res)
        {
            this.Reset();

            string content = StaticData.LoadContent(res);

            if (content != null)
            {
                // ParseInfo is bound to this instance, so the rows land in this pool; a parse
                // result of zero or less is reported as failure.
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Walks the list subtracting each rate until the roll falls inside one. With rates 10, 30,
        /// 60 and a roll of 25: 25 is not below 10 and becomes 15, which is below 30, so the second
        /// entry is cloned. vip indexes the per-level arrays, and its list must exist.
        /// </summary>
        public BoxItemInfo GetRandomBox(int vip)
        {
            BoxItemInfo info = new BoxItemInfo();
            int rnd = Timer.rand.Next(totalBoxRates[vip]);
            foreach (BoxItemInfo itr in boxPool[vip])
            {
                if (rnd < itr.rate)
                {
                    info.Clone(itr);
                    return info;
                }

                rnd -= itr.rate;
            }

            return null;
        }

        /// <summary>
        /// Same cumulative walk as GetRandomBox, but over goodPool with rate2 weights, and shared
        /// by all VIP levels.
        /// </summary>
        public BoxItemInfo GetRandomGoodBox()
        {
            BoxItemInfo info = new BoxItemInfo();
            int rnd = Timer.rand.Next(this.totalRateGood);
            Console.WriteLine("GetRandomGoodBox rnd={0}, totalRateGood={1}", rnd, this.totalRateGood);
            foreach (BoxItemInfo itr in this.goodPool)
            {
                if (rnd < itr.rate2)
                {
                    info.Clone(itr);
                    return info;
                }
                rnd -= itr.rate2;
            }
            return null;
        }
    }

}

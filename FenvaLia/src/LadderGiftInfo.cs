/*
 * Holds rank-band gift rows and turns a rank into its reward. Load fills the list. GetGiftsCfg and
 * GetConfigInfo both scan it in file order and use the first band that covers the rank.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class LadderGiftInfo
    {
        /// <summary>
        /// Number of slots GetGiftsCfg fills: gem, gold, exp item and extra item.
        /// </summary>
        static public int maxItemSize = 4;

        public int id;
        public int minRank;
        public int maxRank;
        public int gem;
        public int gold;
        public int expItemId;
        public int expItemCount;
        public int ItemId;
        public int ItemCount;

        public static List<LadderGiftInfo> table;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            LadderGiftInfo lgInfo = new LadderGiftInfo();
            lgInfo.id              = System.Convert.ToInt32(fields[i ++]);
            lgInfo.minRank         = System.Convert.ToInt32(fields[i ++]);
            lgInfo.maxRank         = System.Convert.ToInt32(fields[i ++]);
            lgInfo.gem             = System.Convert.ToInt32(fields[i ++]);
            lgInfo.gold            = System.Convert.ToInt32(fields[i ++]);
            lgInfo.expItemId       = System.Convert.ToInt32(fields[i ++]);
            lgInfo.expItemCount    = System.Convert.ToInt32(fields[i ++]);
            lgInfo.ItemId          = System.Convert.ToInt32(fields[i ++]);
            lgInfo.ItemCount       = System.Convert.ToInt32(fields[i ++]);

            table.Add(lgInfo);
        }

        public static bool Load(string res)
        {
            table = new List<LadderGiftInfo>();

            string content = StaticData.LoadContent(res);

            if (content != null)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Returns four fresh ItemData slots, which stay as constructed if no band matches. A
        /// maxRank of 0 makes the band open-ended: with bands 1-1, 2-10 and 11-0, rank 500 takes
        /// the third.
        /// </summary>
        public static ItemData[] GetGiftsCfg(int rank)
        {
            ItemData[] itemDatas = new ItemData[LadderGiftInfo.maxItemSize];
			
			for(int j=0; j<LadderGiftInfo.maxItemSize;j++)
			{
				itemDatas[j] = new ItemData();
			}

            foreach(LadderGiftInfo cfg in table)
            {
                if (cfg.minRank <= rank && (cfg.maxRank >= rank || cfg.maxRank == 0))
                {
                    // Slots 0 and 1 use fixed item ids; their amounts come from the row's gem and
                    // gold columns.
                    itemDatas[0].itemId = 50003;
                    itemDatas[0].count = cfg.gem;


                    itemDatas[1].itemId = 50001;
                    itemDatas[1].count = cfg.gold;

                    itemDatas[2].itemId = cfg.expItemId;
                    itemDatas[2].count = cfg.expItemCount;

                    itemDatas[3].itemId = cfg.ItemId;
                    itemDatas[3].count = cfg.ItemCount;
                    break;
                }
            }

            return itemDatas;
        }

        

        /// <summary>
        /// Same band test as GetGiftsCfg, but returns the matching row itself, or null when no band
        /// covers the rank.
        /// </summary>
        public static LadderGiftInfo GetConfigInfo(int rank)
        {
            foreach (LadderGiftInfo cfg in table)
            {
                if (cfg.minRank <= rank && (cfg.maxRank >= rank || cfg.maxRank == 0))
                {
                    return cfg;
                }
            }
            return null;
        }
    }
}

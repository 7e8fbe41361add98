/*
 * Loads quality tiers from a table into a dictionary keyed by quality and records the highest
 * quality seen in MaxQuality. HeroInfo.GetHeroProp sums addAttr over these tiers, so this table
 * must be loaded before hero stats are computed.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    //品质信息
    public class HeroQualityInfo
    {
        public string qualityName;          //品质名称
        public int quality;                 //品质
        public int color;                   //颜色：灰C=0 绿C=1 蓝色=2 紫色=3
        public int plus;                    //加法次数
        public int unlockLevel;             //解锁所需等级
        public int needSoulStone;           //需要灵魂石进阶
        public int needItem1;               //需要材料1进阶
        public int needItem2;               //需要材料2进阶
        /// <summary>
        /// Flat bonus that HeroInfo.GetHeroProp adds to strength, intelligence, agility and stamina
        /// for this tier and every lower tier.
        /// </summary>
        public int addAttr;

        public static int MaxQuality = 0;   // 最大的品质
        public static Dictionary<int, HeroQualityInfo> table;

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            HeroQualityInfo qinfo = new HeroQualityInfo();
            int j = 0;
            qinfo.qualityName = fields[j++];
            qinfo.quality = Convert.ToInt32(fields[j++]);
            qinfo.color = Convert.ToInt32(fields[j++]);
            qinfo.plus = Convert.ToInt32(fields[j++]);
            qinfo.unlockLevel = Convert.ToInt32(fields[j++]);
            qinfo.needSoulStone = Convert.ToInt32(fields[j++]);
            qinfo.needItem1 = Convert.ToInt32(fields[j++]);
            qinfo.needItem2 = Convert.ToInt32(fields[j++]);
            qinfo.addAttr = Convert.ToInt32(fields[j++]);

            if (qinfo.quality > MaxQuality)
                MaxQuality = qinfo.quality;

            // A repeated quality makes Add throw ArgumentException.
            table.Add(qinfo.quality, qinfo);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, HeroQualityInfo>();
            // MaxQuality restarts at 0, so after loading it reflects only the new rows.
            MaxQuality = 0;
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            return mmo.TableReader.Parse(content, new mmo.LineParser(ParseInfo)) > 0;
        }

    }
}

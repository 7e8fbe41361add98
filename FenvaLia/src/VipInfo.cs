/*
 * Loads per-VIP-level limits from a table into a static array indexed by level and maps a charged
 * gem total to a VIP level. Load allocates the array before parsing, and ParseInfo writes each row
 * at its own level index. GetVipLevel reads the chargeGem thresholds of levels 1 through MaxLevel,
 * so those rows must be present after Load.
 */
using System;
using mmo;

namespace FenvaLia
{
    public class VipInfo
    {
        /// <summary>
        /// The table has MaxLevel + 1 slots, indices 0 through 15.
        /// </summary>
        public const int MaxLevel = 15;

        public int chargeGem;
        public int buyStrength;
        public int buyPvpTimes;
        public int buyRobTimes;
        public int buyGoldTimes;

        public int recvStrTimes;
        public int sendStrTimes;
        public int buyCasinoTimes;
        public int unlockQuickStage;

        public int unlockSoulBox;
        public int unlockQuickEnchant;
        public int resetStageTimes;
        public int orzTimes;
        public int farTimes;

        public int guildMoney;
        public int buyWorldBossTimes;

        public string privDesc;
        public int goblinRate;

        public int missionSlot;
        public int buySkillPointTimes;
        public int maxSkillPoint;

        // Table
        public static VipInfo[] table;
        /// <summary>
        /// Only the double quote is stripped, and only from the ends of privDesc.
        /// </summary>
        private static char[] trimChar = new char[] { '"' };

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int idx = 0;
            // 22 columns are read: the level followed by 21 values in fixed order. A level outside
            // 0 to 15 throws an index error on the table write.
            int vipLevel = Convert.ToInt32(fields[idx++]);
            VipInfo info = new VipInfo();
            info.chargeGem = Convert.ToInt32(fields[idx++]);
            info.buyStrength = Convert.ToInt32(fields[idx++]);
            info.buyPvpTimes = Convert.ToInt32(fields[idx++]);
            info.buyRobTimes = Convert.ToInt32(fields[idx++]);
            info.buyGoldTimes = Convert.ToInt32(fields[idx++]);

            info.recvStrTimes = Convert.ToInt32(fields[idx++]);
            info.sendStrTimes = Convert.ToInt32(fields[idx++]);
            info.buyCasinoTimes = Convert.ToInt32(fields[idx++]);
            info.unlockQuickStage = Convert.ToInt32(fields[idx++]);

            info.unlockSoulBox = Convert.ToInt32(fields[idx++]);
            info.unlockQuickEnchant = Convert.ToInt32(fields[idx++]);
            info.resetStageTimes = Convert.ToInt32(fields[idx++]);
            info.orzTimes = Convert.ToInt32(fields[idx++]);
            info.farTimes = Convert.ToInt32(fields[idx++]);

            info.guildMoney = Convert.ToInt32(fields[idx++]);
            info.buyWorldBossTimes = Convert.ToInt32(fields[idx++]);

            info.privDesc = fields[idx++].Trim(trimChar);
            info.goblinRate = Convert.ToInt32(fields[idx++]);

            info.missionSlot = Convert.ToInt32(fields[idx++]);
            info.buySkillPointTimes = Convert.ToInt32(fields[idx++]);
            info.maxSkillPoint = Convert.ToInt32(fields[idx++]);

            // A repeated level overwrites the earlier row.
            table[vipLevel] = info;
        }

        public static int GetVipLevel(int chargeGem)
        {
            int lv = 0;
            // Scans upward and stops at the first level whose threshold exceeds chargeGem, so
            // thresholds must ascend. For example, thresholds 10, 100 and 500 with chargeGem 150
            // give level 2, and anything below level 1's threshold gives 0.
            for (int i = 1; i <= MaxLevel; ++i)
            {
                if (chargeGem >= table[i].chargeGem)
                    lv = i;
                else
                    break;
            }
            return lv;
        }

        public static bool Load(string res)
        {
            table = new VipInfo[MaxLevel + 1];

            string val = StaticData.LoadContent(res);
            if (null == val)
                return false;
            return TableReader.Parse(val, ParseInfo) > 0;
        }
    }
}

/*
 * Maps a skill level to its gold cost read from a table; GetLevelUpCost returns 0 for levels not
 * listed.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class SkillLevelUpCostInfo
    {
        public int level;
        public int type;
        public int cost;

        public static Dictionary<int, SkillLevelUpCostInfo> table;

        /// <summary>
        /// Columns: level, type, cost. The level is the key, so a repeated level makes Add throw.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            SkillLevelUpCostInfo info = new SkillLevelUpCostInfo();

            info.level = System.Convert.ToInt32(fields[i++]);
            info.type = System.Convert.ToInt32(fields[i++]);
            info.cost = System.Convert.ToInt32(fields[i++]);

            table.Add(info.level, info);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, SkillLevelUpCostInfo>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Reports the cost through goldNeed rather than a return value; callers get 0 both for
        /// levels that cost nothing and for levels missing from the table.
        /// </summary>
        public static void GetLevelUpCost(int skillLevel, out int goldNeed)
        {
            if (!table.ContainsKey(skillLevel))
            {
                goldNeed = 0;
                return;
            }

            goldNeed = table[skillLevel].cost;
        }
    }
}

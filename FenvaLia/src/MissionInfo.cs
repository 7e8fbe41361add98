/*
 * Holds the static mission table parsed from a text resource and picks a random mission for a
 * player level. Load clears the table, and ParseInfo adds one MissionInfo per data row while
 * tracking the lowest levelNeed, which GetRandMission uses as a floor.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    public class MissionInfo
    {
        public int missionId;
        public string missionName;
        public int rateBase;

        public int areaType;
        public int fightType;
        public int powerNeed;

        public List<int> monsterType = new List<int>();

        public  int livingSkill;
        public int color;
        public int duration;
        public ItemData awardBase = new ItemData();
        public ItemData awardComplete = new ItemData();
        public string desc;
        public int levelNeed;

        static int minLevel = 0;
        public static Dictionary<int, MissionInfo> table;
        public static bool Load(string res)
        {
            table = new Dictionary<int, MissionInfo>();

            string text = StaticData.LoadContent(res);
            if (text == null)
                return false;
           
            return mmo.TableReader.Parse(text,new mmo.LineParser(ParseInfo)) > 0;
        }
        /// <summary>
        /// Reads columns in a fixed order: id, name, base rate, area, fight, power, three monster
        /// columns, living skill, color, duration, base award item and count, completion award item
        /// and count, one ignored column, then levelNeed. A repeated missionId makes Add throw.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;

            int i=0;

            MissionInfo info = new MissionInfo();
           
            info.missionId =  Convert.ToInt32(fields[i++]);
            info.missionName = fields[i++];
            info.rateBase =  Convert.ToInt32(fields[i++]);
            info.areaType =  Convert.ToInt32(fields[i++]);
            info.fightType =  Convert.ToInt32(fields[i++]);
            info.powerNeed = Convert.ToInt32(fields[i++]);
            // Monster columns of 0 or less are dropped, so monsterType holds 0 to 3 entries, and
            // CalcRate's match count follows it.
            for (int j = 0; j < 3; j++)
            {
                int x = Convert.ToInt32(fields[i++]);
                if (x > 0) info.monsterType.Add(x);
            }
            
            info.livingSkill =  Convert.ToInt32(fields[i++]);
            info.color = Convert.ToInt32(fields[i++]);
            info.duration = Convert.ToInt32(fields[i++]);

            info.awardBase.itemId = Convert.ToInt32(fields[i++]);
            info.awardBase.count = Convert.ToInt32(fields[i++]);
            
            info.awardComplete.itemId = Convert.ToInt32(fields[i++]);
            info.awardComplete.count = Convert.ToInt32(fields[i++]);
            i++;
            info.levelNeed = Convert.ToInt32(fields[i++]);
            // minLevel ends up as the lowest levelNeed in the table, so GetRandMission treats
            // every player below it as that level.
            if (table.Count == 0 || info.levelNeed < minLevel) minLevel = info.levelNeed;
            table.Add(info.missionId, info);
        }
        public static int GetRandMission(int lv)
        {
            // Raising lv to the lowest levelNeed gives low-level players the easiest missions.
            if (lv < minLevel) lv = minLevel;
            List<int> missions = new List<int>();
            foreach (MissionInfo mi in table.Values)
            {
                // Mission 1 is never a candidate; when no mission qualifies, the fallback returns
                // 1 plus a draw bounded by table.Count.
                if (mi.levelNeed <= lv && mi.missionId>1)
                    missions.Add(mi.missionId);
            }
            if (missions.Count > 0)
                return missions[mmo.Timer.rand.Next(missions.Count)];
            else
                return 1+mmo.Timer.rand.Next(table.Count);
        }

    }
   
}

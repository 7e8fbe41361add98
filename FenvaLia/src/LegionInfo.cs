/*
 * Loads two legion tables from text resources: LegionInfo rows keyed by level and LegionSkillInfo
 * rows keyed by skill id. Each Load recreates its static collections, then TableReader.Parse calls
 * ParseInfo once per row. ParseInfo skips the header row and reads columns in a fixed order
 * through a running offset. Skill parsing also gathers distinct skill types into two lists, split
 * by the interact column, and GetRandomInterActSkill samples from the second of these.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class LegionInfo
    {
        public int level;
        public int exp;
        public int memberCount;
        public int friendCount;
        public int levelupStrength;
        public int baseFame;
        public int ladderGold;
        public int ladderFood;
        public int energe;
        public string openFunction;

        public static Dictionary<int, LegionInfo> table;

        /// <summary>
        /// There is one row per level, and a repeated level throws from Dictionary.Add. In the
        /// file, openFunction comes before energe, which differs from the field order.
        /// </summary>
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            LegionInfo legion = new LegionInfo();
            legion.level = Convert.ToInt32(fields[offset++]);
            legion.exp = Convert.ToInt32(fields[offset++]);
            legion.memberCount = Convert.ToInt32(fields[offset++]);
            legion.friendCount = Convert.ToInt32(fields[offset++]);
            legion.levelupStrength = Convert.ToInt32(fields[offset++]);
            legion.baseFame = Convert.ToInt32(fields[offset++]);
            legion.ladderGold = Convert.ToInt32(fields[offset++]);
            legion.ladderFood = Convert.ToInt32(fields[offset++]);
            legion.openFunction = fields[offset++];
            legion.energe = Convert.ToInt32(fields[offset++]);
            table.Add(legion.level, legion);
        }
        /// <summary>
        /// Returns false when the resource text is null; otherwise it succeeds only if
        /// TableReader.Parse reports a positive count.
        /// </summary>
        public static bool Load(string res)
        {
            table = new Dictionary<int, LegionInfo>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(LegionInfo.ParseInfo));
            return rcount > 0;
        }
        /// <summary>
        /// Returns 0 for any level that has no row.
        /// </summary>
        public static int GetLegionEnerge(int level)
        {
            if(table.ContainsKey(level))
            {
                return table[level].energe;
            }
            else
            {
                return 0;
            }
        }
    }

    public class LegionSkillInfo
    {
        public int id;
        public int type;
        public int level;
        public string name;
        public int needLevel;
        public bool needHeroFight;
        public int energe;
        public int cd;
        public int buffID;
        public int buffLevel;
        public int paramValue;
        public int needItemId;
        public int needItemCount;
        public int costMoney;
        public int costMoneyType;
        public string desc;
        public string icon;
        public List<int> specialParams = new List<int>();
        public List<int> needHeroes = new List<int>();
        public int delay;
        public string sound;
        public int soundDelay;
        public bool bIsMagic;
        public int kind; //0: 主动技能，1:攻击被动技能,2:防御被动技能,3:辅助被动技能
        public int interact;
        public string tipsStr;

        public static Dictionary<int, LegionSkillInfo> table;
        public static List<int> ids;
        public static List<int> interactSkills;
        static char[] trimChar = new char[]{'"'};

        /// <summary>
        /// cd and delay are divided by 100 with integer division, so a file value of 250 becomes 2
        /// and 99 becomes 0.
        /// </summary>
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            LegionSkillInfo skill = new LegionSkillInfo();
            skill.id = Convert.ToInt32(fields[offset++]);
            skill.type = Convert.ToInt32(fields[offset++]);
            skill.level = Convert.ToInt32(fields[offset++]);
            skill.name = fields[offset++].Trim(trimChar);
            skill.needLevel = Convert.ToInt32( fields[offset++]);
            string needHeroStr = fields[offset++];
            // Separators may be an ASCII or a full-width comma, and every piece must parse as an
            // integer. Non-positive hero ids are dropped, so "3,0,7" yields [3, 7].
            string[] needHeroStrs = needHeroStr.Split(new char[]{',','，'});
            foreach(string str in needHeroStrs)
            {
                int v = Convert.ToInt32(str);
                if(v > 0)
                {
                    skill.needHeroes.Add(v);
                }
            }
            skill.needHeroFight = Convert.ToInt32( fields[offset++]) > 0;
            skill.energe = Convert.ToInt32(fields[offset++]);
            skill.cd = Convert.ToInt32(fields[offset++]) / 100;
            // bIsMagic is true only for a value of exactly 1; any other number gives false.
            skill.bIsMagic = Convert.ToInt32(fields[offset++]) == 1;
            skill.buffID = Convert.ToInt32(fields[offset++]);
            skill.buffLevel = Convert.ToInt32(fields[offset++]);
            skill.paramValue = Convert.ToInt32(fields[offset++]);
            skill.needItemId = Convert.ToInt32(fields[offset++]);
            skill.needItemCount = Convert.ToInt32(fields[offset++]);
            skill.costMoney = Convert.ToInt32(fields[offset++]);
            skill.costMoneyType = Convert.ToInt32(fields[offset++]);
            string specialStr = fields[offset++];
            // Unlike needHeroes, every value is kept, including 0 and negatives, so list positions
            // match the column positions.
            string[] specialStrs = specialStr.Split(new char[]{',','，'});
            foreach(string str in specialStrs)
            {
                int v = Convert.ToInt32(str);
                skill.specialParams.Add(v);
            }
            skill.desc = fields[offset++].Trim(trimChar);
            skill.icon = fields[offset++].Trim(trimChar);
            skill.delay = Convert.ToInt32(fields[offset++]) / 100;
            skill.sound = fields[offset++].Trim(trimChar);
            skill.soundDelay = Convert.ToInt32(fields[offset++]);
            skill.kind = Convert.ToInt32(fields[offset++]);
            skill.interact = Convert.ToInt32(fields[offset++]);
            skill.tipsStr = fields[offset++];
            table.Add(skill.id, skill);
            // ids collects each distinct type seen on rows with interact 0, and interactSkills
            // collects those seen on rows with interact above 0. A type that has rows of both
            // kinds appears in both lists.
            if(skill.interact == 0 && !ids.Contains(skill.type))
            {
                ids.Add(skill.type);
            }
            if(skill.interact > 0 && !interactSkills.Contains(skill.type))
            {
                interactSkills.Add(skill.type);
            }
        }

        public static bool Load(string res)
        {
            // Resetting all three collections before parsing keeps a reload from accumulating
            // types from an earlier load.
            table = new Dictionary<int, LegionSkillInfo>();
            ids = new List<int>();
            interactSkills = new List<int>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(LegionSkillInfo.ParseInfo));
            return rcount > 0;
        }
        /// <summary>
        /// Returns a skill type, not a skill id, chosen at a random index into interactSkills;
        /// returns 0 when the list is empty.
        /// </summary>
        public static int GetRandomInterActSkill()
        {
            if(interactSkills.Count > 0)
                return interactSkills[Timer.rand.Next(0, interactSkills.Count)];
            else
                return 0;
        }
    }
}

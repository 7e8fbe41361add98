/*
 * Loads the combat skill, buff, guild skill and leader skill tables from text resources into
 * static dictionaries, and offers lookups that scale values by level. The SkillInfo and BuffInfo
 * parsers divide several time columns by 100, split list columns on ASCII or full-width
 * separators, and read decimals with InvariantCulture. GetSkillDescDetail fills a description
 * template from a skill's parameters, its level and a hero's computed attack. BuffInfo getters
 * return base plus growth times level. LeaderSkill picks a weighted random skill and applies its
 * two properties to a FightProperty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using mmo;

namespace FenvaLia
{
    public class SkillInfo
    {
        public int skillId;
        public int maxLevel;
        public int kind; //0: 主动技能，1:攻击被动技能,2:防御被动技能,3:辅助被动技能
        public string name;
        public string descBase;
        public string descDetail;
        public double dmgRate;
        public double dmgRateGrow;
        public int fixDmg;
        public int fixDmgGrow;
        public int cdType; //0:回合制CD，1：时间制CD(2:时间HP)
        public int startRound;
        public int cd;
        public int targetType;
        public int targetLimit;
        public int criticalRate;
        public int buffRate;
        public int buffTargetType;
        public int buffId;
        public int buffLevel;
        public int buffLevelGrow;
        public int delayTime;
        public int triggerTime;
        public int lifetime;
        public int effectType;
        public bool bIsMagic;
        public int flySpeed;//子弹类技能飞行速度
        public bool bIsNormal;//普攻技能
        public int hitEnerge;//被击回复的能量
        public string sound;
        public int soundDelay;
        public bool channelFlag; //是否为引导技能
        public int range;
        public string icon;
        public string tipsStr;
        public bool castTips;
        public List<SkillDescParam> descParams = new List<SkillDescParam>();
        public List<double> specailParams = new List<double>();
        public List<double> specailParamsGrow = new List<double>();
        public List<string> effectList = new List<string>();

        public static Dictionary<int, SkillInfo> table;
        static char[] trimChar = new char[]{'"'};

        /// <summary>
        /// Header row 0 is skipped, and columns are read in a fixed order through a running offset.
        /// A non-numeric cell throws FormatException, and a repeated skillId throws when added to
        /// table.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            SkillInfo si = new SkillInfo();
            si.skillId = Convert.ToInt32(fields[offset++]);
            si.name = fields[offset++].Trim(trimChar);
            si.maxLevel = Convert.ToInt32(fields[offset++]);
            si.kind = Convert.ToInt32(fields[offset++]);
            si.bIsMagic = Convert.ToInt32(fields[offset++]) == 1;
            si.bIsNormal = Convert.ToInt32(fields[offset++]) == 1;
            si.hitEnerge = Convert.ToInt32(fields[offset++]);
            si.range = Convert.ToInt32(fields[offset++]);
            si.flySpeed = Convert.ToInt32(fields[offset++]);
            si.descBase = fields[offset++].Trim(trimChar);
            si.descDetail = fields[offset++].Trim(trimChar);
            string descPs = fields[offset++];
            // Description parameters are pairs of "base,grow", separated by ';' or '；', and either
            // comma form works inside a pair. A piece without a second value is skipped, so
            // "10,2;5" yields the single parameter (10, 2).
            string[] descParamStrings = descPs.Split(new char[]{';','；'});
            foreach (string paramString in descParamStrings)
            {
                string[] baseAndGrow = paramString.Split(new char[]{',','，'});
                if (baseAndGrow.Length > 1)
                {
                    SkillDescParam param = new SkillDescParam();
                    param.baseValue = Convert.ToDouble(baseAndGrow[0], CultureInfo.InvariantCulture);
                    param.growValue = Convert.ToDouble(baseAndGrow[1], CultureInfo.InvariantCulture);
                    si.descParams.Add(param);
                }
            }
            si.targetType = Convert.ToInt32(fields[offset++]);
            si.targetLimit = Convert.ToInt32(fields[offset++]);
            si.cdType = Convert.ToInt32(fields[offset++]);
            si.startRound = Convert.ToInt32(fields[offset++]);
            si.cd = Convert.ToInt32(fields[offset++]);
            si.effectType = Convert.ToInt32(fields[offset++]);
            si.dmgRate = Convert.ToDouble(fields[offset++], CultureInfo.InvariantCulture);
            si.dmgRateGrow = Convert.ToDouble(fields[offset++], CultureInfo.InvariantCulture);
            si.fixDmg = Convert.ToInt32(fields[offset++]);
            si.fixDmgGrow = Convert.ToInt32(fields[offset++]);
            si.buffRate = Convert.ToInt32(fields[offset++]);
            si.buffTargetType = Convert.ToInt32(fields[offset++]);
            si.buffId = Convert.ToInt32(fields[offset++]);
            si.buffLevel = Convert.ToInt32(fields[offset++]);
            si.buffLevelGrow = Convert.ToInt32(fields[offset++]);
            si.criticalRate = Convert.ToInt32(fields[offset++]);
            // These three time columns are divided by 100 with integer truncation, so 150 becomes
            // 1.
            si.lifetime = Convert.ToInt32(fields[offset++]) / 100;
            si.delayTime = Convert.ToInt32(fields[offset++]) / 100;
            si.triggerTime = Convert.ToInt32(fields[offset++]) / 100;
            si.channelFlag = Convert.ToInt32(fields[offset++]) == 1;
            // Any raw delay below 100 truncates to 0 above and is raised to 1 here.
            if (si.delayTime == 0)//至少一个逻辑帧延迟时间
                si.delayTime = 1;
            // A cooldown of 0 is raised to 1 whatever cdType is.
            if(si.cd == 0)
            {
                si.cd = 1;
            }
            string specailStrings = fields[offset++];
            string[] specialParamStrings = specailStrings.Split(new char[]{',','，'});
            // Every piece is kept after trimming quotes and must parse as a double, so "0.5,1"
            // yields 0.5 and 1. The growth column below follows the same rule.
            foreach(string specialParamString in specialParamStrings)
                si.specailParams.Add(Convert.ToDouble(specialParamString.Trim(trimChar), CultureInfo.InvariantCulture));
            string spsg = fields[offset++];
            string[] specialParamsGrowStrings = spsg.Split(new char[]{',','，'});
            foreach(string specialParamString in specialParamsGrowStrings)
                si.specailParamsGrow.Add(Convert.ToDouble(specialParamString.Trim(trimChar), CultureInfo.InvariantCulture));
            si.sound = fields[offset++];
            si.soundDelay = Convert.ToInt32(fields[offset++]);
            si.tipsStr = fields[offset++];
            si.icon = fields[offset++];
            si.castTips = Convert.ToInt32(fields[offset++]) == 1;
            string ef = fields[offset++];
            // Effect names are split on ';' or '；'. Pieces one character long or shorter are
            // dropped, so the empty piece left by a trailing ';' is ignored.
            string[] efList = ef.Split(new char[]{';','；'});
            foreach(string ee in efList)
            {
                if(ee.Length > 1)
                {
                    si.effectList.Add(ee);
                }
            }
            table.Add(si.skillId, si);
        }
        public static bool Load(string res)
        {
            table = new Dictionary<int, SkillInfo>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(SkillInfo.ParseInfo));
            return rcount > 0;
        }
        /// <summary>
        /// Returns descBase as stored; skillLevel does not affect the result. Returns "" for an
        /// unknown skill.
        /// </summary>
        public static string GetSkillDesc(int skillId, int skillLevel)
        {
            if(!table.ContainsKey(skillId))
            {
                return "";
            }
            SkillInfo si = table[skillId];
            string s = si.descBase;
            return s;
        }
        /// <summary>
        /// Fills the detail template in three steps. Each '$' is replaced in turn by the next
        /// description parameter at this level. The first '#' is replaced by a damage figure based
        /// on hd's attack. The first '&amp;' is replaced by the level. Returns "" for an unknown
        /// skill.
        /// </summary>
        public static string GetSkillDescDetail(int skillId, int skillLevel, HeroData hd)
        {
            if(!table.ContainsKey(skillId))
            {
                return "";
            }
            SkillInfo si = table[skillId];
            string s = si.descDetail;
            int paraCur = -1;
            int paraIdx = 0;
            double v;
            // Each pass finds the first '$' left, because earlier ones are already replaced. The
            // loop stops when parameters run out, leaving any further '$' as is.
            while((paraCur = s.IndexOf('$')) > -1)
            {
                if(si.descParams.Count <= paraIdx)
                {
                    break;
                }
                SkillDescParam param = si.descParams[paraIdx];
                // For example, with parameters (10, 2) and (5, 1) at level 3, the first '$'
                // becomes 16 and the second becomes 8.
                v = param.baseValue + param.growValue*(skillLevel);
                s = s.Remove(paraCur, 1).Insert(paraCur, v.ToString());
                ++paraIdx;
            }
            // The fight properties are recalculated before hd.prop is read, and hd must be
            // non-null even when the template has no '#'.
            hd.CalcFightProperty();
            float atkV;
            string color;
            // Magic skills scale from mAtk and other skills from atk, and the colour code paired
            // with each wraps the number as [colour]value[-].
            if(si.bIsMagic)
            {
                atkV = hd.prop.mAtk;
                color = "7AC4A5";
            }
            else
            {
                atkV = hd.prop.atk;
                color = "CD7A72";
            }
            if((paraCur = s.IndexOf('#')) > -1)
            {
                // For example, dmgRate 120, dmgRateGrow 10, level 2 and attack 500 give (120 + 20)
                // / 100 * 500 = 700. Convert.ToInt32 then rounds to the nearest integer, with
                // halves going to the even one.
                v = (si.dmgRate + si.dmgRateGrow*(skillLevel))/100.0d * atkV;
                string spv = "[" + color + "]" + Convert.ToInt32(v) + "[-]";
                s = s.Remove(paraCur, 1).Insert(paraCur, spv);
            }
            if((paraCur = s.IndexOf('&')) > -1)
            {
                // Only the first '&' is replaced, with the plain level number.
                string spv = (skillLevel ).ToString();
                s = s.Remove(paraCur, 1).Insert(paraCur, spv);
            }
            return s;
        }
    }

    public class BuffInfo
    {
        public int buffId;
        public string name;
        public int maxLevel;
        public bool bIsMagic;
        public bool bUnique;
        public int totalTick;
        public int totalTickGrow;
        public int triggerTick;
        public int[] propIds = new int[4];
        public float[] propValues = new float[4];
        public float[] propValuesGrow = new float[4];
        public string showIcon;
        public List<int> specailParams = new List<int>();
        public List<int> specailParamsGrow = new List<int>();
        public List<int> rejectBuffIds = new List<int>();
        public List<int> clearBuffIds = new List<int>();

        public static Dictionary<int, BuffInfo> table;
        static char[] trimChar = new char[]{'"'};

        /// <summary>
        /// The tick columns are divided by 100 with truncation. The reject and clear lists drop
        /// values of 0 or below, while the special parameter lists keep every value. A non-numeric
        /// piece throws FormatException.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            BuffInfo si = new BuffInfo();
            si.buffId = Convert.ToInt32(fields[offset++]);
            si.name = fields[offset++].Trim(trimChar);
            si.maxLevel = Convert.ToInt32(fields[offset++]);
            si.bIsMagic = Convert.ToInt32(fields[offset++]) == 1;
            si.bUnique = Convert.ToInt32(fields[offset++]) == 1;
            si.totalTick = Convert.ToInt32(fields[offset++]) / 100;
            si.totalTickGrow = Convert.ToInt32(fields[offset++]) / 100;
            si.triggerTick = Convert.ToInt32(fields[offset++]) / 100;
            // propIds has length 4, so this reads twelve columns as id, value and growth triples.
            for(int i = 0; i < si.propIds.Length; ++i)
            {
                si.propIds[i] = Convert.ToInt32(fields[offset++]);
                si.propValues[i] = Convert.ToSingle(fields[offset++], CultureInfo.InvariantCulture);
                si.propValuesGrow[i] = Convert.ToSingle(fields[offset++], CultureInfo.InvariantCulture);
            }
            string rt = fields[offset++];
            string[] rejectTypes = rt.Split(new char[]{',','，'});
            foreach(string s in rejectTypes)
            {
                int rb = Convert.ToInt32(s.Trim(trimChar));
                if(rb > 0)
                {
                    si.rejectBuffIds.Add(rb);
                }
            }
            string ct = fields[offset++];
            string[] clearTypes = ct.Split(new char[]{',','，'});
            foreach(string s in clearTypes)
            {
                int rb = Convert.ToInt32(s.Trim(trimChar));
                if(rb > 0)
                {
                    si.clearBuffIds.Add(rb);
                }
            }
            si.showIcon = fields[offset++];
            string specailStrings = fields[offset++];
            string[] specialParamStrings = specailStrings.Split(new char[]{',','，'});
            foreach(string specialParamString in specialParamStrings)
                si.specailParams.Add(Convert.ToInt32(specialParamString.Trim(trimChar)));
            string spsg = fields[offset++];
            string[] specialParamsGrowStrings = spsg.Split(new char[]{',','，'});
            foreach(string specialParamString in specialParamsGrowStrings)
                si.specailParamsGrow.Add(Convert.ToInt32(specialParamString.Trim(trimChar)));
            table.Add(si.buffId, si);
        }
        public static bool Load(string rres)
        {
            table = new Dictionary<int, BuffInfo>();
            string	rcontent = StaticData.LoadContent(rres);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(BuffInfo.ParseInfo));
            return rcount > 0;
        }
        /// <summary>
        /// For example, totalTick 3 and totalTickGrow 1 at level 2 give 3 + 1 * 2 = 5. An unknown
        /// buff gives 0.
        /// </summary>
        public static int GetTotalTick(int buffId, int buffLevel)
        {
            if(!table.ContainsKey(buffId))
            {
                return 0;
            }
            BuffInfo si = table[buffId];
            return si.totalTick + si.totalTickGrow*buffLevel;
        }
        public static float GetPropValue(int buffId, int buffLevel, int index)
        {
            if(!table.ContainsKey(buffId))
            {
                return 0;
            }
            // Indexes of 4 and above return 0 instead of reading past the four-entry arrays.
            if(index >= 4)
            {
                return 0;
            }
            BuffInfo si = table[buffId];
            return si.propValues[index] + si.propValuesGrow[index]*buffLevel;
        }
        /// <summary>
        /// Uses the same base-plus-growth formula on the special parameter lists, with the same cap
        /// of index 4 as GetPropValue.
        /// </summary>
        public static int GetSpecialParam(int buffId, int buffLevel, int index)
        {
            if(!table.ContainsKey(buffId))
            {
                return 0;
            }
            if(index >= 4)
            {
                return 0;
            }
            BuffInfo si = table[buffId];
            return si.specailParams[index] + si.specailParamsGrow[index]*buffLevel;
        }
    }

    public class GuildSkill
    {
        public int skillId;
        public string skillName;
        public int level;
        public int propId;
        public int propValue;
        public int upgradeType;
        public int upgradeCost;
        public string desc;
        public string icon;

        public static Dictionary<int, GuildSkill> table;

        /// <summary>
        /// There is one row per skillId, and a repeated id throws. Unlike the other tables, name,
        /// desc and icon are stored as read, with no quote trimming.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            GuildSkill gs = new GuildSkill();
            gs.skillId = Convert.ToInt32(fields[offset++]);
            gs.skillName = fields[offset++];
            gs.level = Convert.ToInt32(fields[offset++]);
            gs.propId = Convert.ToInt32(fields[offset++]);
            gs.propValue = Convert.ToInt32(fields[offset++]);
            gs.upgradeType = Convert.ToInt32(fields[offset++]);
            gs.upgradeCost = Convert.ToInt32(fields[offset++]);
            gs.desc = fields[offset++];
            gs.icon = fields[offset++];
            table.Add(gs.skillId, gs);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, GuildSkill>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(GuildSkill.ParseInfo));
            return rcount > 0;
        }
    }

    public class LeaderSkill
    {
        public int id;
        public string name;
        public int level;
        public int[] propId = new int[2];
        public int[] propValue = new int[2];
        private int rate;
        public string desc;
        public string icon;

        /// <summary>
        /// The table is created once here, and Load adds to it without clearing it first.
        /// </summary>
        public static Dictionary<int, LeaderSkill> table = new Dictionary<int, LeaderSkill>();
        static char[] trimChar = new char[]{'"'};
        /// <summary>
        /// Holds the sum of all rates. GetRandSkill computes it on its first call while it is 0,
        /// then reuses it.
        /// </summary>
        private static int totalRate = 0;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            LeaderSkill ls = new LeaderSkill();
            ls.id = Convert.ToInt32(fields[offset++]);
            ls.name = fields[offset++].Trim(trimChar);
            ls.level = Convert.ToInt32(fields[offset++]);
            for(int i = 0; i < 2; ++i)
            {
                ls.propId[i] = Convert.ToInt32(fields[offset++]);
                ls.propValue[i] = Convert.ToInt32(fields[offset++]);
            }
            ls.rate = Convert.ToInt32(fields[offset++]);
            ls.desc = fields[offset++];
            ls.icon = fields[offset++];
            table.Add(ls.id, ls);
        }

        /// <summary>
        /// Makes a weighted pick: it draws rv below totalRate, then subtracts each rate in
        /// dictionary order until rv falls inside one. With rates 10, 30 and 60 and rv 35, the walk
        /// goes 35 to 25, which is under 30, so the second skill is chosen. Returns 0 if the walk
        /// ends without a match.
        /// </summary>
        public static int GetRandSkill()
        {
            if(totalRate == 0)
            {
                foreach(LeaderSkill ls in table.Values)
                {
                    totalRate += ls.rate;
                }
            }
            int rv = Timer.rand.Next(totalRate);
            foreach(LeaderSkill ls in table.Values)
            {
                if(rv < ls.rate) return ls.id;
                rv -= ls.rate;
            }
            return 0;
        }

        public static bool Load(string res)
        {
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(LeaderSkill.ParseInfo));
            return rcount > 0;
        }

        /// <summary>
        /// Adds both id and value pairs to heroProp, casting each stored id to PropertyID; pairs
        /// whose value is 0 are passed on as well.
        /// </summary>
        public void AddPropToHero(FightProperty heroProp)
        {
            for(int i = 0; i < 2; ++i)
            {
                heroProp.AddPropValueByID((PropertyID)propId[i], propValue[i]);
            }
        }
    }
}

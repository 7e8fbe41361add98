/*
 * Describes hero types loaded from a delimited table into the static dictionary table, keyed by
 * typeId. Load resets table and the running randRate sum, then mmo.TableReader passes each row to
 * ParseInfo, which reads a fixed column sequence and embeds a FightProperty parse for the initial
 * stats. GetHeroProp combines a hero's initial stats with level and star growth and with a
 * cumulative quality bonus from HeroQualityInfo.table, so both tables must be loaded first.
 * GetHeroFightScore has the HeroData recompute its stats, then weights every attribute and adds a
 * score for each skill level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvaLia
{
    //佣兵数据
    public class HeroInfo
    {
        public struct PropGrow
        {
            /// <summary>
            /// GetHeroProp multiplies baseGrow by level directly, while starGrow counts once for
            /// each star above the first.
            /// </summary>
            public double baseGrow;     //每级增加的属性
            public double starGrow;     //每星级增加的属性
        }
        public int typeId;                      // ID
        public string name;                     // 中文名字
        public string englishName;              // 英文名字
        public int iconType;                    // 图标Type
        public int nClass;                      // 职业   战士=1时 力量更高 法师=2时 智力更高 猎人=3 敏捷更高 牧师=4 耐力更高
        public int[] initEquipmentId = new int[6];  // 初始出战时穿戴的装备
        public int mainPropType;                // 主属性类型 0=力量 1=智力 2=敏捷 3=耐力
        public int race;                        // 种族
        public int skillBase;                   // 技能基数
        public int[] skillId = new int[4];      // 技能ID
        public int baseAct;                     // 基础AC                
        public int[] castAct = new int[4];      // 消耗AC
        public string modelRes;                 // 英雄模型
        public string iconRes;                  // 英雄头像
        public int randRate;                    // 随机抽取时的概率 抽取时会升星
        public string desc;                     // 简描述
        public int fightPosIndex;               // 战斗位置类型
        public int fightPosParam;               // 战斗位置参数
        public int leaderSkillId;               // 队长被动技能
        public int modelScale;                  // 模型缩放值
        public string modelColor;               // 模型颜色
        public int modelHeight;                 // 模型血条高度
        public int modelWidthIndex;             // 模型宽度参表序号
        public string deathVoice;               // 死亡音效
        public string passiveDesc;              // 被动技能简述
        public int initStar = 1;                // 初始星级
        public string[] popWords = new string[3];   // 中文弹窗内容
        public int soulStoneId;                 // 合成此英雄所需要的灵魂石ID
        public int source;                      // 该英雄来源: 0=开始送的 1=抽奖获得 2=通过任务获得
        public int showInList = 0;              // 该英雄是否可以出现在图鉴上
        public Formula form;                    // 阵型

        public int hp2mpRate;                   // 血量=mp*hpw2mpRate
        public int freq;                        // 攻击速度
        /// <summary>
        /// The five entries hold, in order, the growth for strength, intelligence, agility, stamina
        /// and movement speed, which is how GetHeroProp reads them.
        /// </summary>
        public PropGrow[] propGrow = new PropGrow[5];           // 每级属性增长值
        public FightProperty propInit = new FightProperty();    // 初始属性值
        public int moveAct;                     // 走路AC
        public int standtween;                  // 站立动画速度
        public int standFPS;                    // 站立FPS
        public int walkFPS;                     // 行走FPS

        public int terrainType;                 // 活动地区类型 0=地面 1=天上 2=地下
        public int creatureType;                // 种族类型 // 0=人形 1=机械 2=亡灵半实体 3=亡灵实体 4=野兽 5=类人 6=不明
        public int livingSkill;                 // 野外活动时的技能AC
        public int enemyType;                   // 野外遇敌类型 0,非敌人不会攻击 1,非敌人会攻击
        public int footSeek = 0;                // 寻路类型 0=jump 1=Fly 2=Boat 3-Nomal
        public int footSeekShow = 0;            // 寻路显示 0=Normal 1=WayPoints
        public static int[] StarUpNeedStone = new int[] { 0, 20, 50, 100, 150, 999 };       // 升星所需灵魂石个数


        /// <summary>
        /// Filled by Load. GetHeroProp indexes it by heroId without checking and throws
        /// KeyNotFoundException for an unknown id, while GetHeroFightScore checks first.
        /// </summary>
        public static Dictionary<int, HeroInfo> table;

        //颜色转换成品质
        public static int Color2Quality(int color)
        {
            // Maps color codes 0 to 4 onto quality values 0, 1, 2, 5 and 8, so the quality scale
            // has gaps. Any other color, negative ones included, yields 0.
            switch (color)
            {
                case 0:
                    return 0;//灰色
                case 1:
                    return 1;//绿色
                case 2:
                    return 2;//蓝色
                case 3:
                    return 5;//紫色
                case 4:
                    return 8;//橙色
            }
            return 0;
        }

        private static char[] trimChar = new char[] { '\"' };
        /// <summary>
        /// Sum of randRate over every parsed row, reset only by Load.
        /// </summary>
        private static int totalRate = 0;
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            // Row 0 is the header and is skipped. Each other row supplies 86 columns in a fixed
            // order. A shorter row throws IndexOutOfRangeException and a non-integer in an int
            // column throws FormatException.
            if (lineIdx == 0)
                return;
            int j = 0;
            HeroInfo info = new HeroInfo();
            info.typeId = Convert.ToInt32(fields[j++]);
            info.name = fields[j++];
            info.englishName = fields[j++];
            info.iconType = Convert.ToInt32(fields[j++]);
            info.nClass = Convert.ToInt32(fields[j++]);

            for (int i = 0; i < 6; i++)
            {
                info.initEquipmentId[i] = Convert.ToInt32(fields[j++]);
            }
            info.mainPropType = Convert.ToInt32(fields[j++]);
            info.race = Convert.ToInt32(fields[j++]);
            info.skillBase = Convert.ToInt32(fields[j++]);

            for (int i = 0; i < info.skillId.Length; i++)
            {
                info.skillId[i] = Convert.ToInt32(fields[j++]);
            }
            info.baseAct = Convert.ToInt32(fields[j++]);

            for (int i = 0; i < info.castAct.Length; i++)
            {
                info.castAct[i] = Convert.ToInt32(fields[j++]);
            }

            info.randRate = Convert.ToInt32(fields[j++]);
            info.fightPosIndex = Convert.ToInt32(fields[j++]);
            info.fightPosParam = Convert.ToInt32(fields[j++]);

            info.hp2mpRate = Convert.ToInt32(fields[j++]);
            for (int i = 0; i < info.propGrow.Length; i++)
            {
                info.propGrow[i].baseGrow = Convert.ToDouble(fields[j++], CultureInfo.InvariantCulture);
                info.propGrow[i].starGrow = Convert.ToDouble(fields[j++], CultureInfo.InvariantCulture);
            }
            info.freq = Convert.ToInt32(fields[j++]);
            // FightProperty.ParseInfo consumes the next 23 columns and returns the index after
            // them, so the remaining columns continue from there.
            j = info.propInit.ParseInfo(fields, j);
            info.moveAct = Convert.ToInt32(fields[j++]);
            info.standtween = Convert.ToInt32(fields[j++]);
            info.standFPS = Convert.ToInt32(fields[j++]);
            info.walkFPS = Convert.ToInt32(fields[j++]);

            info.modelRes = fields[j++];
            info.iconRes = fields[j++];
            // Trimming with the quote character strips double quotes from both ends of the
            // description only and leaves quotes inside the text.
            info.desc = fields[j++].Trim(trimChar);
            info.leaderSkillId = Convert.ToInt32(fields[j++]);
            info.modelScale = Convert.ToInt32(fields[j++]);
            info.modelColor = Convert.ToString(fields[j++]);
            info.modelHeight = Convert.ToInt32(fields[j++]);
            info.modelWidthIndex = Convert.ToInt32(fields[j++]);

            info.deathVoice = fields[j++];
            info.passiveDesc = fields[j++];
            info.popWords[0] = fields[j++];
            info.popWords[1] = fields[j++];
            info.popWords[2] = fields[j++];

            info.source = Convert.ToInt32(fields[j++]);
            info.terrainType = Convert.ToInt32(fields[j++]);
            info.creatureType = Convert.ToInt32(fields[j++]);
            info.livingSkill = Convert.ToInt32(fields[j++]);
            info.enemyType = Convert.ToInt32(fields[j++]);
            info.footSeek = Convert.ToInt32(fields[j++]);
            info.footSeekShow = Convert.ToInt32(fields[j++]);
            info.showInList = Convert.ToInt32(fields[j++]);
            // Assigning through the indexer means a later row with the same typeId replaces the
            // earlier one instead of throwing, while totalRate still counts both rows' randRate.
            table[info.typeId] = info;

            totalRate += info.randRate;
        }

        public static bool Load(string res)
        {
            // Each call builds a fresh dictionary and zeroes totalRate, so a reload keeps no rows
            // from a previous load. When the content is null, the table stays empty and false is
            // returned.
            table = new Dictionary<int, HeroInfo>();
            totalRate = 0;
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            return mmo.TableReader.Parse(content, new mmo.LineParser(ParseInfo)) > 0;
        }

        /// <summary>
        /// 获取英雄的属性
        /// </summary>
        public static FightProperty GetHeroProp(HeroData hd)
        {
            //根据英雄id获取属性
            HeroInfo hinfo = table[hd.heroId];
            FightProperty prop = new FightProperty();
            // The growth below is added to a copy, so the shared propInit in the table entry is
            // left untouched.
            prop.Clone(hinfo.propInit);

            //根据英雄的等级和星级获得属性
            int addValue = 0;// 品质固定值属性加成
            // Sums addAttr for every quality from 0 up to hd.quality, capped at MaxQuality:
            // quality 2 with addAttr 0, 5 and 10 gives 15. Each quality in that range must exist
            // in HeroQualityInfo.table.
            for (int i = 0; i <= hd.quality && i <= HeroQualityInfo.MaxQuality; i++)
                addValue += HeroQualityInfo.table[i].addAttr;

            //对力量的加成
            double val = hinfo.propGrow[0].starGrow * (hd.star - 1) + hinfo.propGrow[0].baseGrow;
            // With baseGrow 2.5, starGrow 0.5, star 3 and level 10, val is 3.5 and 35 is added; at
            // star 1 only baseGrow counts. Convert.ToInt32 rounds to the nearest integer with ties
            // to even, so 2.5 becomes 2.
            prop.stregth += Convert.ToInt32(val * hd.level);
            prop.stregth += addValue;

            //对智力的加成
            val = hinfo.propGrow[1].starGrow * (hd.star - 1) + hinfo.propGrow[1].baseGrow;
            prop.intelligence += Convert.ToInt32(val * hd.level);
            prop.intelligence += addValue;

            //对敏捷的加成
            val = hinfo.propGrow[2].starGrow * (hd.star - 1) + hinfo.propGrow[2].baseGrow;
            prop.agility += Convert.ToInt32(val * hd.level);
            prop.agility += addValue;

            //对耐力的加成
            val = hinfo.propGrow[3].starGrow * (hd.star - 1) + hinfo.propGrow[3].baseGrow;
            prop.stamina += Convert.ToInt32(val * hd.level);
            prop.stamina += addValue;

            //对移动速度的加成
            val = hinfo.propGrow[4].starGrow * (hd.star - 1) + hinfo.propGrow[4].baseGrow;
            // Movement speed gets level and star growth but, unlike the four stats above, no
            // quality bonus.
            prop.spe += Convert.ToInt32(val * hd.level);

            return prop;
        }

        /// <summary>
        /// 获取英雄的战力//这里面会计算hd的属性和战力
        /// </summary>
        public static int GetHeroFightScore(HeroData hd)
        {
            // A null or unknown hero scores 0 instead of throwing.
            if (hd == null || !table.ContainsKey(hd.heroId))
            {
                return 0;
            }

            //计算阵容中英雄的属性------------------------------------
            hd.CalcFightProperty();

            //计算阵容中英雄的战力------------------------------------
            double score = 0;
            // Each attribute is weighted by a per-main-stat factor; the loop covers every ID from
            // Start up to but not including Max.
            for (PropertyID ind = PropertyID.Start; ind < PropertyID.Max; ind++)
            {
                // The weights depend on the hero type's mainPropType, so two heroes with equal
                // stats can score differently. hd.prop is read only after the CalcFightProperty
                // call above, so the score uses freshly computed values.
                score += hd.prop.GetPropValueByID(ind) * PropertyToFightScore.GetPropScoreByID(HeroInfo.table[hd.heroId].mainPropType, ind);
            }

            // 技能
            foreach (int value in hd.skillLevel)
            {
                // Every entry of skillLevel adds the skill_per_fight_score constant times that
                // level, so a level of 0 adds nothing.
                score += StaticData.GetConstVal("skill_per_fight_score") * value;
            }

            // Convert.ToInt32 rounds the double total to the nearest integer and throws
            // OverflowException if the total is outside the int range.
            return Convert.ToInt32(score);
        }
    }
}

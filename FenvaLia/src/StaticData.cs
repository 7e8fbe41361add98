/*
 * Holds the game's global configuration as static fields and loads every static data table.
 * LoadStaticDataTables sets the LoadContent delegate to LoadFromFile, then calls each table's Load
 * in a fixed order and writes each result to the console. The const-value and string tables are
 * filled near the end of that sequence, so GetConstVal, GetStr and the helpers built on them
 * (DecomposeItem, CalExpItem, GetNewbieTankID) work only after it has run. LoadFromResource and
 * LoadFromDownload are other loaders with the same shape, and CalcDir and CalcDir8 turn two
 * positions into a direction code.
 */
using System.Collections.Generic;
using System;
using mmo;
using System.IO;

using UnityEngine;

namespace FenvaLia
{
    public class StaticData
    {
        /// <summary>
        /// Replaced by LoadConstValues and read only through GetConstVal. Before the first load it
        /// is null, so any lookup throws NullReferenceException.
        /// </summary>
        private static Dictionary<string, int> constValues;
        /// <summary>
        /// Replaced by LoadStringTable. GetStr calls ContainsKey on it, so calling GetStr before
        /// the table is loaded throws NullReferenceException.
        /// </summary>
        private static Dictionary<string, string> stringTable;

        /// <summary>
        /// Takes a resource name and returns its text. Every read in this class goes through it, so
        /// changing this one field changes where all tables come from.
        /// </summary>
        public static DelegateContentLoader LoadContent;

        /// <summary>
        /// LoadFromFile appends the lowercased resource name and ".txt" to this path, so "Hero"
        /// becomes "../staticdata/hero.txt" relative to the working directory.
        /// </summary>
        public static string filePath = @"../staticdata/";
        /// <summary>
        /// LoadFromDownload puts this prefix before "staticdata/" when it looks for a file on disk.
        /// </summary>
        public static string downPath = @"";
        /// <summary>
        /// Maps an error code to its text. ParseErrCodeString fills it, and it is cleared just
        /// before the parse.
        /// </summary>
        public static Dictionary<int, string> errString = new Dictionary<int, string>();

        public static int maxHeroQuality = 7;
        public static int maxLegionLevel = 90;
        public static int maxGold = 999999999;
        public static int maxGem = 99999999;
        public static int maxFame = 99999999;
        public static int maxMedal = 99999999;
        public static bool verifyPurchase = true;

        public static int StrengthHardLimit = 600;
        public static int AddStrengthInterval = 360;
        public static int AddSkillPointInterval = 300;

        public static int GemSummonPrice = 288;
        public static int Gem10SummonPrice = 2560;

        public static int itemCountLimit = 9999;

        /// <summary>
        /// Filled by LoadConstValues in the order first_summon_hero, second_summon_hero,
        /// third_hero.
        /// </summary>
        public static int[] startHeroes = new int[3];

        /// <summary>
        /// Parallel to starUpMatItemExp: index i holds the item id whose exp value sits at the same
        /// index in that array.
        /// </summary>
        public static int[] starUpMatItemId = new int[4];
        public static int[] starUpMatItemExp = new int[4];

        /// <summary>
        /// LoadConstValues fills index i from key "equip_star" + (i + 1), so the five entries come
        /// from equip_star1 through equip_star5.
        /// </summary>
        public static int[] starUpExpNeed = new int[5];//星级经验需求

        public static int maxEquipSlot = 6;
        public static int maxSkillLevel = 9;

        public static string[] ColorName = { "白色", "绿色", "蓝色", "紫色", "橙色" };
        /// <summary>
        /// Indexed by property id, as the trailing comments show. It has 30 entries, ids 0 to 29,
        /// and id 0 maps to an empty name.
        /// </summary>
        public static string[] PropertyName = {
    "",//UnknownProperty   = 0, 
    "速度",//MaxMovementSpeed  = 1, 
    "力量",//Strength  = 2, 
    "智力",//Intelligence  = 3, 
    "敏捷",//Agility  = 4, 
    "耐力",//Stamina  = 5, 
    "生命",//MaxHealth  = 6, 
    "物理攻击",//PhysicalAttack  = 7, 
    "魔法强度",//SpellPower  = 8, 
    "护甲加成",//PhysicalReduction = 9, 
    "魔抗加成",//SpellReduction  = 10, 
    "物理暴击",//PhysicalCrit  = 11, 
    "魔法暴击",//SpellCrit  = 12, 
    "闪避",//Avoidance  = 13, 
    "护甲穿透",//PhysicalPenetration  = 14, 
    "忽视魔法抗性",//SpellPenetration  = 15, 
    "急速",//AttackSpeed  = 16, 
    "治疗效果",//HealingIncrease  = 17, 
    "命中",//Hit  = 18, 
    "韧性",//Resilience  = 19, 
    "物理伤害增加",//DamageIncreasePhysical  = 20, 
    "魔法伤害增加",//DamageIncreaseSpell  = 21, 
    "物理减伤",//DamageReducePhysical  = 22, 
    "魔法减伤",//DamageReduceSpell  = 23, 
    "最大生命加成",//MaxHealthPercent  = 24, 
    "物理伤害反弹",//AttackReboundPhysical  = 25, 
    "魔法伤害反弹",//AttackReboundSpell  = 26, 
    "被治疗效果",//BeHealingIncrease  = 27 
    "生命恢复",//HealthRecoverInterval  =28,
    "能量恢复",//PowerRecoverInterval  =29,
  };

        /// <summary>
        /// Fifteen offsets. Entries 3 and 4 are zero here and in pvpFightDeltaDef, which has the
        /// same length.
        /// </summary>
        public static Vector3[] pvpFightDeltaAtk = {
      new Vector3(-80, -30, 0), new Vector3(-130, 40, 0), new Vector3(-30, -90, 0),
      new Vector3(0, 0, 0),new Vector3(0, 0, 0),
      new Vector3(-150, -40, 0), new Vector3(-190, 30, 0), new Vector3(-100, -100, 0),
      new Vector3(-220, -20, 0), new Vector3(-180, -90, 0), new Vector3(-250, 50, 0),
      new Vector3(-130, -150, 0), new Vector3(-250, -70, 0), new Vector3(-270, -10, 0),
      new Vector3(-210, -140, 0)
    };

        public static Vector3[] pvpFightDeltaDef = {
      new Vector3(0, 0, 0), new Vector3(-50, 60, 0), new Vector3(60, -60, 0),
      new Vector3(0, 0, 0),new Vector3(0, 0, 0),
      new Vector3(50, 30, 0), new Vector3(0, 80, 0), new Vector3(120, -50, 0),
      new Vector3(70, 90, 0), new Vector3(120, 30, 0), new Vector3(20, 140, 0),
      new Vector3(170, -40, 0), new Vector3(130, 100, 0), new Vector3(80, 170, 0),
      new Vector3(180, 20, 0)
    };

        public static Vector3 ladderFightPos = new Vector3(0, 0, 0);
        public static Vector3 ladderFightDelta = new Vector3(100, 75, 0);

        public static Vector3 RobFightPosition = new Vector3(-100, -80, 0f);
        public static Vector3 RobFightDelta = new Vector3(50, -30, 0);

        public static float meleeDistance = 100f;
        public static float rangeDistance = 280f;

        public static Vector3[] pveEnterPoint = {
      new Vector3(35, -25, 0),new Vector3(5, -40, 0),new Vector3(-20, -35, 0),
      new Vector3(-40, -20, 0),new Vector3(-45, 5, 0),new Vector3(-35, 30, 0),
      new Vector3(10, 45, 0),new Vector3(25, 25, 0),new Vector3(45, 0, 0),
    };

        /// <summary>
        /// The second row steps by (+50, -26) from point to point, from (-100, 0) to (100, -104).
        /// </summary>
        public static Vector3[][] ladderEnterPoint = {
      new Vector3[]{ 
        new Vector3(0,    0, 0),new Vector3(0,  0, 0),//不会被使用
        new Vector3(-50,  26, 0),new Vector3(50,-26, 0),new Vector3(0,    0, 0),
      },
      new Vector3[]{ 
        new Vector3(-100, 0 , 0),new Vector3(-50,-26, 0),new Vector3(0,  -52, 0),
        new Vector3(50, -78 , 0),new Vector3(100,-104, 0),
      }
    };

        /// <summary>
        /// The second row also steps by (+50, -26), from (0, 52) to (200, -52).
        /// </summary>
        public static Vector3[][] ladderEnterPointDef = {
      new Vector3[]{ 
  	     new Vector3(0,   0, 0),new Vector3( 50, -26, 0),new Vector3(  0,   0, 0),
         new Vector3(100,-52, 0),new Vector3(  0,   0, 0),
      },
      new Vector3[]{ 
  	     new Vector3(  0,  52, 0),new Vector3( 50,  26, 0),new Vector3(100,   0, 0),
         new Vector3(150, -26, 0),new Vector3(200, -52, 0),
      }
    };

        public static Vector3 farMonsterBornPos = new Vector3(440, +130f, 0);
        public static Vector3 farMonsterPosition = new Vector3(250, -50f, 0);

        public static int robFightPixel = 35;
        public static int robEnterPixel = 35;

        public static Vector3 robEnterDelta = new Vector3(-3, -3, 0);
        /// <summary>
        /// The first row has five points and the second has ten. The second row is two diagonal
        /// runs of five, each point stepping by (+2, -2).
        /// </summary>
        public static Vector3[][] robFightPoint = {
      new Vector3[]{ 
        new Vector3(-1, -1, 0),new Vector3(-2.5f, 0.5f, 0),
        new Vector3(0.5f, -2.5f, 0),Vector3.zero,Vector3.zero,
      },
      new Vector3[] 
      { 
        new Vector3(-8, 0, 0),new Vector3(-6, -2, 0),new Vector3(-4, -4, 0),new Vector3(-2, -6, 0),new Vector3(0, -8, 0),
        new Vector3(-10, -2, 0),new Vector3(-8, -4, 0),new Vector3(-6, -6, 0),new Vector3(-4, -8, 0),new Vector3(-2, -10, 0), 
      },
    };

        public static int RobTargetPosDef = 35;
        /// <summary>
        /// RobTargetPosDef's value 35 appears in this list.
        /// </summary>
        public static List<int> notRobDefPoint = new List<int>() { 35, 37 };

        public static int robDefTeamIndex = 3;
        public static int ladderDefTeamIndex = 4;

        public static int robFightRecordMaxCount = 10;
        public static int robStandMethod = 2;
        public static int toplistTargetCount = 3;

        public static int ladderFightRecordMaxCount = 10;
        public static int ladderFightMemberCount = 5;
        public static int ladderStandMethod = 2;

        public static int maxLegionTech = 10;
        public static int maxLegionTechUsed = 3;

        public static int GuildMapPerDay = 2;
        public static int GuildStageMonsterMaxCount = 3;
        public static int GuildStagePrepareTime = 60;
        public static int GuildStageFightTime = 180;
        public static int GuildLootSendTime = 30;

        public static int rtpvpFightRecordMaxCount = 10;

        public static int itemIDSaoDangQuan = 50227;

        /// <summary>
        /// Stays null until LoadStaticDataTables builds it and loads the road points and lines of
        /// "Scene_Home".
        /// </summary>
        public static HomeRoad homeRoad;

        //data/staticdata/const_values.首行标注key,第2行标注value
        public static bool LoadConstValues(string resFile)
        {
            // A new dictionary on each call, so reloading drops every value from the previous
            // load.
            constValues = new Dictionary<string, int>();
            // ret is true only when ParseDictionary reports a positive count. The lookups below
            // run either way, so a failed parse leads to KeyNotFoundException from GetConstVal.
            bool ret = 0 < TableReader.ParseDictionary(LoadContent(resFile), constValues);

            for (int i = 0; i < starUpExpNeed.Length; ++i)
            {
                starUpExpNeed[i] = GetConstVal("equip_star" + (i + 1));
            }

            // The loop is bounded by starUpMatItemExp.Length but writes both arrays, so both must
            // keep the same length (4).
            for (int i = 0; i < starUpMatItemExp.Length; ++i)
            {
                // These keys are zero-based, StarupItemId0 to StarupItemId3, unlike the one-based
                // equip_star keys above.
                starUpMatItemId[i] = GetConstVal("StarupItemId" + i);
                starUpMatItemExp[i] = GetConstVal("StarupItemExp" + i);
            }
            startHeroes[0] = GetConstVal("first_summon_hero");
            startHeroes[1] = GetConstVal("second_summon_hero");
            startHeroes[2] = GetConstVal("third_hero");

            // Pushes const values into static fields of other classes, so those classes see them
            // only after this method has run.
            SoulBoxInfo.showVipLv = GetConstVal("soulbox_vip_view");
            SoulBoxInfo.buyVipLv = GetConstVal("soulbox_vip_buy");
            SoulBoxInfo.boxPrice = GetConstVal("soulbox_price");
            maxLegionLevel = GetConstVal("legion_lv_limit");
            // Keeps LevelInfo.MaxLevel equal to maxLegionLevel after each load.
            LevelInfo.MaxLevel = maxLegionLevel;
            return ret;
        }

        public static int GetConstVal(string keyName)
        {
            // Uses the indexer rather than TryGetValue, so a key missing from const_values throws
            // KeyNotFoundException instead of returning a default.
            return constValues[keyName];
        }

        public static bool LoadStringTable(string resFile)
        {
            stringTable = new Dictionary<string, string>();
            return 0 < TableReader.ParseDictionary(LoadContent(resFile), stringTable);
        }

        public static string GetStr(string strKey)
        {
            // A missing key returns the key itself, so untranslated text shows up as its key
            // rather than failing.
            if (stringTable.ContainsKey(strKey))
                return stringTable[strKey];
            return strKey;
        }

        public static string GetFormatStr(string strKey, params object[] args)
        {
            // When the key is missing, the key itself becomes the format string, and any braces in
            // it are then parsed by string.Format.
            return string.Format(GetStr(strKey), args);
        }

        public static string LoadVersion()
        {
            // Reads the "zyver" resource through the current loader. Empty or missing text makes
            // the version the literal string "null".
            string text = LoadContent("zyver");
            if (string.IsNullOrEmpty(text))
            {
                Comm.verRes = "null";
            }
            else
            {
                // Splits only on "\r\n" and keeps the first non-empty line, trimmed.
                string[] words = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Comm.verRes = words[0].Trim();
            }
            return Comm.verRes;
        }


        public static void Clear()
        {
        }

        /// <summary>
        /// The total exp is decompositionValue times cnt. It is split greedily into star-up
        /// material items, largest index first.
        /// </summary>
        public static List<ItemData> DecomposeItem(int itemId, int cnt)
        {
            int expValue = ItemInfo.table[itemId].decompositionValue * cnt;

            List<ItemData> items = new List<ItemData>();

            // Example with exp values {10, 50, 100, 500} and expValue 670: index 3 gives 1 item
            // with 170 left, index 2 gives 1 with 70 left, index 1 gives 1 with 20 left, and index
            // 0 gives 2 with 0 left.
            for (int i = starUpMatItemId.Length - 1; i >= 0; i--)
            {
                if (expValue >= starUpMatItemExp[i])
                {
                    ItemData id = new ItemData();
                    id.itemId = starUpMatItemId[i];
                    id.count = expValue / starUpMatItemExp[i];
                    // The remainder carries to the next smaller item. Anything left below
                    // starUpMatItemExp[0] produces no item and is dropped.
                    expValue %= starUpMatItemExp[i];
                    items.Add(id);
                }
            }

            return items;
        }

        public static void InitData()
        {
            LoadStaticDataTables();
        }

        public static string LoadFromFile(string res)
        {
            Console.WriteLine("BeginLoad {0}", res);
            // The name is lowercased before the path is built. File.ReadAllText throws when the
            // file is absent, while LoadFromResource returns null.
            return File.ReadAllText(filePath + res.ToLower() + ".txt");
        }

        public static string LoadFromResource(string res)
        {
            // Unity's Resources.Load takes a path without extension. The "as" cast yields null
            // when the asset is not a TextAsset.
            TextAsset asset = Resources.Load("staticdata/" + res.ToLower()) as TextAsset;
            return (null == asset)?(null):(asset.text);
        }

        public static string LoadFromDownload(string res)
        {
            // A downloaded file, when present, takes precedence over the copy bundled in
            // Resources.
            string downPaths = downPath + "staticdata/" + res.ToLower() + ".txt";
            if (System.IO.File.Exists(downPaths))
                return File.ReadAllText(downPaths);
            else
            {
                return LoadFromResource(res);
            }

        }


        public static void LoadStaticDataTables()
        {
            // Set before any table is read, so every LoadContent call below reads files under
            // filePath.
            LoadContent = LoadFromFile;

            // 先读这个
            Console.WriteLine("Load PropertyTransform {0}", PropertyTransform.Load("proptransform"));

            Console.WriteLine("Load PropertyToFightScore {0}", PropertyToFightScore.Load("fightscore"));
            Console.WriteLine("Load VipInfo {0}", VipInfo.Load("vip"));
            Console.WriteLine("Load ChargeInfo {0}", ChargeInfo.Load("charge"));
            Console.WriteLine("Load LevelInfo {0}", LevelInfo.Load("level"));

            Console.WriteLine("Load HeroInfo {0}", HeroInfo.Load("hero"));
            Console.WriteLine("Load HeroQualityInfo {0}", HeroQualityInfo.Load("hero_quality"));

            Console.WriteLine("Load MonsterInfo {0}", MonsterInfo.Load("monster"));

            Console.WriteLine("Load SkillInfo {0}", SkillInfo.Load("skill"));
            Console.WriteLine("LoadGuildSkill {0}", GuildSkill.Load("guild_skill"));

            Console.WriteLine("Load BuffInfo {0}", BuffInfo.Load("buff"));

            Console.WriteLine("Load ItemInfo {0}", ItemInfo.Load("item"));

            Console.WriteLine("Load EquipmentInfo {0}", EquipmentInfo.Load("equipment"));
            // Fills EquipmentInfo.levelUpGold directly through TableReader instead of through a
            // Load method.
            Console.WriteLine("Load EquipmentLevelUpCost {0}", TableReader.ParseDictionary(
                LoadContent("equipment_levelup_cost"), EquipmentInfo.levelUpGold));

            Console.WriteLine("Load Formula {0}", Formula.Load("formula"));
            Console.WriteLine("Load MapInfo {0}", MapInfo.Load("maptable"));

            Console.WriteLine("Load StageInfo {0}", StageInfo.Load("stage"));

            Console.WriteLine("Load MapStarBox {0}", ItemBoxInfo.Load("mapstarbox"));
            Console.WriteLine("Load QuestInfo {0}", QuestInfo.Load("quest"));
            Console.WriteLine("Load LegionInfo {0}", LegionInfo.Load("legion"));
            Console.WriteLine("Load LegionSkillInfo {0}", LegionSkillInfo.Load("legionskill"));
            Console.WriteLine("Load LadderGiftInfo {0}", LadderGiftInfo.Load("laddergift"));
            Console.WriteLine("Load RobAwardInfo {0}", RobAwardInfo.Load("robaward"));

            Console.WriteLine("Load FarMonsterInfo {0}", FarMonsterInfo.Load("farmonster"));
            Console.WriteLine("Load FarAwardInfo {0}", FarAwardInfo.Load("faraward"));

            Console.WriteLine("Load PredestineInfo {0}", PredestineInfo.Load("predestine"));

            Console.WriteLine("Load SkillLevelUpCostInfo {0}", SkillLevelUpCostInfo.Load("skilllevelupcost"));
            Console.WriteLine("Load CheckInReward {0}", CheckInInfo.ReloadCheckInTable());
            Console.WriteLine("Load LevelReward {0}", LevelRewardInfo.Load("reward_level"));
            Console.WriteLine("Load LoginReward {0}", LoginRewardInfo.Load("reward_login"));
            Console.WriteLine("Load CodeGift {0}", CodeGiftInfo.Load("reward_codegift"));
            Console.WriteLine("Load RewardTutorial {0}", TutorialRewardInfo.Load("server/reward_tutorial"));

            // Cleared first because ParseErrCodeString uses Dictionary.Add, which throws on a code
            // that is already present, as it would be on a second run.
            errString.Clear();
            Console.WriteLine("Load ErrCodeString {0}", TableReader.Parse(LoadContent("errstring"), ParseErrCodeString));

            Console.WriteLine("LoadGuildShopNormal {0}", GuildShopInfo.normal.Load("guild_shop0"));
            Console.WriteLine("LoadGuildShopGood {0}", GuildShopInfo.good.Load("guild_shop1"));
            Console.WriteLine("Load DropInfo {0}", DropInfo.Load("server/drop"));

            // Every slot gets a fresh instance, but only slots 1 and 2 are loaded here.
            for (int i = 0; i < BoxPoolInfo.instances.Length; ++i)
                BoxPoolInfo.instances[i] = new BoxPoolInfo();
            Console.WriteLine("Load TicketHeroInfo {0}", BoxPoolInfo.instances[1].Load("server/box1"));
            Console.WriteLine("Load GemHeroInfo {0}", BoxPoolInfo.instances[2].Load("server/box2"));

            Console.WriteLine("Load ShopRefreshTime {0}", ShopRefreshTimeInfo.Load("server/shop_refresh"));

            // Slots 0 to 4 are loaded below, one per ShopType, in the order Normal, Fame, Far,
            // Goblin, WorldBoss.
            for (int i = 0; i < ShopInfo.instances.Length; ++i)
                ShopInfo.instances[i] = new ShopInfo();
            Console.WriteLine("Load ShopInfo {0},{1}", ShopType.Normal, ShopInfo.instances[0].Load("server/shop_normal"));
            Console.WriteLine("Load ShopInfo {0},{1}", ShopType.Fame, ShopInfo.instances[1].Load("server/shop_fame"));
            Console.WriteLine("Load ShopInfo {0},{1}", ShopType.Far, ShopInfo.instances[2].Load("server/shop_far"));
            Console.WriteLine("Load ShopInfo {0},{1}", ShopType.Goblin, ShopInfo.instances[3].Load("server/shop_goblin"));
            Console.WriteLine("Load ShopInfo {0},{1}", ShopType.WorldBoss, ShopInfo.instances[4].Load("server/shop_worldboss"));

            Console.WriteLine("LoadWorldBoss {0}", TableReader.ParseDictionary(LoadContent("server/world_boss"), WorldBoss.bossTable));
            // This result is not logged, unlike the other loads.
            AuctionItemInfo.Load("server/auction");
            Console.WriteLine("Load SoulStoneBox {0}", SoulBoxInfo.Load("server/soul_box"));
            Console.WriteLine("Load SoulStoneBoxItem {0}", SoulBoxItemInfo.Load("server/soul_box_item"));

            homeRoad = new HomeRoad();
            homeRoad.LoadRoadPoint("Scene_Home", 1.0f);
            homeRoad.LoadRoadLine("Scene_Home");

            Console.WriteLine("LoadGuildExp {0}", GuildData.LoadExp("guild_exp"));
            // Const values and strings load here, late in the sequence. GetConstVal, GetStr and
            // the helpers that use them are usable only from this point on.
            Console.WriteLine("LoadConstValues {0}", LoadConstValues("const_values"));
            Console.WriteLine("LoadStringTable {0}", LoadStringTable("string_table"));

            Console.WriteLine("LoadWorldBossReward {0}", WorldBossReward.Load("world_boss_reward"));
            Console.WriteLine("LoadQuestDrop {0}", QuestDrop.Load("server/quest_drop"));

            Console.WriteLine("LoadTimes2Price {0}", Times2Price.Load("times2price"));
            Console.WriteLine("LoadStageEvent {0}", StageEventInfo.Load("server/stage_event"));
            Console.WriteLine("LoadMission {0}", MissionInfo.Load("mission"));

            Console.WriteLine("LoadStory {0}", FightStoryInfo.Load("story"));

            Console.WriteLine("RTPvPMatchFreeHeroConfig {0}", RTPvPMatchFreeHeroConfig.Load("pvpfreehero"));

            Console.WriteLine("ActiveStageInfo {0}", ActiveStageInfo.Load("activity_pve"));
            Console.WriteLine("InviteeAwardInfo {0}", InviteeAwardInfo.Load("invite_award"));

            Console.WriteLine("TreasureDisc {0}", TreasureDisc.Load("server/treasure_disc"));
            Console.WriteLine("TreasureItemConf {0}", TreasureItemConf.Load("server/treasure_item"));

            // The version is read last and logged with the others.
            Console.WriteLine("LoadVersion {0}", LoadVersion());
        }

        public static void ParseErrCodeString(int lineIdx, string[] fields)
        {
            if (0 == lineIdx)
                return;
            int idx = 0;
            int h = Convert.ToInt32(fields[idx++]);
            errString.Add(h, fields[idx++]);
        }

        /// <summary>
        /// Returns a quadrant code: 1 for up-right, 3 for up-left, 5 for down-left, 7 for
        /// down-right, and 0 when the positions are equal. Equal x goes to the left branch and
        /// equal y to the down branch, so (0,0) to (10,0) gives 7.
        /// </summary>
        public static int CalcDir(Vector3 posFrom, Vector3 posTo)
        {
            int dir = 0;

            if (posFrom == posTo)
                return 0;
            if (posTo.x > posFrom.x)
            {
                if (posTo.y > posFrom.y)
                    dir = 1;
                else
                    dir = 7;
            }
            else
            {
                if (posTo.y > posFrom.y)
                    dir = 3;
                else
                    dir = 5;
            }

            return dir;
        }

        /// <summary>
        /// Returns one of eight 45-degree sectors numbered counterclockwise: 0 right, 2 up, 4 left,
        /// 6 down. Atan of the slope lies in (-π/2, π/2), and the left half mirrors x so the same
        /// thresholds apply. From (0,0) to (10,10) the slope is 1, Atan gives π/4, and the result
        /// is 1.
        /// </summary>
        public static int CalcDir8(Vector3 posFrom, Vector3 posTo)
        {
            if (posFrom == posTo)
                return 0;
            if (posTo.x > posFrom.x)
            {
                float k = Mathf.Atan((posTo.y - posFrom.y) / (posTo.x - posFrom.x));
                if (k > -Mathf.PI / 8 && k < Mathf.PI / 8)
                {
                    return 0;
                }
                else if (k > Mathf.PI / 8 && k < 3 * Mathf.PI / 8)
                {
                    return 1;
                }
                else if (k > -3 * Mathf.PI / 8 && k < -Mathf.PI / 8)
                {
                    return 7;
                }
                else if (k > 3 * Mathf.PI / 8)
                {
                    return 2;
                }
                else
                {
                    return 6;
                }
            }
            else
            {
                // When x is equal, this divisor is 0, so the slope is ±Infinity and Atan gives
                // ±π/2. A target straight above gives 2 and one straight below gives 6.
                float k = Mathf.Atan((posTo.y - posFrom.y) / (posFrom.x - posTo.x));
                if (k > -Mathf.PI / 8 && k < Mathf.PI / 8)
                {
                    return 4;
                }
                else if (k > Mathf.PI / 8 && k < 3 * Mathf.PI / 8)
                {
                    return 3;
                }
                else if (k > -3 * Mathf.PI / 8 && k < -Mathf.PI / 8)
                {
                    return 5;
                }
                else if (k > 3 * Mathf.PI / 8)
                {
                    return 2;
                }
                else
                {
                    return 6;
                }
            }
        }

        public static HeroShortData ConvertHeroData(HeroData hd)
        {
            // Copies only heroId, quality, level and star. No other HeroData field is carried
            // over.
            return new HeroShortData() { heroId = hd.heroId, quality = hd.quality, level = hd.level, star = hd.star };
        }

        /// <summary>
        /// Exactly four fight types count as PvE: PVE, FAR, GUILD and WORLDBOSS.
        /// </summary>
        public static bool IsPVEFight(FightType type)
        {
            return type == FightType.PVE || type == FightType.FAR || type == FightType.GUILD || type == FightType.WORLDBOSS;
        }

        /// <summary>
        /// Splits expValue into exp items using ExpItemExp{i} and ExpItemId{i}, from i = 3 down to
        /// 0. Because the smallest item rounds up, the items cover at least expValue. Example: with
        /// ExpItemExp0 = 100 and larger items above 250, 250 gives 2 of item 0 with 50 left,
        /// rounded up to 3.
        /// </summary>
        public static List<ItemData> CalExpItem(int expValue)
        {
            List<ItemData> items = new List<ItemData>();
            for (int i = 3; i >= 0; i--)
            {
                int itemExp = GetConstVal("ExpItemExp" + i);
                // Strictly greater: a value exactly equal to an item's exp skips that item and
                // falls to the smaller ones; the smallest item takes any positive remainder.
                if (expValue > itemExp || (i == 0 && expValue > 0))
                {
                    ItemData id = new ItemData();
                    id.itemId = GetConstVal("ExpItemId" + i);
                    id.count = expValue / itemExp;
                    expValue %= itemExp;
                    if (i == 0 && expValue > 0)
                    {
                        // The round-up happens only for the smallest item. A leftover after a
                        // larger item is passed down the loop instead.
                        id.count++;
                    }
                    items.Add(id);
                }
            }

            return items;
        }

        public static int GetGemSkillCost(int nowCount)
        {
            // Looks up the price for count nowCount + 1, so a caller that has used 0 gets the
            // entry for 1.
            return Times2Price.GetGemSkillCost(nowCount + 1);
        }

        /// <summary>
        /// An index of 1 reads second_hero_1 and 3 reads second_hero_3. An index of 2, or any other
        /// value, reads second_summon_hero.
        /// </summary>
        public static int GetNewbieTankID(int selectIndex) {
            if (selectIndex == 1) {
                return StaticData.GetConstVal("second_hero_1");
            } else if (selectIndex == 2) {
                return StaticData.GetConstVal("second_summon_hero");
            } else if (selectIndex == 3) {
                return StaticData.GetConstVal("second_hero_3");
            }
            return StaticData.GetConstVal("second_summon_hero");
        }
    }
}

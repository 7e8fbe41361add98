/*
 * Holds the stage, monster and drop tables, each parsed row by row from a text resource by
 * TableReader into static dictionaries, plus the weighted-random helpers they use. Stage rows
 * depend on maps and items already being loaded: each stage is appended to its MapInfo's stages
 * list and may add itself to an item's stages list. Stage order within a map is positional, since
 * the prev and next lookups index the per-map lists with stageNo. BoxRateInfo and RandInfo both
 * draw a number below the total weight and walk the weights in order, subtracting as they go;
 * DropInfo extends RandInfo with fixed drops and more slots.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
	public class StageInfo
	{
		// stage id
		public int stageId;
		// stage name
		public string stageName;
		// map type
		public int mapType;
		// map no
		public int mapChapter;
		// no in the map
		public int stageNo;
		// can battle times every day
		public int timesPerDay;
		// exp total when clear
		public int rewardExp;
		// gold total when clear
		public int rewardGold;
		// drop item rate for event reward
		public int eventRate;
		// cond for 2 stars get
		public int star2cond;
		public int star2param;
		// cond for 3 stars get
		public int star3cond;
		public int star3param;
		// hero exp
		public int heroExp;
		// drop group id
		public int dropId;
		// monster data [3][3]
		public int[,] monsterId = new int[3, 3];
		// hero strength need
		public int strengthNeed;
		// item 1,2,3,4,5 for show
		public int[] showDrop = new int[5];
        // start point
        public int startPoint;
        // Monster number at 1,2,3
        public int[] monsterPoint = new int[3];
		public List<QuestDrop> questDrop;
		// stage description
		public string stageDesc;

		public static Dictionary<int, StageInfo> table;
		/// <summary>
		/// Keyed by map id; each list keeps the file order of that map's stages, which the
		/// next-stage lookups treat as stageNo order.
		/// </summary>
		public static Dictionary<int, List<StageInfo>> tableInMap;

		public int mapId { get { return MapInfo.GetMapID(mapType, mapChapter); } }
		public int prevStageId
		{
			get
			{
				// stageNo is 1-based, so stage 3 reads index 1 of the map's list, which holds
				// stage 2 when rows are in order.
				if (stageNo > 1)
					return MapInfo.table[mapId].stages[stageNo - 2];
				return 0;
			}
		}
		public StageInfo prevStage
		{
			get
			{
				if (stageNo > 1)
				{
					return table[prevStageId];
				}
				else
				{
					if (mapChapter == 1)
						return null;
					// For the first stage of a later chapter, the previous stage is the last stage
					// of the previous chapter's map of the same type.
					return table[MapInfo.table[mapId].prevMap.lastStageId];
				}
			}
		}
		public int nexStageId
		{
			get
			{
				// Index stageNo holds stage stageNo+1; the last stage gives 0.
				if (stageNo < tableInMap[mapId].Count)
					return tableInMap[mapId][stageNo].stageId;
				return 0;
			}
		}
		public StageInfo nextStage
		{
			get
			{
				if (stageNo < tableInMap[mapId].Count)
					return tableInMap[mapId][stageNo];
				return null;
			}
		}

		/// <summary>
		/// Every positive id in the grid must exist in MonsterInfo.table, or the lookup throws; the
		/// result is 0 when no boss is placed.
		/// </summary>
		public int GetPlatformMonsterId()
		{
			// 从后往前找一个BOSS角色
			for (int i = 2; i >= 0; i--)
				for (int j = 2; j >= 0; j--)
					if (monsterId[i, j] > 0 && MonsterInfo.table[monsterId[i, j]].isBoss)
						return monsterId[i, j];
			return 0;
		}

		/// <summary>
		/// Each entry whose questId matches gets its own roll against its rate, e.g. a rate of 30
		/// passes on a roll below 30; the first passing entry wins, and a null list gives null.
		/// </summary>
		public ItemData GetQuestDrop(int questId)
		{
			if (null != questDrop)
			{
				foreach (QuestDrop qd in questDrop)
				{
					if (qd.questId == questId)
					{
						if (Timer.rand.Next100() < qd.rate)
						{
							return qd.item;
						}
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Reads a fixed column order; the monster grid takes nine columns, filled row by row.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
			if (lineIdx == 0)
				return;
			StageInfo si = new StageInfo();
			int i = 0;
			si.stageId = Convert.ToInt32(fields[i++]);
			si.stageName = fields[i++];
			si.mapType = Convert.ToInt32(fields[i++]);
			si.mapChapter = Convert.ToInt32(fields[i++]);
			si.stageNo = Convert.ToInt32(fields[i++]);
			si.timesPerDay = Convert.ToInt32(fields[i++]);
			si.rewardExp = Convert.ToInt32(fields[i++]);
			si.rewardGold = Convert.ToInt32(fields[i++]);
			si.eventRate = Convert.ToInt32(fields[i++]);
			si.star2cond = Convert.ToInt32(fields[i++]);
			si.star2param = Convert.ToInt32(fields[i++]);
			si.star3cond = Convert.ToInt32(fields[i++]);
			si.star3param = Convert.ToInt32(fields[i++]);
			si.heroExp = Convert.ToInt32(fields[i++]);
			si.dropId = Convert.ToInt32(fields[i++]);
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					si.monsterId[j, k] = Convert.ToInt32(fields[i++]);
				}
			}
			si.strengthNeed = Convert.ToInt32(fields[i++]);
			for (int j = 0; j < si.showDrop.Length; j++)
			{
				si.showDrop[j] = Convert.ToInt32(fields[i++]);
				// The item-to-stage back-reference is kept only for map types whose enum value is
				// at most MapType.Elite. This lookup needs the stage's map to be loaded already.
				if (si.showDrop[j] > 0 && ItemInfo.table.ContainsKey(si.showDrop[j])
				 	&& MapInfo.table[si.mapId].mapType <= (int)MapType.Elite)
				{
					if (ItemInfo.table[si.showDrop[j]].stages == null)
						ItemInfo.table[si.showDrop[j]].stages = new List<int>();
					ItemInfo.table[si.showDrop[j]].stages.Add(si.stageId);
				}
			}
			si.startPoint = Convert.ToInt32(fields[i++]);
			for (int j = 0; j < si.monsterPoint.Length; j++)
				si.monsterPoint[j] = Convert.ToInt32(fields[i++]);
			si.stageDesc = fields[i++];
			// Dictionary.Add throws on a repeated stageId, and the MapInfo.table lookup below
			// throws if the stage names a map that was not loaded.
			table.Add(si.stageId, si);
			if (!tableInMap.ContainsKey(si.mapId))
				tableInMap[si.mapId] = new List<StageInfo>();
			tableInMap[si.mapId].Add(si);
			// Appended in file order, so rows must be sorted by stageNo within a map for
			// prevStageId and lastStageId to match.
			MapInfo.table[si.mapId].stages.Add(si.stageId);
        }
        public static bool Load(string res)
        {
			table = new Dictionary<int, StageInfo>();
			tableInMap = new Dictionary<int, List<StageInfo>>();
            string content = StaticData.LoadContent(res);
            if (null == content)
                return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }
		
		/// <summary>
		/// The first stage of chapter 1 has no previous stage and is open whenever its map is open.
		/// </summary>
		public static bool IsStageOpen(UserData ud, int stageId)
		{
			if (!table.ContainsKey(stageId))
				return false;
			StageInfo stage = table[stageId];
			if (!MapInfo.IsMapOpen(ud, stage.mapId))
				return false;
			StageInfo preStage = stage.prevStage;
			if (null == preStage)
				return true;
			if (ud.GetStageStars(preStage.stageId) > 0)
				return true;
			return false;
		}
		
		/// <summary>
		/// A stage with no record in the user's stage data passes at once, before the daily-times
		/// and map checks.
		/// </summary>
		public static bool CheckStageLimit(UserData ud, int stageId)
		{
			if (!table.ContainsKey(stageId))
				return false;
			if (!ud.stages.ContainsKey(stageId))
				return true;
			StageInfo si = table[stageId];
			// times limit
			if (si.timesPerDay > 0 && ud.stages[stageId].times >= si.timesPerDay)
			{
				return false;
			}
			if (!MapInfo.table.ContainsKey(si.mapId))
				return false;
			return true;
		}
		
		public static List<int> GetAllMonsterInStage(int stageId)
		{
			List<int> monsters = new List<int>();
			if (table.ContainsKey(stageId))
			{
				StageInfo si = table[stageId];
				// foreach walks the 2D array row by row; empty slots are skipped, while repeated
				// ids are kept once per slot.
				foreach (int m in si.monsterId)
				{
					if (m > 0)
						monsters.Add(m);
				}
			}
			return monsters;
		}
    }

	public class BuffIDLevelPair
	{
		public int buffId;
		public int buffLevel;
	}

	public class SkillIDLevelAct
	{
		public int skillId;
		public int skillLevel;
		public int skillAct;
	}

    public class MonsterInfo
    {
		public int monsterId;
		public int level;
		public int visualType;
		public string name;
		public string englishName;
		public int color;			// 品阶
		public int star;
		public int mainpropType;
		public string modelRes;		// 模型
		public string iconRes;		// 图片
		public List<BuffIDLevelPair> inherentBuffs = new List<BuffIDLevelPair>();
		public int fightPosIndex;
		// Character size
		public int modelScale;
		public string modelColor;
		public int modelHeight;
		public int modelWidthIndex;
		public List<SkillIDLevelAct> skills = new List<SkillIDLevelAct>();
		// death voice
		public string deathVoice;
		// kill drop gold
		public int dropGold;
		// kill drop item
		public int dropIndex;
		// talk bubble when born
		public int appearTalk;
		// talk bubble when attack
		public int castTalk;
		// talk bubble when die
		public int dieTalk;
		// is boss
		public bool isBoss;
		// alarm when world boss
		public bool alarm;
		// detailed type
		public int detailedType;
		// fight in which direction
		public int dirType;
		// move animation
		public int moveAct;
		//攻击时停顿效果
		public int standtween;
		// kill drop for guild
		public int guildDrop;
		//怪物不追踪.
		public bool fightNoChase;
		//怪物不随机重新定位.
		public bool idleMove;
		public bool noHurtAct;
		//怪物去掉浮动的血条和怪物的名字
		public bool hideBar;
		//衡量敌人出现概率的参数
		public int freq;
		public int hp2mpRate;
		// AI type
		public int AIType;
		//怪物头上显示的对话内容的号
		public string[] words = new string[5];
		// tips
		public string tips;

		public int standFPS;
		public int walkFPS;

		public static Dictionary<int, MonsterInfo> table;
		
        public FightProperty prop = new FightProperty();
        /// <summary>
        /// Columns up to hp2mpRate are fixed, then prop.ParseInfo reads its own block and returns
        /// the next column index.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
			if (lineIdx == 0)
				return;
			int i = 0;
			MonsterInfo mi = new MonsterInfo();
			mi.monsterId = Convert.ToInt32(fields[i++]);
			mi.name = Convert.ToString(fields[i++]);
			mi.englishName = Convert.ToString(fields[i++]);

			mi.mainpropType = Convert.ToInt32(fields[i++]);
			mi.level = Convert.ToInt32(fields[i++]);
			mi.fightPosIndex = Convert.ToInt32(fields[i++]);

			mi.color = Convert.ToInt32(fields[i++]);
			mi.star = Convert.ToInt32(fields[i++]);

			mi.freq = Convert.ToInt32(fields[i++]);
			mi.hp2mpRate = Convert.ToInt32(fields[i++]);

			i = mi.prop.ParseInfo(fields, i);
			mi.modelRes = fields[i++];
			mi.iconRes = fields[i++];
			// Buffs are written as pairs separated by semicolons, each holding id and level
			// separated by a comma, with full-width separators also accepted; pairs with fewer
			// than two parts or a non-positive id are dropped.
			string []ctrebuff1 = fields[i++].Split(new char[]{';', '；'});
			foreach (string s1 in ctrebuff1)
			{
				string []sArr = s1.Split(new char[]{',', '，'});
				if (sArr.Length < 2)
					continue;
				BuffIDLevelPair cb = new BuffIDLevelPair();
				cb.buffId = Convert.ToInt32(sArr[0]);
				cb.buffLevel = Convert.ToInt32(sArr[1]);
				if (cb.buffId > 0)
				{
					mi.inherentBuffs.Add(cb);
				}
			}
			mi.AIType = Convert.ToInt32(fields[i++]);
			// The first skill slot is read first but added after the other five, and it is added
			// even when its id is 0.
			SkillIDLevelAct slot0 = new SkillIDLevelAct();
			slot0.skillId = Convert.ToInt32(fields[i++]);
			slot0.skillLevel = Convert.ToInt32(fields[i++]);
			slot0.skillAct = Convert.ToInt32(fields[i++]);
			for (int j = 0; j < 5; j++)
			{
				SkillIDLevelAct slot = new SkillIDLevelAct();
				slot.skillId = Convert.ToInt32(fields[i++]);
				slot.skillLevel = Convert.ToInt32(fields[i++]);
				slot.skillAct = Convert.ToInt32(fields[i++]);
				if (slot.skillId > 0)
				{
					mi.skills.Add(slot);
				}
			}
			// 普攻应该放在最后，因为AI的特殊性，若将本表数据放入另一个集合存起来，顺序是有业务意义的
			mi.skills.Add(slot0);
			mi.modelScale = Convert.ToInt32(fields[i++]);
			mi.modelColor = Convert.ToString(fields[i++]);
			mi.modelHeight = Convert.ToInt32(fields[i++]);
			mi.modelWidthIndex = Convert.ToInt32(fields[i++]);
			mi.deathVoice = fields[i++];
			mi.dropGold = Convert.ToInt32(fields[i++]);
			mi.dropIndex = Convert.ToInt32(fields[i++]);
			mi.appearTalk = Convert.ToInt32(fields[i++]);
			mi.castTalk = Convert.ToInt32(fields[i++]);
			mi.dieTalk = Convert.ToInt32(fields[i++]);
			mi.isBoss = Convert.ToInt32(fields[i++]) != 0 ? true : false;
			mi.alarm = Convert.ToInt32(fields[i++]) != 0 ? true : false;
			mi.detailedType = Convert.ToInt32(fields[i++]);
			mi.moveAct = Convert.ToInt32(fields[i++]);
			mi.standtween = Convert.ToInt32(fields[i++]);
			mi.standFPS = Convert.ToInt32(fields[i++]);
			mi.walkFPS = Convert.ToInt32(fields[i++]);
			mi.dirType = Convert.ToInt32(fields[i++]);
			mi.guildDrop = Convert.ToInt32(fields[i++]);
			mi.fightNoChase = Convert.ToInt32(fields[i++]) != 0 ? true : false;
			// Unlike the flags around it, a 0 in this column sets the field to true.
			mi.idleMove = Convert.ToInt32(fields[i++]) == 0 ? true : false;
			mi.noHurtAct = Convert.ToInt32(fields[i++]) != 0 ? true : false;
			mi.hideBar = Convert.ToInt32(fields[i++]) != 0 ? true : false;
			mi.tips = fields[i++];
			table.Add(mi.monsterId, mi);
        }
        public static bool Load(string res)
        {
			table = new Dictionary<int, MonsterInfo>();
            string content = StaticData.LoadContent(res);
            if (null == content)
                return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }
		/// <summary>
		/// Five positions per sub-team: positions 1 to 5 give 1, 6 to 10 give 2; positions below 1
		/// give 0.
		/// </summary>
		public static int GetSubTeamByPosition(int position)
		{
			if (position < 1)
			{
				return 0;
			}
			return (position - 1) / 5 + 1;
		}
		public static int GetIndexInSubTeamByPosition(int position)
		{
			// 为统一站位，对位置数据进行整理
			int gi = position % 5;
			if (gi == 0)
			{
				gi = 5;
			}
			return gi;
		}
    }

	public class BoxRateInfo
	{
		public List<int> items = new List<int>();
		public List<int> itemsCnt = new List<int>();
		public List<int> itemsRate = new List<int>();
		public int randTimes = 0;
		int totalRate = 0;
		public List<ItemData> itemsAnyway = new List<ItemData>();

		/// <summary>
		/// Expects the roll count first, then entries separated by semicolons; two-part entries
		/// (id, count) are always given, three-part entries (id, count, rate) are weighted, and
		/// other entries are ignored. Any conversion error, including an empty string, is logged
		/// and gives null.
		/// </summary>
		public static BoxRateInfo Parse(string str)
		{
			try
			{
				BoxRateInfo inf = new BoxRateInfo();
				string[] fields = str.Trim('"').Split(new char[] { ';', '；' }, StringSplitOptions.RemoveEmptyEntries);
				inf.randTimes = Convert.ToInt32(fields[0]);
				for (int i = 1; i < fields.Length; i++)
				{
					string[] irf = fields[i].Split(new char[] { ',', '，' });
					if (irf.Length == 2)
					{
						ItemData itd = new ItemData();
						itd.itemId = Convert.ToInt32(irf[0]);
						itd.count = Convert.ToInt32(irf[1]);
						inf.itemsAnyway.Add(itd);
					}
					else if (irf.Length == 3)
					{
						inf.items.Add(Convert.ToInt32(irf[0]));
						inf.itemsCnt.Add(Convert.ToInt32(irf[1]));
						int rate = Convert.ToInt32(irf[2]);
						inf.itemsRate.Add(rate);
						inf.totalRate += rate;
					}
				}
				return inf;
			}
			catch (Exception)
			{
				Console.WriteLine("Invalid BoxRateInfo {0}", str);
			}
			return null;
		}

		/// <summary>
		/// Each of randTimes draws picks a number below totalRate and walks the weights; with rates
		/// 10, 30, 60 a draw of 25 skips the first (25-10=15) and takes the second. The guaranteed
		/// items come first in the result.
		/// </summary>
		public List<ItemData> GetRandResult()
		{
			List<ItemData> result = new List<ItemData>();
			result.AddRange(itemsAnyway);
			for (int i = 0; i < randTimes; i++)
			{
				int rate = Timer.rand.Next(totalRate);
				for (int j = 0; j < itemsRate.Count; j++)
				{
					if (rate < itemsRate[j])
					{
						ItemData itd = new ItemData();
						itd.itemId = items[j];
						itd.count = itemsCnt[j];
						result.Add(itd);
						break;
					}
					rate -= itemsRate[j];
				}
			}
			return result;
		}
	}

	public class RandInfo
	{
		public delegate int RandomMethod(int min, int max);
		public RandomMethod myRand;

		public int countMin;
		public int countMax;
		public int[] randId;
		public int[] randRate;
		/// <summary>
		/// Summed lazily on the first GetRandResult call; if every rate is 0 it is summed again on
		/// each call.
		/// </summary>
		private int totalRate;

		public List<int> GetRandResult()
		{
			List<int> result = new List<int>();
			if (totalRate == 0)
			{
				for (int i = 0; i < randId.Length; i++)
				{
					totalRate += randRate[i];
				}
			}
			// myRand is treated as exclusive of its upper bound, so countMax + 1 lets countMax
			// itself be drawn.
			int cnt = myRand.Invoke(countMin, countMax + 1);
			for (int c = 0; c < cnt; c++)
			{
				int rate = myRand.Invoke(0, totalRate);
				for (int i = 0; i < randId.Length; i++)
				{
					if (rate < randRate[i])
					{
						result.Add(randId[i]);
						break;
					}
					rate -= randRate[i];
				}
			}
			return result;
		}

		/// <summary>
		/// Number of id and rate column pairs that ParseInfo reads; subclasses override it to read
		/// more.
		/// </summary>
		public virtual int MaxRand()
		{
			return 6;
		}

		/// <summary>
		/// Reads two count columns, then MaxRand() id and rate pairs, and returns the index after
		/// the last column read.
		/// </summary>
		public int ParseInfo(string[] fields, int idx)
		{
			countMin = Convert.ToInt32(fields[idx++]);
			countMax = Convert.ToInt32(fields[idx++]);
			randId = new int[MaxRand()];
			randRate = new int[MaxRand()];
			for (int i = 0; i < MaxRand(); i++)
			{
				randId[i] = Convert.ToInt32(fields[idx++]);
				randRate[i] = Convert.ToInt32(fields[idx++]);
			}
			return idx;
		}

		/// <summary>
		/// Puts back the default generator after myRand has been replaced.
		/// </summary>
		public void ResetRandMethod()
		{
			myRand = Timer.rand.Next;
		}

		public RandInfo()
		{
			myRand = Timer.rand.Next;
			totalRate = 0;
		}
	}

	public class DropInfo : RandInfo
	{
		public int dropId;
		public int[] dropItem = new int[5];

		public static Dictionary<int, DropInfo> table;
		public override int MaxRand()
		{
			return 8;
		}

		public List<int> GetDrop()
		{
			// Random results with id 0 or below are dropped; each positive fixed drop is then
			// inserted at the front, so fixed drops A then B come out as B, A before the random
			// ones.
			List<int> rd = GetRandResult();
			List<int> ds = new List<int>();
			foreach (int i in rd)
			{
				if (i > 0)
				{
					ds.Add(i);
				}
			}
			for (int i = 0; i < dropItem.Length; i++)
			{
				if (dropItem[i] > 0)
				{
					ds.Insert(0, dropItem[i]);
				}
			}
			return ds;
		}

		/// <summary>
		/// One row is the drop id, five fixed drop columns, then the base block, which uses the
		/// overridden MaxRand and so reads eight id and rate pairs.
		/// </summary>
		static void ParseInfo(int lineIdx, string[] fields)
		{
			if (lineIdx == 0)
				return;
			int i = 0;
			DropInfo inf = new DropInfo();
			inf.dropId = Convert.ToInt32(fields[i++]);
			for (int a = 0; a < 5; a++)
			{
				inf.dropItem[a] = Convert.ToInt32(fields[i++]);
			}
			inf.ParseInfo(fields, i);
			table.Add(inf.dropId, inf);
		}
		public static bool Load(string res)
		{
			table = new Dictionary<int, DropInfo>();
			string content = StaticData.LoadContent(res);
			if (null == content)
				return false;
			return TableReader.Parse(content, ParseInfo) > 0;
		}
	}

	public class SkillDescParam
	{
		public double baseValue;
		public double growValue;
	}
}

/*
 * Loads map rows from a text table into a dictionary keyed by map id and into per-type lists, and
 * answers map-order and unlock questions from them. Load resets both tables and the shared MapRoad
 * table, then TableReader feeds each row to ParseInfo. ParseInfo reuses or creates a MapRoad for
 * each scene name. The prev/next and open checks depend on each type's list holding chapters in
 * ascending order, so that chapter N sits at index N-1. StageInfo fills each map's stages list
 * afterwards.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
	public class MapInfo
	{
		public int[] starAward = new int[3];
		// map type
		public int mapType;
		// map name
		public string mapName;
		// map no
		public int mapChapter;
		// limit of heros to save up in team
		public int heroLimit;
		// stages in this map
		public List<int> stages = new List<int>();
		// map description
		public string mapDesc;
		// level limit to enter this map
		public int levelLimit;
		// carbon reset activity
		public int resetActivity;
        // quick pass ticket count need
        public int quickPass;
		// scene name
		public string resName;
		// resource name in ui bin
		public string uiRes;
		/// <summary>
		/// Replaced during parsing by the table's integer column divided by 100, so a value of 130
		/// becomes 1.3.
		/// </summary>
		public float mapScale = 1.3f;
		/// <summary>
		/// Shared between all maps with the same resName through MapRoad.table, so editing it
		/// affects each of those maps.
		/// </summary>
		public MapRoad myMapRoad;
		// boss dropid pair for guild alliance map
		public List<int> guildDrop = new List<int>();
		// need guild level
		public int needGuildLevel;
		public string icon;

		public static Dictionary<int, MapInfo> table;
		/// <summary>
		/// Indexed by mapType; a slot stays null until a row of that type is parsed, and each list
		/// keeps file order.
		/// </summary>
		public static List<MapInfo>[] tableInType;

        /// <summary>
        /// Combines type and chapter, e.g. type 2, chapter 5 gives 2005.
        /// </summary>
        public int mapId { get { return GetMapID(mapType, mapChapter); } }
        /// <summary>
        /// firstStageId and lastStageId throw if StageInfo has not added any stage to this map.
        /// </summary>
        public int firstStageId { get { return stages[0]; } }
        public int lastStageId { get { return stages[stages.Count - 1]; } }
        public MapInfo prevMap
        {
            get
            {
                // GetPrevMapId returns 0 when there is no earlier chapter, and the lookup below
                // then gives null.
                int prevId = GetPrevMapId(mapId);
                if (table.ContainsKey(prevId))
                    return table[prevId];
                return null;
            }
        }
        public MapInfo nexMap
        {
            get
            {
                // Chapters are 1-based, so index mapChapter in the type list holds chapter
                // mapChapter+1 when the rows are in order.
                if (mapChapter < tableInType[mapType].Count)
                    return tableInType[mapType][mapChapter];
                return null;
            }
        }

		public static int GetMapID(int mType, int mIndex)
		{
			// Ids stay distinct only while chapter numbers are below 1000.
			return mType * 1000 + mIndex;
		}

        /// <summary>
        /// Reads columns strictly by position, so every column is consumed even when its value is
        /// not kept, which keeps the later columns aligned.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
			// Row 0 is the header and is skipped.
			if (lineIdx == 0)
				return;
			int i = 0;
			MapInfo info = new MapInfo();
			info.mapName = fields[i++];
			info.mapChapter = Convert.ToInt32(fields[i++]);
			info.heroLimit = Convert.ToInt32(fields[i++]);
			info.mapType = Convert.ToInt32(fields[i++]);
			info.levelLimit = Convert.ToInt32(fields[i++]);
			info.resName = fields[i++].ToLower();
			info.uiRes = fields[i++].ToLower();
			for (int j = 0; j < info.starAward.Length; j++)
			{
				info.starAward[j] = Convert.ToInt32(fields[i++]);
			}
			info.resetActivity = Convert.ToInt32(fields[i++]);
			info.quickPass = Convert.ToInt32(fields[i++]);
			// Splits on both the ASCII comma and the full-width comma; the values are converted to
			// ints only for guild maps.
			string[] gdarr = fields[i++].Split(',', '，');
			if (info.mapType == (int)MapType.Guild) {
				foreach (string gd in gdarr) {
					info.guildDrop.Add(Convert.ToInt32(gd));
				}
			}
			info.needGuildLevel = Convert.ToInt32(fields[i++]);
			info.mapDesc = fields[i++];
			info.icon = fields[i++];
			info.mapScale = Convert.ToInt32(fields[i++]) / 100f;
			// The road data is loaded once per scene name, with the scale of the first map that
			// uses it.
			if(MapRoad.table.ContainsKey(info.resName))
			{
				info.myMapRoad = MapRoad.table[info.resName];
			}
			else
			{
				info.myMapRoad = new MapRoad();
				MapRoad.table.Add(info.resName, info.myMapRoad); 
				info.myMapRoad.LoadRoadPoint(info.resName, info.mapScale);
			}

            // A repeated type and chapter pair makes Dictionary.Add throw.
            table.Add(info.mapId, info);
			if (tableInType[info.mapType] == null)
				tableInType[info.mapType] = new List<MapInfo>();
			tableInType[info.mapType].Add(info);
        }
		public static int GetNextMapId(int mapId)
		{
			MapInfo map = table[mapId];
			// The chapter cap comes from the constant table; a map at or beyond it has no next map
			// and 0 is returned.
			int maxMapChapterOpen = StaticData.GetConstVal("open_map_index");
			if (map.mapChapter >= maxMapChapterOpen)
				return 0;
			int nextMapId = GetMapID(map.mapType, map.mapChapter + 1);
			if(table.ContainsKey(nextMapId))
				return nextMapId;
			return 0;
		}
		public static int GetPrevMapId(int mapId)
		{
			MapInfo map = table[mapId];
			// For chapter 3 this is 2, and list index 1 then holds chapter 2; chapter 1 gives 0
			// and the method returns 0.
			int prevMapId = map.mapChapter - 1;
			if (prevMapId > 0 && prevMapId < tableInType[map.mapType].Count)
				return tableInType[map.mapType][prevMapId-1].mapId;
			return 0;
		}
        public static bool Load(string res)
        {
			table = new Dictionary<int, MapInfo>();
			// Sized by MapType.Max, so a row whose mapType is at or above that value throws when
			// it is stored.
			tableInType = new List<MapInfo>[(int)MapType.Max];
			MapRoad.table = new Dictionary<string,MapRoad>();
            string content = StaticData.LoadContent(res);
            if (null == content)
                return false;
            // Succeeds only when the reader reports a positive result; a missing resource gives
            // false before any parsing.
            return TableReader.Parse(content, ParseInfo) > 0;
        }
		public static int GetMapHeroLimit(int mapId)
		{
			if (!table.ContainsKey(mapId))
				return 0;
			return table[mapId].heroLimit;
		}
		public static int GetMapAttackTeamIdx(int mapId)
		{
			if (!table.ContainsKey(mapId))
				return 0;
			if ((int)MapType.Activity == table[mapId].mapType)
			{
				return (int)TeamIdx.Attack2;
			}
			else if ((int)MapType.Far == table[mapId].mapType)
			{
				return (int)TeamIdx.AttackFar;
			}
			else
			{
				// Any hero limit uses the player's own team; a limit other than 5 only changes how
				// many of its heroes are created.
				if (table[mapId].heroLimit == 5)
				{
					return (int)TeamIdx.Attack;
				}
				else
				{
					return (int)TeamIdx.Attack;
				}
			}
		}

		/// <summary>
		/// Unknown or capped maps are never open; Normal and Elite maps depend on star records in
		/// UserData; other types pass.
		/// </summary>
		public static bool IsMapOpen(UserData ud, int mapId)
		{
			if (!table.ContainsKey(mapId))
				return false;
			// closed by system
			if (IsMapClosed(mapId))
				return false;
			MapInfo ci = table[mapId];
			if (ci.mapType == (int)MapType.Normal)
			{
				if (ci.mapChapter == 1)
					return true;
				// prevMap is the previous chapter of the same type, and a star count above 0 on
				// its last stage counts as cleared.
				if (ud.GetStageStars(ci.prevMap.lastStageId) > 0)
					return true;
				return false;
			}
			else if (ci.mapType == (int)MapType.Elite)
			{
				// previous normal map clear needed
				int NormalMapId = GetMapID((int)MapType.Normal, ci.mapChapter);
				// The Normal map with the same chapter must exist in the table, or this indexer
				// throws.
				if (ud.GetStageStars(table[NormalMapId].lastStageId) <= 0)
					return false;
				// previous chapter normal map clear needed
				if (ci.mapChapter > 1 && ud.GetStageStars(ci.prevMap.lastStageId) <= 0)
					return false;
				return true;
			}
			return true;		// each daily stage is always open
		}
		public static bool IsMapClosed(int mapId)
		{
			if (!table.ContainsKey(mapId))
				return true;
			MapInfo ci = table[mapId];
			int MaxMapChapterOpen = StaticData.GetConstVal("open_map_index");
			// A cap of 0 or less means no chapter is closed by the cap.
			if (MaxMapChapterOpen > 0 && ci.mapChapter > MaxMapChapterOpen)
			{
				return true;
			}
			return false;
		}
    }
}

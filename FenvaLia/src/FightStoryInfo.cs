/*
 * Parses fight dialogue rows into two nested lookups, from stage id to sub-type to an ordered list
 * of lines. Type 1 rows go to tableStage and type 2 rows to tableStageOnce; other types are read
 * but not stored. Load rebuilds both lookups before parsing, and TableReader.Parse hands each line
 * to ParseInfo. Each list keeps rows in the order ParseInfo receives them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using mmo;

namespace FenvaLia
{    
    public class FightStoryInfo
    {
        public int  type;
        public int stageId;
        public int subType;

        public int timeIndex;
        public int actType;
        public int actHeroId;
        public Vector3 actPosition;
        public int actHeroDir;
        public List<string> actParam;
        public int emotionIndex;
        public float emotionTime;

        public string words;
        public string eWords;

        public static Dictionary<int, Dictionary<int, List<FightStoryInfo>>> tableStage;
        public static Dictionary<int, Dictionary<int, List<FightStoryInfo>>> tableStageOnce;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            FightStoryInfo info = new FightStoryInfo();
            info.type = Convert.ToInt32(fields[pos++]);
            info.stageId = Convert.ToInt32(fields[pos++]);
            info.subType = Convert.ToInt32(fields[pos++]);
            info.timeIndex = Convert.ToInt32(fields[pos++]);
            info.actType = Convert.ToInt32(fields[pos++]);
            info.actHeroId = Convert.ToInt32(fields[pos++]);
            // Position is written as x,y with an ASCII or full-width comma. z is always 0, and
            // with fewer than two parts actPosition keeps its default, the zero vector.
            string[] strList = fields[pos++].Split(",，".ToCharArray());
            if (strList.Length >= 2)
            {
                // Floats use the invariant culture, so a '.' decimal point parses the same under
                // any system locale.
                info.actPosition = new Vector3(Convert.ToSingle(strList[0], CultureInfo.InvariantCulture), Convert.ToSingle(strList[1], CultureInfo.InvariantCulture), 0);
            }
            info.actHeroDir = Convert.ToInt32(fields[pos++]);
            info.actParam = new List<string>();
            // Empty pieces are kept, so a blank cell yields a one-element list holding an empty
            // string.
            foreach (string tmpStr in fields[pos++].Split(",，;；".ToCharArray()))
            {
                info.actParam.Add(tmpStr);
            }
            info.emotionIndex = Convert.ToInt32(fields[pos++]);
            info.emotionTime = Convert.ToSingle(fields[pos++], CultureInfo.InvariantCulture);
            info.words = fields[pos++];
            info.eWords = fields[pos++];
			
            if (info.type == 1)
            {
                // Stage and sub-type buckets are created the first time a row needs them.
                if (!tableStage.ContainsKey(info.stageId))
                {
                    tableStage.Add(info.stageId, new Dictionary<int, List<FightStoryInfo>>());
                }
                if (!tableStage[info.stageId].ContainsKey(info.subType))
                {
                    tableStage[info.stageId].Add(info.subType, new List<FightStoryInfo>());
                }
                tableStage[info.stageId][info.subType].Add(info);
            }
            else if (info.type == 2)
            {
                if (!tableStageOnce.ContainsKey(info.stageId))
                {
                    tableStageOnce.Add(info.stageId, new Dictionary<int, List<FightStoryInfo>>());
                }
                if (!tableStageOnce[info.stageId].ContainsKey(info.subType))
                {
                    tableStageOnce[info.stageId].Add(info.subType, new List<FightStoryInfo>());
                }
                tableStageOnce[info.stageId][info.subType].Add(info);
            }
        }
        /// <summary>
        /// Both lookups are reset first, so a missing resource leaves them empty and returns false;
        /// success means Parse returned more than zero.
        /// </summary>
        public static bool Load(string res)
        {
            tableStage = new Dictionary<int, Dictionary<int, List<FightStoryInfo>>>();
            tableStageOnce = new Dictionary<int, Dictionary<int, List<FightStoryInfo>>>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }
    }
}

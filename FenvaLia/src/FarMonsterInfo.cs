/*
 * Loads a list of monster lineups, each with a fight score, and works out where a run of 15
 * lineups starts for a given score. GetStartIndex reads the static list that Load fills.
 */
using System;
using System.Collections.Generic;
using mmo;


namespace FenvaLia
{
    public class FarMonsterInfo
    {
        public int index;
        /// <summary>
        /// Six monster ids per row, read after the index and fightScore columns.
        /// </summary>
        public int[] monsterIds = new int[6];
        public int fightScore;

        public static List<FarMonsterInfo> table;

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            FarMonsterInfo info = new FarMonsterInfo();
            info.index = System.Convert.ToInt32(fields[i++]);
            info.fightScore = System.Convert.ToInt32(fields[i++]);
            for (int j = 0; j < 6; j ++)
            {
                info.monsterIds[j] = System.Convert.ToInt32(fields[i++]);
            }

            table.Add(info);
        }

        public static bool Load(string res)
        {
            table = new List<FarMonsterInfo>();

            string content = StaticData.LoadContent(res);

            if (content != null)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Finds the first row whose fightScore beats the given score, steps back by the
        /// shilian_forward_stage constant, then clamps so that 15 rows follow. With 40 rows, no row
        /// higher and a constant of 3, the start is 37, which is then pulled back to 25.
        /// </summary>
        public static int GetStartIndex(int fightScore)
        {
            int nextIndex = table.Count;
            for (int i=0;i<table.Count; i++)
            {
                if(table[i].fightScore > fightScore)
                {
                    nextIndex = i;
                    break;
                }
            }
            int startIndex = nextIndex - StaticData.GetConstVal("shilian_forward_stage");
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            if (startIndex + 15 > table.Count)
            {
                startIndex = table.Count - 15;
            }
            return startIndex;
        }
    }
}

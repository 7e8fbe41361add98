/*
 * Loads tip entries and links them into a parent-child tree. Load resets the table and the top
 * list, and ParseInfo records every row and collects the roots. BuildStructure runs only after a
 * successful parse, filling each parent's subInfo.
 */
using System;
using System.Collections.Generic;
using mmo;


namespace FenvaLia
{
    public class StrongerInfo
    {
        public int infoId;
        public int parentId;
        public String content;
        public int linkUI;
        public String linkParam;

        public List<int> subInfo = new List<int>();

        public static Dictionary<int, StrongerInfo> table;

        public static List<int> listTop = new List<int>();

        public static bool Load(string res)
        {
            table = new Dictionary<int, StrongerInfo>();

            listTop = new List<int>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) > 0)
                {
                    BuildStructure();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Columns: infoId, one skipped column, parentId, content, linkUI, linkParam. A parentId of
        /// 0 marks a root.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            StrongerInfo info = new StrongerInfo();

            info.infoId = System.Convert.ToInt32(fields[i++]);
            i++;
            info.parentId = System.Convert.ToInt32(fields[i++]);
            info.content = fields[i++];
            info.linkUI = System.Convert.ToInt32(fields[i++]);
            info.linkParam = fields[i++];

            if (info.parentId == 0)
            {
                listTop.Add(info.infoId);
            }

            table.Add(info.infoId, info);
        }

        /// <summary>
        /// Needs the whole table first, since a child may come before its parent in the file.
        /// Entries whose parentId is not in the table belong neither to a parent nor to listTop.
        /// </summary>
        static void BuildStructure()
        {
            foreach (StrongerInfo info in table.Values)
            {
                if (info.parentId > 0 && table.ContainsKey(info.parentId))
                    table[info.parentId].subInfo.Add(info.infoId);
            }
        }
    }
}

/*
 * Loads per-level experience values into a static array indexed by level. Load allocates the array
 * before parsing, and ParseInfo writes into it by each row's level.
 */
using System;
using mmo;

namespace FenvaLia
{
    public class LevelInfo
    {
        public static int MaxLevel = 90;

        public int exp;

        // Table
        public static LevelInfo[] table;

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int idx = 0;
            // This holds the row's level. Rows at or beyond the table length are
            // skipped without error.
            int level = Convert.ToInt32(fields[idx++]);
            if (level < table.Length)
            {
                LevelInfo info = new LevelInfo();
                info.exp = Convert.ToInt32(fields[idx++]);
                table[level] = info;
            }
        }

        public static bool Load(string res)
        {
            // Slots 0 to 99. This size is set here independently of MaxLevel, and levels with no
            // row stay null.
            table = new LevelInfo[100];
            string val = StaticData.LoadContent(res);
            if (null == val)
                return false;
            return TableReader.Parse(val, ParseInfo) > 0;
        }
    }
}

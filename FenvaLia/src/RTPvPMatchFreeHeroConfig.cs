/*
 * Keeps a date-keyed table of five free hero ids per day and returns the list for today's game
 * day. When today has no row, it falls back to the last row parsed.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class RTPvPMatchFreeHeroConfig
    {
        public int date;
        public int[] heroId = new int[5];

        public static Dictionary<int, RTPvPMatchFreeHeroConfig> table;
        public static RTPvPMatchFreeHeroConfig last;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            RTPvPMatchFreeHeroConfig conf = new RTPvPMatchFreeHeroConfig();

            // The first column is skipped; the date comes from the second.
            pos++;
            conf.date = Convert.ToInt32(fields[pos++]);
            for (int i = 0; i < conf.heroId.Length; i++)
            {
                conf.heroId[i] = Convert.ToInt32(fields[pos++]);
            }

            // last ends up as the final data row read, whatever its date.
            last = conf;
            table.Add(conf.date, conf);

        }
        public static bool Load(string res)
        {
            table = new Dictionary<int, RTPvPMatchFreeHeroConfig>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        public static List<int> GetFreeHeroInfo()
        {
            int date = Timer.GetDay(Timer.GameNow());
            if (table.ContainsKey(date))
            {
                // Returns a new list built from the array, so callers can change it without
                // touching the table.
                return new List<int>(table[date].heroId);
            }
            else
            {
                return new List<int>(last.heroId);
            }
        }
    }
}

/*
 * Loads the daily check-in reward rows and a second table that maps a year-month key to a hero,
 * then patches placeholder rewards with that month's hero. ReloadCheckInTable clears both static
 * collections, parses "reward_checkin" and then "reward_checkin_hero", and only patches rows once
 * both are read. A row whose itemId is 0 is a placeholder: it becomes the hero itself or that
 * hero's soul stone. If the second resource is missing, the method returns false with the first
 * table already filled and unpatched.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class CheckInInfo
    {
        public int dayNum;
        public ItemData item = new ItemData();
        public int vipDouble;

        public static List<CheckInInfo> table = new List<CheckInInfo>();
        private static void ParseInfo(int line, string[] fields)
        {
            // Line index 0 is skipped, so the first row of every table never becomes an entry.
            if (line == 0) return;
            int idx = 0;
            CheckInInfo info = new CheckInInfo();
            info.dayNum = Convert.ToInt32(fields[idx++]);
            info.item.itemId = Convert.ToInt32(fields[idx++]);
            info.item.count = Convert.ToInt32(fields[idx++]);
            info.vipDouble = Convert.ToInt32(fields[idx++]);
            table.Add(info);
        }

        public static Dictionary<int, int> checkInHero = new Dictionary<int, int>();
        public static void ParseCheckInHero(int line, string[] fields)
        {
            if (line == 0) return;
            int idx = 0;
            int date = Convert.ToInt32(fields[idx++]);
            int hero = Convert.ToInt32(fields[idx++]);

            // Dictionary.Add throws on a repeated date key, so each year-month may appear once.
            checkInHero.Add(date, hero);
        }

        public static bool ReloadCheckInTable()
        {
            table.Clear();
            checkInHero.Clear();
            string content = StaticData.LoadContent("reward_checkin");
            if (content == null) return false;
            TableReader.Parse(content, ParseInfo);

            content = StaticData.LoadContent("reward_checkin_hero");
            if (content == null) return false;

            TableReader.Parse(content, ParseCheckInHero);

            // Month fills the last two digits, so month 3 of year Y gives the key Y*100+3,
            // matching the date column of the hero table.
            int key = DateTime.Now.Year * 100 + DateTime.Now.Month;
            if (checkInHero.ContainsKey(key))
            {
                int hero = checkInHero[key];
                int stoneId = HeroInfo.table[hero].soulStoneId;
                foreach (CheckInInfo info in table)
                {
                    // Placeholder rows only: a count of 0 gives the hero id itself, and any other
                    // count keeps that count but sets the item to the hero's soul stone.
                    if (info.item.itemId == 0)
                    {
                        if (info.item.count == 0)
                            info.item.itemId = hero;
                        else
                            info.item.itemId = stoneId;
                    }
                }
            }

            return true;
        }
    }
}

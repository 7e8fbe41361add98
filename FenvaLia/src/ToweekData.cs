/*
 * Per-week casino progress for a user, tagged with a week number counted from a fixed epoch, with
 * a seed helper and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FenvaLia
{
    public class ToweekData
    {
        public int week_id; //周ID
        public int casino_level = 1;  //资源战关卡 1-4
        public int casino_pos = 1; //资源战格子位置 1-12
        public int casino_level_state = 0; //四个关卡第n关是否已完成过，× × × × 下划线表示完成过。
        public List<int> casino_stop_pos = new List<int>();

        /// <summary>
        /// Stamps a new record with the current week.
        /// </summary>
        public ToweekData()
        {
            week_id = GetCurWeekId();
        }
        /// <summary>
        /// Adds the parts: serial 5000, week 3, level 2 give 5000 + 200 + 3 = 5203.
        /// </summary>
        public static int GetCasinoSeed(int serial, int weekId, int level)
        {
            return serial + level*100 + weekId;
        }
        /// <summary>
        /// Counts whole weeks since a fixed local-time epoch. The fractional week is floored
        /// rather than rounded to the nearest integer.
        /// </summary>
        public static int GetCurWeekId()
        {
            return (int)Math.Floor((DateTime.Now - new DateTime(2014, 4, 22, 3, 0, 0)).TotalSeconds / (7 * 24 * 3600));

        }

        /// <summary>
        /// casino_level_state is written before casino_pos, unlike the declaration order;
        /// RestoreFrom reads in this same order, then a count and that many stop positions.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(week_id);
            bw.Write(casino_level);
            bw.Write(casino_level_state);
            bw.Write(casino_pos);
            bw.Write(this.casino_stop_pos.Count);
            foreach (int cp in casino_stop_pos)
                bw.Write(cp);
        }

        /// <summary>
        /// Builds a new casino_stop_pos list, so any earlier entries are dropped.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            week_id = br.ReadInt32();
            casino_level = br.ReadInt32();
            casino_level_state = br.ReadInt32();
            casino_pos = br.ReadInt32();
            int c = br.ReadInt32();
            casino_stop_pos = new List<int>();
            for (int i =0; i < c; ++i)
            {
                int cp = br.ReadInt32();
                casino_stop_pos.Add(cp);
            }
        }

    }
}

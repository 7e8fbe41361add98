/*
 * Describes a dated charge activity: each serial owns a list of award entries, each with a day
 * number, a gem value and items. Load resets the static map and current, then TableReader.Parse
 * calls ParseInfo per row. ParseInfo turns the row's date into a day with Timer.GetDay and appends
 * one AwardInfo4SpecActivity. PackTo and RestoreFrom write and read the list, each entry through
 * its own PackTo/RestoreFrom, after the Period base data.
 */
using System;
using System.Collections.Generic;
using mmo;
using System.IO;

namespace FenvaLia
{
    public class AwardInfo4SpecActivity
    {
        public List<ItemData> items = new List<ItemData>();
        public int gems;
        /// <summary>
        /// Day number produced by Timer.GetDay; GetDateString turns it back with Timer.ToDay before
        /// formatting with fmt.
        /// </summary>
        public int dt;
        public string GetDateString(string fmt)
        {
            return Timer.ToDay(dt).ToString(fmt);
        }
        /// <summary>
        /// Writes gems before dt, the reverse of the table's column order (date, then gems);
        /// RestoreFrom must read in this written order.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(gems);
            bw.Write(dt);
            bw.Write(items.Count);
            foreach (var item in items)
            {
                item.PackTo(bw);
            }
        }

        public void RestoreFrom(BinaryReader br)
        {
            gems = br.ReadInt32();
            dt = br.ReadInt32();
            var cnt = br.ReadInt32();
            // Items are appended, so restoring into a used entry keeps old items.
            for (var i = 0; i < cnt; i++)
            {
                var item = new ItemData();
                item.RestoreFrom(br);
                items.Add(item);
            }
        }
    }
    public class ActivitySpecCharge : Period
    {
        public static ActivitySpecCharge current = null;
        public static Dictionary<int, ActivitySpecCharge> serial2activity = new Dictionary<int, ActivitySpecCharge>(); //序列到对象的映射
        public List<AwardInfo4SpecActivity> listInfo = new List<AwardInfo4SpecActivity>();
        public static bool Load(string res)
        {
            string raw = StaticData.LoadContent(res);
            if (raw == null)
                return false;

            serial2activity = new Dictionary<int, ActivitySpecCharge>();
            current = null;
            int lines = TableReader.Parse(raw, ParseInfo);
            return lines > 0;
        }

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            // Row layout is serial, date text, gems, then five (itemId, count) pairs;
            // Convert.ToDateTime parses with the current culture and throws on unparsable text.
            int ptr = 0;
            int seri = Convert.ToInt32(fields[ptr++]);
            if (!serial2activity.ContainsKey(seri))
                serial2activity.Add(seri, new ActivitySpecCharge());

            var info = new AwardInfo4SpecActivity();
            var date = Convert.ToDateTime(fields[ptr++]);
            info.dt = Timer.GetDay(date);
            info.gems = Convert.ToInt32(fields[ptr++]);

            for (int i = 0; i < 5; ++i)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[ptr++]);
                item.count = Convert.ToInt32(fields[ptr++]);
                // Both id and count must be positive for a slot to count.
                if (item.itemId > 0 && item.count > 0)
                {
                    info.items.Add(item);
                }
            }
            // Entries append in row order, so each serial's listInfo keeps the table's order.
            serial2activity[seri].listInfo.Add(info);
        }

        public override void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);
            bw.Write(listInfo.Count);
            foreach (var info in listInfo)
            {
                info.PackTo(bw); ;
            }
        }

        public override void RestoreFrom(BinaryReader br)
        {
            base.RestoreFrom(br);
            var cnt = br.ReadInt32();
            for (var i = 0; i < cnt; ++i)
            {
                var info = new AwardInfo4SpecActivity();
                info.RestoreFrom(br);
                listInfo.Add(info);
            }
        }
    }
}

/*
 * Loads a consecutive-login activity table into one activity object per serial and serializes an
 * activity's day-to-gift map. Load resets the static map and current, then TableReader.Parse hands
 * each row to ParseInfo. Rows that share a serial fill the same object, and rows that share a day
 * append to that day's list. PackTo and RestoreFrom write and read the same layout after the
 * Period base data.
 */
using System;
using System.Collections.Generic;
using mmo;
using System.IO;

namespace FenvaLia
{
    public class ActivityContinusLogin : Period
    {
        public static ActivityContinusLogin current = null;
        public static Dictionary<int, ActivityContinusLogin> serial2activity = new Dictionary<int, ActivityContinusLogin>();//序列到对象的映射
        /// <summary>
        /// Keyed by the day value from the table's second column; a list holds up to five items per
        /// row, and more when several rows share a day.
        /// </summary>
        public Dictionary<int, List<ItemData>> days2gift = new Dictionary<int, List<ItemData>>();
        public static bool Load(string res)
        {
            string raw = StaticData.LoadContent(res);
            if (raw == null)
                return false;

            serial2activity = new Dictionary<int, ActivityContinusLogin>();
            current = null;
            // Success means Parse reported more than zero lines; a null content string returns
            // false before the static map and current are reset, so earlier data stays.
            int lines = TableReader.Parse(raw, ParseInfo);
            return lines > 0;
        }
        private static void ParseInfo(int lineIdx, string[] fields)
        {
            // 跳过表头
            if (lineIdx == 0)
                return;

            // Row layout is serial, day, then five (itemId, count) pairs, twelve columns read by
            // advancing ptr; Convert.ToInt32 throws on non-numeric text.
            int ptr = 0;
            int seri = Convert.ToInt32(fields[ptr++]);
            if (!serial2activity.ContainsKey(seri))
                serial2activity.Add(seri, new ActivityContinusLogin());

            int days = Convert.ToInt32(fields[ptr++]);
            if (!serial2activity[seri].days2gift.ContainsKey(days))
            {
                serial2activity[seri].days2gift.Add(days, new List<ItemData>());
            }

            for (int i = 0; i < 5; ++i)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[ptr++]);
                item.count = Convert.ToInt32(fields[ptr++]);
                // A pair with a non-positive id or count is an empty slot; e.g. a row
                // "1,3,51005,2,0,0,…" gives day 3 of serial 1 a single item.
                if (item.itemId > 0 && item.count > 0)
                {
                    serial2activity[seri].days2gift[days].Add(item);
                }
            }
        }

        public override void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);
            //1.pack days
            bw.Write(days2gift.Count);
            // Per entry: day, item count, then each item in ItemData.PackTo layout, in dictionary
            // enumeration order.
            foreach (var item in days2gift)
            {
                bw.Write(item.Key);//几天
                bw.Write(item.Value.Count);//列表个数
                foreach (var gift in item.Value)
                {
                    gift.PackTo(bw);//道具信息
                }
            }
        }

        public override void RestoreFrom(BinaryReader br)
        {
            base.RestoreFrom(br);
            var cntCount = br.ReadInt32();
            for (var i = 0; i < cntCount; ++i)
            {
                var day = br.ReadInt32();
                // Dictionary.Add throws on a repeated day, so this expects an object whose
                // days2gift is still empty.
                days2gift.Add(day, new List<ItemData>());
                var cnt = br.ReadInt32();
                for (var j = 0; j < cnt; ++j)
                {
                    var item = new ItemData();
                    item.RestoreFrom(br);
                    days2gift[day].Add(item);
                }
            }
        }
    }
}

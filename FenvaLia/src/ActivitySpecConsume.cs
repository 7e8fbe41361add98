/*
 * Holds a dated consumption activity with the same shape as the charge one: per-serial lists of
 * AwardInfo4SpecActivity entries built from dated rows, with matching load, parse and
 * serialization paths. Load keeps the previous data when content is null; otherwise it resets the
 * map and current before parsing.
 */
using System;
using System.Collections.Generic;
using mmo;
using System.IO;

namespace FenvaLia
{
    //判断是否本期活动的时候，都是依据时间区间来判断
    public class ActivitySpecConsume : Period
    {
        public static ActivitySpecConsume current = null;
        public static Dictionary<int, ActivitySpecConsume> serial2activity = new Dictionary<int, ActivitySpecConsume>(); //序列到对象的映射
        public List<AwardInfo4SpecActivity> listInfo = new List<AwardInfo4SpecActivity>();
        public static bool Load(string res)
        {
            string raw = StaticData.LoadContent(res);
            if (raw == null)
                return false;

            serial2activity = new Dictionary<int, ActivitySpecConsume>();
            current = null;
            int lines = TableReader.Parse(raw, ParseInfo);
            return lines > 0;
        }

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            // Row layout is serial, date, gems, then five (itemId, count) pairs; Timer.GetDay
            // converts the date to a day number.
            int ptr = 0;
            int seri = Convert.ToInt32(fields[ptr++]);
            if (!serial2activity.ContainsKey(seri))
                serial2activity.Add(seri, new ActivitySpecConsume());

            var info = new AwardInfo4SpecActivity();
            info.dt = Timer.GetDay(Convert.ToDateTime(fields[ptr++]));
            info.gems = Convert.ToInt32(fields[ptr++]);

            for (int i = 0; i < 5; ++i)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[ptr++]);
                item.count = Convert.ToInt32(fields[ptr++]);
                // Slots with a non-positive id or count are treated as empty.
                if (item.itemId > 0 && item.count > 0)
                {
                    info.items.Add(item);
                }
            }
            serial2activity[seri].listInfo.Add(info);
        }

        public override void PackTo(BinaryWriter bw)
        {
            base.PackTo(bw);
            // The count prefix tells RestoreFrom how many AwardInfo4SpecActivity records follow.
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
            // Entries are appended, so restoring into a non-empty list keeps the old ones.
            for (var i = 0; i < cnt; ++i)
            {
                var info = new AwardInfo4SpecActivity();
                info.RestoreFrom(br);
                listInfo.Add(info);
            }
        }
    }
}

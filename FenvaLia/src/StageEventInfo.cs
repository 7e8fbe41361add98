/*
 * Reads weighted item drops split into two event types and draws one drop. A coin flip picks the
 * type, then a weighted roll over that type's rows picks the item and a random count. table and
 * totalRate are parallel two-slot arrays indexed by eventType minus one, and Load rebuilds both.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class StageEventInfo
    {
        public int eventType;
        public int itemId;
        public int rate;
        public int cntMin;
        public int cntMax;

        public static List<StageEventInfo>[] table = new List<StageEventInfo>[2];
        static int[] totalRate = new int[2];

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int pos = 0;
            StageEventInfo info = new StageEventInfo();
            info.eventType = Convert.ToInt32(fields[pos++]);
            info.itemId = Convert.ToInt32(fields[pos++]);
            info.rate = Convert.ToInt32(fields[pos++]);
            info.cntMin = Convert.ToInt32(fields[pos++]);
            info.cntMax = Convert.ToInt32(fields[pos++]);

            // eventType must be 1 or 2; any other value indexes outside the two slots and throws.
            if (table[info.eventType - 1] == null)
            {
                table[info.eventType - 1] = new List<StageEventInfo>();
            }
            table[info.eventType - 1].Add(info);
            totalRate[info.eventType - 1] += info.rate;
        }

        public static bool Load(string res)
        {
            table = new List<StageEventInfo>[2];
            totalRate = new int[2];

            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        public static ItemData GetStageEvent()
        {
            ItemData  itemData = new ItemData();
            int type = 0;

            // A Next100() result below 50 selects slot 1 (eventType 2); otherwise slot 0
            // (eventType 1) is used.
            if (Timer.rand.Next100() < 50)
            {
                type = 1;
            }

            // The loop walks the rows, subtracting each rate from the roll. With rates 30 and 70
            // and a roll of 45: 45 is not below 30, leaving 15, which is below 70, so the second
            // row wins. If no row matches, the ItemData keeps its initial fields.
            int rate = Timer.rand.Next(totalRate[type]);
            foreach (StageEventInfo info in table[type])
            {
                if (rate < info.rate)
                {
                    itemData.itemId = info.itemId;
                    itemData.count = Timer.rand.Next(info.cntMin, info.cntMax);
                    break;
                }
                rate -= info.rate;
            }

            return itemData;
        }
    }
}

/*
 * Loads walking dialogue rows, storing type 0 rows in tutorialTalk keyed by their second column
 * and all others in table, then picks one talk for a party by weight. GetTalkInfo filters table by
 * the party's hero ids and rolls against the summed weights. For some types it then fills the hero
 * slots from the party before returning the row.
 */
using System;
using System.Collections.Generic;
using mmo;
 
namespace FenvaLia
{
    public class WalkTalkInfo
    {
        public int talkType;
        public int rate;
        public int heroId1;
        public string words1;
        public int heroId2;
        public string words2;
        public int heroId3;
        public string words3;

        public static List<WalkTalkInfo> table;
        public static Dictionary<int, WalkTalkInfo> tutorialTalk;  // 关卡教程对话

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            WalkTalkInfo info = new WalkTalkInfo();
            int pos = 0;
            info.talkType = Convert.ToInt32(fields[pos++]);
            info.rate = Convert.ToInt32(fields[pos++]);
            info.heroId1 = Convert.ToInt32(fields[pos++]);
            info.words1 = fields[pos++];
            info.heroId2 = Convert.ToInt32(fields[pos++]);
            info.words2 = fields[pos++];
            info.heroId3 = Convert.ToInt32(fields[pos++]);
            info.words3 = fields[pos++];

            // For type 0 the rate column serves as the dictionary key, so a repeated value throws.
            if (info.talkType == 0)
                tutorialTalk.Add(info.rate, info);
            else
                table.Add(info);
        }
        public static bool Load(string res)
        {
            table = new List<WalkTalkInfo>();
            tutorialTalk = new Dictionary<int, WalkTalkInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        public static WalkTalkInfo GetTalkInfo(List<int> listHeroId)
        {
            List<WalkTalkInfo> result = new List<WalkTalkInfo>();
            int totalRate = 0;

            // Fewer than three heroes yields null before any filtering.
            if (listHeroId.Count < 3)
                return null;

            foreach (WalkTalkInfo info in table)
            {
                var i = info;

                if (i.talkType == 0)  // talkType == 0 表示关卡情景对话
                    continue;
                // Type 1 rows qualify only when the party contains both heroId1 and heroId2; other
                // types always qualify.
                if (i.talkType == 1 && (!listHeroId.Contains(i.heroId1) || !listHeroId.Contains(i.heroId2)))
                    continue;

                result.Add(i);
                totalRate += i.rate;
            }

            int rate = Timer.rand.Next(totalRate);
            foreach (WalkTalkInfo info in result)
            {
                var i = info;
                if (rate < i.rate)
                {
                    // Types 2 and 4 draw heroId1 at random from the party, copy it to heroId3, and
                    // redraw heroId2 until it differs from heroId1.
                    if (i.talkType == 2 || i.talkType == 4)
                    {
                        i.heroId1 = listHeroId[Timer.rand.Next(listHeroId.Count)];
                        i.heroId2 = i.heroId1;
                        i.heroId3 = i.heroId1;
                        while (i.heroId2 == i.heroId1)
                            i.heroId2 = listHeroId[Timer.rand.Next(listHeroId.Count)];
                    }
                    else if (i.talkType == 3)
                    {
                        // Type 3 takes the first three party members in list order.
                        i.heroId1 = listHeroId[0];
                        i.heroId2 = listHeroId[1];
                        i.heroId3 = listHeroId[2];
                    }
                    // Hero ids are written into the shared table entry itself, so they stay set on
                    // that row for later callers.
                    return i;
                }
                rate -= i.rate;
            }
            return null;
        }
    }
}

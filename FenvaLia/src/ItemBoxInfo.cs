/*
 * Loads item box contents: each row holds a box id followed by item id and count pairs, kept as
 * ItemData in a dictionary keyed by box id.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    //装备箱数据
    public class ItemBoxInfo
    {
        public int boxId;                      // 装备箱ID
        public List<ItemData> items = new List<ItemData>();  // 获得的道具列表
        public static Dictionary<int, ItemBoxInfo> table;    // 表

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            ItemBoxInfo info = new ItemBoxInfo();
            info.boxId = Convert.ToInt32(fields[0]);

            // For the five-column row 7,101,3,0,0 the loop runs twice, reading columns 1 and 2 and
            // then 3 and 4; the pair with item id 0 is dropped, which leaves one item.
            for (int i = 0; i < fields.Length / 2; i++)
            {
                ItemData award = new ItemData();
                award.itemId = Convert.ToInt32(fields[2 * i + 1]);
                award.count = Convert.ToInt32(fields[2 * i + 2]);
                if (award.itemId > 0)
                    info.items.Add(award);
            }
            // A repeated box id makes Add throw ArgumentException.
            table.Add(info.boxId, info);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, ItemBoxInfo>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;
            return mmo.TableReader.Parse(content, new mmo.LineParser(ParseInfo)) > 0;
        }
    }
}

/*
 * Loads gift-code rewards into a table keyed by upper-cased code type. Load replaces the table,
 * and TableReader calls ParseInfo once per row. Each row holds the code type followed by item id
 * and count pairs.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class CodeGiftInfo
    {
        public string codeType;
        public List<ItemData> giftItems = new List<ItemData>();

        public static Dictionary<string, CodeGiftInfo> table;
        private static void ParseInfo(int line, string[] fields)
        {
            if (line == 0) return;
            int idx = 0;
            CodeGiftInfo info = new CodeGiftInfo();
            // Keys are stored upper-cased, so a lookup must upper-case its code the same way to
            // match.
            info.codeType = Convert.ToString(fields[idx++]).ToUpper();
            // The pair count is half the field count, rounded down; a row of 5 fields gives 2
            // pairs read from fields 1 to 4.
            for (int i = 0; i < fields.Length / 2; i++)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[idx++]);
                item.count = Convert.ToInt32(fields[idx++]);
                // Pairs with an item id of 0 or less are read but not added to the gift.
                if (item.itemId > 0)
                    info.giftItems.Add(item);
            }
            // Dictionary.Add throws on a repeated code type.
            table.Add(info.codeType, info);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<string, CodeGiftInfo>();
            string content = StaticData.LoadContent(res);

            if (content == null)
                return false;
            // True only when TableReader.Parse returns a positive count.
            return TableReader.Parse(content, ParseInfo) > 0;
        }
    }
}

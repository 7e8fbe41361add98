/*
 * Keeps one shared strength-box activity instance and builds a reward list for a user. The list is
 * always two of item 51005, whatever user is passed.
 */
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class ActivityBoxStrength : Period
    {
        public static ActivityBoxStrength current = null;
        public static ActivityBoxStrength single = null;

        /// <summary>
        /// Each call replaces single with a fresh instance and leaves current unchanged.
        /// </summary>
        public static void Init()
        {
            single = new ActivityBoxStrength();
        }
        public List<ItemData> GetStrengthItems(UserData user)
        {
            var items = new List<ItemData>();
            var max = user.GetStrengthMax();
            // 第二档  名贵药水(2个)
            var item = new ItemData();
            item.itemId = 51005;
            item.count = 2;
            items.Add(item);
            return items;
        }
    }
}

/*
 * Maps a purchase or refresh count to the prices of several actions, one column per action, loaded
 * into a table keyed by that count. Every getter returns the exact row for the count when present,
 * otherwise the row parsed last, so counts missing from the file reuse that row's prices. At least
 * one row must have been parsed before a getter meets a missing count, because only ParseInfo sets
 * lastConf.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class Times2Price
    {
        public int times;
        public int priceBuyStr;
        public int priceBuyGold;
        public int priceRefreshShop;
        public int priceRefreshRobShop;
        public int priceRefreshFarShop;
        public int priceResetStage;
        public int priceBuyWorldBoss;
        public int priceGemSkill;
        public int priceBuySkillPoint;
        public int priceBuyWorldChat;
        public int priceRefreshWorldBossShop;

        public static Dictionary<int, Times2Price> table;

        /// <summary>
        /// Set to each row as it is parsed, so it holds the final row in file order, not
        /// necessarily the one with the largest times.
        /// </summary>
        static Times2Price lastConf;

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            // Columns are read in fixed order: times, then eleven prices in the same order as the
            // fields above.
            int pos = 0;
            Times2Price conf = new Times2Price();
            conf.times = Convert.ToInt32(fields[pos++]);
            conf.priceBuyStr = Convert.ToInt32(fields[pos++]);
            conf.priceBuyGold = Convert.ToInt32(fields[pos++]);
            conf.priceRefreshShop = Convert.ToInt32(fields[pos++]);
            conf.priceRefreshRobShop = Convert.ToInt32(fields[pos++]);
            conf.priceRefreshFarShop = Convert.ToInt32(fields[pos++]);
            conf.priceResetStage = Convert.ToInt32(fields[pos++]);
            conf.priceBuyWorldBoss = Convert.ToInt32(fields[pos++]);
            conf.priceGemSkill = Convert.ToInt32(fields[pos++]);
            conf.priceBuySkillPoint = Convert.ToInt32(fields[pos++]);
            conf.priceBuyWorldChat = Convert.ToInt32(fields[pos++]);
            conf.priceRefreshWorldBossShop = Convert.ToInt32(fields[pos++]);

            // A repeated times value makes Dictionary.Add throw.
            table.Add(conf.times, conf);
            lastConf = conf;
        }
        public static bool Load(string res)
        {
            table = new Dictionary<int, Times2Price>();
            string content = StaticData.LoadContent(res);
            if (content == null)
                return false;

            return TableReader.Parse(content, ParseInfo) > 0;
        }

        /// <summary>
        /// Example: with rows for times 1 to 10 in that order, times 4 returns row 4's price and
        /// times 15 returns row 10's.
        /// </summary>
        public static int GetBuyStrCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceBuyStr;
            else
                return lastConf.priceBuyStr;
        }

        public static int GetBuyGoldCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceBuyGold;
            else
                return lastConf.priceBuyGold;
        }

        public static int GetRefreshShopCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceRefreshShop;
            else
                return lastConf.priceRefreshShop;
        }

        public static int GetRefreshRobShopCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceRefreshRobShop;
            else
                return lastConf.priceRefreshRobShop;
        }

        public static int GetRefreshFarShopCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceRefreshFarShop;
            else
                return lastConf.priceRefreshFarShop;
        }

        public static int GetRefreshWorldBossShopCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceRefreshWorldBossShop;
            else
                return lastConf.priceRefreshWorldBossShop;
        }

        /// <summary>
        /// Returns the priceResetStage column under the same exact-or-last rule.
        /// </summary>
        public static int GetRefreshResetStage(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceResetStage;
            else
                return lastConf.priceResetStage;
        }

        public static int GetBuyWorldBossCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceBuyWorldBoss;
            else
                return lastConf.priceBuyWorldBoss;
        }

        public static int GetGemSkillCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceGemSkill;
            else
                return lastConf.priceGemSkill;
        }

        public static int GetBuySkillPointCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceBuySkillPoint;
            else
                return lastConf.priceBuySkillPoint;
        }

        /// <summary>
        /// Like the other getters, it does not bound times, so zero or negative counts also fall
        /// back to the last row unless the file has a row for them.
        /// </summary>
        public static int GetBuyWorldChatCost(int times)
        {
            if (table.ContainsKey(times))
                return table[times].priceBuyWorldChat;
            else
                return lastConf.priceBuyWorldChat;
        }
    }
}

/*
 * Tracks one day's world boss and the damage players deal to it. Init picks the day's stage and
 * the next three bosses from bossTable and clears the damage records. AddNewData feeds each
 * challenge into a best-hit map and a running-total map, and the two Refresh methods rebuild
 * sorted lists from those maps for the rank queries to scan. PackTo writes the boss header and up
 * to ten leaderboard rows, and RestoreFrom reads the same layout back into the lists only.
 * WorldBossReward maps a rank to the first table row whose inclusive range holds it.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace FenvaLia {
    public class WorldBoss {

        public static WorldBoss current = null;

        public int bossId;
        public int stageId;
        public DateTime dtCome;
        public DateTime dtGo;
        public List<int> nextBoss = new List<int>();
        public long hpCur;
        /// <summary>  最高伤害 排行   3/10000</summary>
        public int myRankMax;
        /// <summary>  累计伤害 排行</summary>
        public int myRankTotal;
        /// <summary>  最高伤害  </summary>
        public long myDmgMax;
        /// <summary>  累计伤害  </summary>
        public long myDmgTotal;
        
        /// <summary>
        /// Keyed by usd.serial, this holds the running sum of every challenge's damage, while
        /// dictMaxDamage keeps each player's single best record.
        /// </summary>
        public Dictionary<int, long> dictTotalDamage;
        public Dictionary<int, WBChallengerData> dictMaxDamage;
        public List<WBChallengerData> toplistMax = new List<WBChallengerData>();
        public List<WBChallengerData> toplistTotal = new List<WBChallengerData>();
        /// <summary>
        /// Runs parallel with toplistTotalDamage: the i-th user has the i-th total.
        /// </summary>
        public List<int> toplistTotalUser = new List<int>();
        public List<long> toplistTotalDamage = new List<long>();


        /// <summary>
        /// Init reads keys 1 through Count only, so the keys must run without gaps from 1; an empty
        /// table throws on the modulo.
        /// </summary>
        public static Dictionary<int, int> bossTable = new Dictionary<int, int>();

        /// <summary> 初始化世界BOSS  </summary>
        public void Init(int days, DateTime date)
        {
            // Turns any day count into a key in 1..Count; with Count 7 and days 10, 10 % 7 + 1 =
            // 4. The loop below continues from the same variable, giving keys 5, 6 and 7 for the
            // next bosses.
            days %= FenvaLia.WorldBoss.bossTable.Count;
            days++;
            stageId = FenvaLia.WorldBoss.bossTable[days];
            // The boss is the monster in the first slot of the stage's monsterId grid.
            bossId = StageInfo.table[stageId].monsterId[0, 0];
            // Arrival and departure are 05:00 and 22:00 on the given date's day, whatever time of
            // day the date carries.
            dtCome = date.Date.AddHours(5);
            dtGo = date.Date.AddHours(22);
            for (int i = 0; i < 3; i++)
            {
                // Keeps the key in 1..Count. With Count 7, after key 3 this step gives 3 % 7
                // + 1 = 4.
                days %= FenvaLia.WorldBoss.bossTable.Count;
                days++;
                int sId = FenvaLia.WorldBoss.bossTable[days];
                int bId = StageInfo.table[sId].monsterId[0, 0];
                nextBoss.Add(bId);
            }
            dictMaxDamage = new Dictionary<int, WBChallengerData>();
            dictTotalDamage = new Dictionary<int, long>();
            RefreshToplistMax();
            RefreshToplistTotal();

        }
        /// <summary>
        /// // bossId, stageId, dtCome ticks, dtGo ticks, hpCur
        /// // nextBoss.count
        /// // nextBoss values
        /// // toplistMax.count
        /// // foreach( WBChallengerData
        /// // foreach( toplistTotalDamage.Write()
        /// // foreach( WBChallengerData   // toplistMax.count
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(bossId);
            bw.Write(stageId);
            bw.Write(dtCome.Ticks);
            bw.Write(dtGo.Ticks);
            bw.Write( hpCur );
            bw.Write(nextBoss.Count);
            foreach (int v in nextBoss)
            {
                bw.Write(v);
            }
            // Writes at most ten rows. Each row pairs the i-th best-hit record with the i-th
            // total-ranked user's total and best record, so both total lists need at least as many
            // entries as toplistMax, and each of those users needs a dictMaxDamage entry.
            int totalCount = Math.Min(10, toplistMax.Count);
            bw.Write(totalCount);
            for (int i = 0; i < totalCount; i++)
            {
                toplistMax[i].PackTo(bw);
                bw.Write(toplistTotalDamage[i]);
                dictMaxDamage[toplistTotalUser[i]].PackTo(bw);
            }
        }

        public void RestoreFrom(BinaryReader br)
        {
            bossId = br.ReadInt32();
            stageId = br.ReadInt32();
            dtCome = new DateTime(br.ReadInt64());
            dtGo = new DateTime(br.ReadInt64());
            hpCur = br.ReadInt64();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                nextBoss.Add(br.ReadInt32());
            }
            // Reads PackTo's rows; the second record of each row goes to toplistTotal with its
            // damage replaced by the packed total. The dictionaries are not rebuilt here.
            int cnt = br.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                WBChallengerData d = new WBChallengerData();
                d.RestoreFrom(br);
                toplistMax.Add(d);
                long damage = br.ReadInt64();
                WBChallengerData d2 = new WBChallengerData();
                d2.RestoreFrom( br);
                d2.damage = damage;
                toplistTotal.Add(d2);
            }
        }
        /// <summary>  伤害排序  </summary>
        public void RefreshToplistMax()
        {
            List<int> ary = new List<int>(dictMaxDamage.Keys);
            // Orders by damage, highest first, and breaks ties by the lower serial; damages
            // {7:500, 3:500, 9:800} sort as 9, 3, 7.
            ary.Sort(delegate(int left, int right)
            {
                if (dictMaxDamage[left].damage > dictMaxDamage[right].damage)
                {
                    return -1;
                }
                else if (dictMaxDamage[left].damage < dictMaxDamage[right].damage)
                {
                    return 1;
                }
                else if (left < right)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            });
            toplistMax = new List<WBChallengerData>();
            for (int i = 0; i < ary.Count; i++)
            {
                // Stores the 1-based position on the record itself, so that position is current
                // only as of the latest refresh.
                dictMaxDamage[ary[i]].usd.valueOfList = i + 1;
                toplistMax.Add(dictMaxDamage[ary[i]]);
            }

        }
        public void RefreshToplistTotal()
        {
            // Uses the same ordering as RefreshToplistMax, but on totals, and writes no rank back
            // to any record.
            toplistTotalUser = new List<int>(dictTotalDamage.Keys);
            toplistTotalUser.Sort(delegate(int left, int right)
            {
                if (dictTotalDamage[left] > dictTotalDamage[right])
                {
                    return -1;
                }
                else if (dictTotalDamage[left] < dictTotalDamage[right])
                {
                    return 1;
                }
                else if (left < right)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            });
            toplistTotalDamage = new List<long>();
            for (int i = 0; i < toplistTotalUser.Count; i++)
            {
                toplistTotalDamage.Add(dictTotalDamage[toplistTotalUser[i]]);
            }
        }

        public void AddNewData(WBChallengerData wb, bool refreshToplist)
        {
            bool changed = false;
            if (dictMaxDamage.ContainsKey(wb.usd.serial))
            {
                // A player's best record is replaced only by a strictly higher hit; a tie keeps
                // the earlier record.
                if (dictMaxDamage[wb.usd.serial].damage < wb.damage)
                {
                    dictMaxDamage[wb.usd.serial] = wb;
                    changed = true;
                }
            }
            else
            {
                dictMaxDamage.Add(wb.usd.serial, wb);
                changed = true;
            }
            // With refreshToplist false the sorted lists go stale until a caller runs both Refresh
            // methods; the total below is added either way.
            if (changed && refreshToplist)
                RefreshToplistMax();

            if (dictTotalDamage.ContainsKey(wb.usd.serial))
            {
                dictTotalDamage[wb.usd.serial] += wb.damage;
            }
            else
            {
                dictTotalDamage.Add(wb.usd.serial, wb.damage);
            }
            if( refreshToplist)
                RefreshToplistTotal();
        }

        public int GetRankPercentMax(int user_serial)
        {
            if (dictMaxDamage.ContainsKey(user_serial))
            {
                int i = 0;
                long s = dictMaxDamage[user_serial].damage;
                // Returns a 1-based position: the first listed damage not above the player's. With
                // 800, 500, 500 listed, a 500 player gets 2, shared with the tie. If every listed
                // damage is higher, as on a stale list, it returns Count + 1. A player with no
                // record gets 0.
                for (i = 0; i < toplistMax.Count; i++)
                {
                    if (s >= toplistMax[i].damage)
                        break;
                }
                return 1 + i;
            }
            else
                return 0;
        }
        public int GetRankPercentTotal(int user_serial)
        {
            if (dictTotalDamage.ContainsKey(user_serial))
            {
                int i = 0;
                long s = dictTotalDamage[user_serial];
                // Runs the same scan over the sorted totals.
                for (i = 0; i < toplistTotalDamage.Count; i++)
                {
                    if (s >= toplistTotalDamage[i])
                        break;
                }
                return 1 + i;
            }
            else
                return 0;
        }
        public long GetDmgMax(int user_serial)
        {
            if (dictMaxDamage.ContainsKey(user_serial))
            {
                return dictMaxDamage[user_serial].damage;
            }
            else
                return 0;
        }
        public long GetDmgTotal(int user_serial)
        {
            if (dictTotalDamage.ContainsKey(user_serial))
            {
                return dictTotalDamage[user_serial];
            }
            else
                return 0;
        }

        
    }
    public class WorldBossReward
    {
        public static List<WorldBossReward> table;
        public long rangeLeft;
        public long rangeRight;
        public List<ItemData> items = new List<ItemData>(); 
        public static WorldBossReward GetReward(int rank)
        {
            // Rows are checked in table order and the first whose inclusive range holds rank wins;
            // the result is null when none does.
            for (int i = 0; i < table.Count; i++)
            {
                WorldBossReward v = table[i];
                if (rank >= v.rangeLeft && rank <= v.rangeRight)
                    return v;
            }
            return null;
        }

        public static bool Load(string res)
        {
            table = new List<WorldBossReward>();
            string str = StaticData.LoadContent(res);
            if (str == null)
                return false;
            // Reports success only when TableReader.Parse returns a positive count; an unreadable
            // file leaves the table empty, not null.
            return mmo.TableReader.Parse(str, new mmo.LineParser(ParseInfo)) > 0;
        }

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;
            int off = 0;
            WorldBossReward info = new WorldBossReward();
            // The pre-increment skips fields[0]; the range comes from fields 1 and 2 and the five
            // item id/count pairs from fields 3 to 12.
            info.rangeLeft = Convert.ToInt64(fields[++off]);
            info.rangeRight = Convert.ToInt64(fields[++off]);
            for (int i = 0; i < 5; i++)
            {
                ItemData itm = new ItemData();
                itm.itemId = Convert.ToInt32(fields[++off]);
                itm.count = Convert.ToInt32(fields[++off]);
                // A pair with a zero or negative id or count is dropped, so a row can carry fewer
                // than five items.
                if( itm.itemId > 0 && itm.count > 0 )
                    info.items.Add(itm);
            }
            table.Add(info);
        }
    }
}

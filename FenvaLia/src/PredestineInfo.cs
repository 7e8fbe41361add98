/*
 * Holds hero-combination bonuses, indexed both by their own index and by each hero they list.
 * ParseInfo fills table and tableByheroId together, while Load creates the two empty dictionaries.
 * GetActivePredestines finds which combinations a lineup completes. AddPredestineProp then applies
 * those bonuses to one fighter by looking up the combinations that include its hero id.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class PredestineInfo
    {
        public int index;
        public string name;
        /// <summary>
        /// Five hero ids; 0 marks an unused slot and is skipped in every loop over this array.
        /// </summary>
        public int[] heroes = new int[5];

        // 属性修正
        public int[] propIds = new int[3];
        public int[] propValues = new int[3];

        public string desc;
        public string effectDesc;

        public static Dictionary<int, PredestineInfo> table;
        /// <summary>
        /// Maps a hero id to the indexes of every combination that lists that hero.
        /// </summary>
        public static Dictionary<int, List<int>> tableByheroId;
        /// <summary>
        /// Columns: index, name, five hero ids, three propId/value pairs interleaved, desc,
        /// effectDesc, fifteen in all.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            PredestineInfo predestineinfo = new PredestineInfo();
            predestineinfo.index = System.Convert.ToInt32(fields[i++]);
            predestineinfo.name = fields[i++];

            for (int j = 0; j < predestineinfo.heroes.Length; j++)
            {
                predestineinfo.heroes[j] = System.Convert.ToInt32(fields[i++]);
            }

            for (int j = 0; j < predestineinfo.propIds.Length; j++)
            {
                predestineinfo.propIds[j] = System.Convert.ToInt32(fields[i++]);
                predestineinfo.propValues[j] = System.Convert.ToInt32(fields[i++]);
            }


            predestineinfo.desc = fields[i++];
            predestineinfo.effectDesc = fields[i++];
            
            table.Add(predestineinfo.index, predestineinfo);

            for (int j = 0; j < predestineinfo.heroes.Length; j++)
            {
                int heroID = predestineinfo.heroes[j];
                if (heroID == 0)
                {
                    continue;
                }

                if (tableByheroId.ContainsKey(heroID))
                {
                    tableByheroId[heroID].Add(predestineinfo.index);
                }
                else
                {
                    List<int> tempList = new List<int>();
                    tempList.Add(predestineinfo.index);
                    tableByheroId.Add(heroID, tempList);
                }
            }
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, PredestineInfo>();
            tableByheroId = new Dictionary<int, List<int>>();
            return true;
        }

        /// <summary>
        /// A combination is active when each nonzero hero id in it appears at least once among the
        /// non-null heroes; the counts only record presence. A combination listing 1, 2, 0, 0, 0 is
        /// active for a lineup holding heroes 1, 2 and 7.
        /// </summary>
        public static List<int> GetActivePredestines(HeroData[] heroes)
        {
            List<int> activePredestines = new List<int>();

            // 统计各种英雄数量
            Dictionary<int, int> heroCount = new Dictionary<int, int>();
            foreach (HeroData data in heroes)
            {
                if (data == null)
                {
                    continue;
                }

                if (heroCount.ContainsKey(data.heroId))
                {
                    heroCount[data.heroId] += 1;
                }
                else
                {
                    heroCount.Add(data.heroId, 1);
                }
            }

            // 判断每一个缘分所列的英雄是否都被包含
            foreach (PredestineInfo info in table.Values)
            {
                bool isValide = true;

                for (int i = 0; i < info.heroes.Length; i++)
                {
                    if (info.heroes[i] == 0)
                    {
                        continue;
                    }

                    if (!heroCount.ContainsKey(info.heroes[i]))
                    {
                        isValide = false;
                        break;
                    }

                }
                if (isValide)
                {
                    activePredestines.Add(info.index);
                }
            }

            return activePredestines;
        }

        /// <summary>
        /// 给某个英雄加上激活的缘分的属性加成
        /// </summary>
        /// <param name="fe">本方法将直接操作此战斗实体,加上激活的缘分属性加成</param>
        /// <param name="ids">已将激活的缘分列表</param>
        public static void AddPredestineProp(FightEntity fe, List<int> ids)
        {
            // fe.visualType serves as the hero id key; a fighter whose id is in no combination
            // returns unchanged.
            if(!tableByheroId.ContainsKey(fe.visualType))
            {
                return;
            }

            List<int> pdIds = tableByheroId[fe.visualType];

            foreach(int pdId in pdIds)
            {
                // Only combinations that both contain this hero and appear in ids add their three
                // property values to fe.prop.
                if(ids.Contains(pdId))
                {
                    PredestineInfo info = table[pdId];

                    for(int i = 0; i < info.propIds.Length; i++)
                    {
                        PropertyID id = (PropertyID)info.propIds[i];
                        int v = info.propValues[i];

                        fe.prop.AddPropValueByID(id, v);
                    }
                }
            }
        }
    }
}

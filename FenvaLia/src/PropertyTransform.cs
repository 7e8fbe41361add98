/*
 * Converts the four main attributes of a FightProperty into sub-properties using per-type ratios.
 * ParseInfo may see several rows for one type, each filling one of four attribute slots.
 * TransformMainToSub then adds the scaled values to the same property set.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
    public class PropertyTransform
    {
        public int type;
        /// <summary>
        /// Slots 0 to 3 follow stregth, intelligence, agility and stamina; each slot maps a
        /// property id to a ratio in thousandths.
        /// </summary>
        public Dictionary<int, int>[] subPropIDValue = new Dictionary<int, int>[] { new Dictionary<int, int>(), new Dictionary<int, int>(),
                                                                       new Dictionary<int, int>(), new Dictionary<int, int>() };
        public static Dictionary<int, PropertyTransform> table;

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            PropertyTransform info;

            int mainType = Convert.ToInt32(fields[i++]);
            if (table.ContainsKey(mainType))
            {
                info = table[mainType];
            }
            else
            {
                info = new PropertyTransform();
            }

            info.type = mainType;

            int idx = Convert.ToInt32(fields[i++]);

            // A slot number outside 1 to 4 drops the whole row.
            if (idx < 1 || idx > 4)
                return;

            for (int j = 0; j < 3; j++)
            {
                int prop = Convert.ToInt32(fields[i++]);
                int val = Convert.ToInt32(fields[i++]);
                // Pairs with prop 0 or below are empty; a prop repeated within one slot makes
                // Dictionary.Add throw.
                if (prop > 0)
                {
                    info.subPropIDValue[idx-1].Add(prop, val);
                }
            }

            if (!table.ContainsKey(info.type))
            {
                table.Add(info.type, info);
            }
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, PropertyTransform>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }

        //把武力 智力 敏捷 体力 转到aps中
        public static void TransformMainToSub(int type, FightProperty prop)
        {
            // Types without a row leave prop unchanged.
            if (!table.ContainsKey(type))
                return;

            for (int i = 0; i < 4; i++)
            {
                float val = 0;
                switch (i)
                {
                    case 0:
                        val = prop.stregth;
                        break;
                    case 1:
                        val = prop.intelligence;
                        break;
                    case 2:
                        val = prop.agility;
                        break;
                    case 3:
                        val = prop.stamina;
                        break;
                }

                foreach (KeyValuePair<int, int> p in table[type].subPropIDValue[i])
                {
                    // The ratio is per mille, and Convert.ToInt32 rounds halves to even. Ratio
                    // 1500 with stregth 40 adds 60; ratio 250 with 10 gives 2.5 and adds 2.
                    int v = Convert.ToInt32(p.Value / 1000.0f * val);
                    prop.AddPropValueByID((PropertyID)p.Key, v);
                }
            }
        }
    }
}

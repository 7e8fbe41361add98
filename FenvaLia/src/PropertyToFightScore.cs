/*
 * Loads per-type weights that convert each fight property into score, and looks them up by
 * property id. Load parses one row per mainType into the table. GetPropScoreByID returns the
 * weight for a property, or 0 when the type is missing or the property has no column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using mmo;

namespace FenvaLia
{
    public class PropertyToFightScore
    {
        public int mainType;
        public double hp;
        public double atk;
        public double mAtk;
        public double phdef;
        public double mgdef;
        public double crit;
        public double mCrit;
        public double dodge;
        public double ignorephdef;
        public double ignoremgdef;
        public double haste;
        public double healeffect;
        public double hitrate;
        public double speed;

        /// <summary>
        /// Keyed by mainType; a repeated mainType makes Dictionary.Add throw during load.
        /// </summary>
        public static Dictionary<int, PropertyToFightScore> table;

        public static bool Load(string res)
        {
            table = new Dictionary<int, PropertyToFightScore>();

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

        /// <summary>
        /// Layout: mainType, five skipped columns, then fourteen decimal weights in the order of
        /// the fields above, from hp to speed.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            PropertyToFightScore info = new PropertyToFightScore();

            info.mainType = Convert.ToInt32(fields[i++]);
            i += 5;

            // InvariantCulture keeps '.' as the decimal separator whatever the machine's locale,
            // so a value such as 0.5 reads the same everywhere.
            info.hp = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.atk = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.mAtk = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.phdef = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.mgdef = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.crit = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.mCrit = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.dodge = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.ignorephdef = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.ignoremgdef = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.haste = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.healeffect = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.hitrate = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);
            info.speed = Convert.ToDouble(fields[i++], CultureInfo.InvariantCulture);

            table.Add(info.mainType, info);
        }

        /// <summary>
        /// The switch pairs PropertyID.Start with the speed column. Stregth, Intelligence, Agility,
        /// Stamina, Toughness, HpPercent and the damage add, reduction and return ids all give 0,
        /// as does any id not listed.
        /// </summary>
        public static double GetPropScoreByID(int mainType, PropertyID id)
        {
            // An unknown mainType yields 0 for every property instead of throwing.
            if (!table.ContainsKey(mainType))
            {
                return 0;
            }

            PropertyToFightScore info = table[mainType];
            switch (id)
            {
                case PropertyID.Start:
                    return info.speed;
                case PropertyID.Stregth:
                    return 0;
                case PropertyID.Intelligence:
                    return 0;
                case PropertyID.Agility:
                    return 0;
                case PropertyID.Stamina:
                    return 0;
                case PropertyID.Hp:
                    return info.hp;
                case PropertyID.Atk:
                    return info.atk;
                case PropertyID.MagicAtk:
                    return info.mAtk;
                case PropertyID.Phdef:
                    return info.phdef;
                case PropertyID.Mgdef:
                    return info.mgdef;
                case PropertyID.Crit:
                    return info.crit;
                case PropertyID.MCrit:
                    return info.mCrit;
                case PropertyID.Dodge:
                    return info.dodge;
                case PropertyID.IgnorPhdef:
                    return info.ignorephdef;
                case PropertyID.IgnorMgDef:
                    return info.ignoremgdef;
                case PropertyID.Haste:
                    return info.haste;
                case PropertyID.HealEffect:
                    return info.healeffect;
                case PropertyID.HitRate:
                    return info.hitrate;

                case PropertyID.Toughness:
                    return 0;
                case PropertyID.PhDmgAdd:
                    return 0;
                case PropertyID.MgDmgAdd:
                    return 0;
                case PropertyID.PhdmgRdc:
                    return 0;
                case PropertyID.MgdmgRdc:
                    return 0;
                case PropertyID.HpPercent:
                    return 0;
                case PropertyID.PhyDmgReturn:
                    return 0;
                case PropertyID.MagicDmgReturn:
                    return 0;
            }

            return 0;
        }
    }

}

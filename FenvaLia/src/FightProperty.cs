/*
 * Holds one set of 29 float combat attributes and the arithmetic used to combine them. ParseInfo
 * fills the 23 base attributes from consecutive table columns and zeroes the six derived ones,
 * then returns the next index so a caller can keep reading the same row. Clone, AddProp, SubProp
 * and ChangeByPercent each touch all 29 fields, so callers can copy a base set, stack or remove
 * bonuses, and scale the result. AddPropValueByID and GetPropValueByID map a PropertyID onto a
 * field. GetPropNameValue turns the positive attributes into display name and value pairs through
 * StaticData.PropertyName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvaLia
{
    //战斗属性值
    public class FightProperty
    {
        /// <summary>
        /// Every bulk method below lists all 29 fields in the same order, so a new attribute has to
        /// be added to each of them and to both ID switches before it takes part in copying,
        /// stacking, scaling or scoring.
        /// </summary>
        public float stregth;             //力量
        public float intelligence;        //智力
        public float agility;             //敏捷
        public float stamina;             //耐力
        /// <summary>
        /// Movement speed is the field that PropertyID.Start maps to in both ID switches and in
        /// GetPropNameValue.
        /// </summary>
        public float spe;                 //移动速度
        public float hp;                  //生命
        public float atk;                 //攻击
        public float mAtk;                //魔法攻击
        public float phdef;               //物理防御
        public float mgdef;               //魔法防御
        public float crit;                //暴击
        public float mCrit;               //魔法暴击
        public float dodge;               //闪避
        public float ignorPhdef;          //忽视物理防
        public float ignorMgdef;          //忽视魔法防
        public float haste;               //急速 攻击
        public float healEffect;          //治疗效果
        public float hitrate;             //命中
        public float toughness;           //韧性 
        public float phdmgAdd;            //物伤（加法比）
        public float mgdmgAdd;            //魔伤
        public float phdmgReduce;         //物伤（减法比率）
        public float mgdmgReduce;         //魔伤
        /// <summary>
        /// ParseInfo never reads the six fields from here down and sets them to 0. They only gain
        /// values through AddProp, AddPropValueByID, ChangeByPercent on an already non-zero value,
        /// or Clone from another instance.
        /// </summary>
        public float hpPercent;           //百分比生命 衍生属性 见FightAttrDeriver类
        public float phyDmgReturn;        //反弹物理伤 衍生属性 见FightAttrDeriver类
        public float magicDmgReturn;      //反弹魔法   衍生属性 见FightAttrDeriver类
        public float beHealEffect;        //受治疗      衍生属性 见FightAttrDeriver类
        public float hpRestore;           //生命恢复    衍生属性 见FightAttrDeriver类
        public float mpRestore;           //魔法恢复    衍生属性 见FightAttrDeriver类
        
        /// <summary>
        /// Reads 23 consecutive columns starting at idx, in field order from stregth to
        /// mgdmgReduce, parsing with the invariant culture so a dot is the decimal separator
        /// whatever the machine locale. Returns idx + 23, the first unread column; a call with idx
        /// 38 returns 61. A missing column throws IndexOutOfRangeException and a non-numeric one
        /// throws FormatException, leaving the fields parsed before it already overwritten.
        /// </summary>
        public int ParseInfo(string[] fields, int idx)
        {
            stregth = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            intelligence = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            agility = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            stamina = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            spe = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            hp = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            atk = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            mAtk = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            phdef = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            mgdef = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            crit = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            mCrit = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            dodge = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            ignorPhdef = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            ignorMgdef = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            haste = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            healEffect = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            hitrate = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            toughness = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            phdmgAdd = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            mgdmgAdd = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            phdmgReduce = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            mgdmgReduce = Convert.ToSingle(fields[idx++], CultureInfo.InvariantCulture);
            // Resetting the derived attributes means that re-parsing into an existing instance
            // keeps no value an earlier AddProp or AddPropValueByID left in them.
            hpPercent = 0;
            phyDmgReturn = 0;
            magicDmgReturn = 0;
            beHealEffect = 0;
            hpRestore = 0;
            mpRestore = 0;
            return idx;
        }

        //从某个属性克隆
        public void Clone(FightProperty prop)
        {
            // Overwrites every field, derived ones included, with the values of prop; later
            // changes to either instance do not affect the other, since the fields are plain
            // floats. A null prop throws NullReferenceException.
            stregth = prop.stregth;
            intelligence = prop.intelligence;
            agility = prop.agility;
            stamina = prop.stamina;
            spe = prop.spe;
            hp = prop.hp;
            atk = prop.atk;
            mAtk = prop.mAtk;
            phdef = prop.phdef;
            mgdef = prop.mgdef;
            crit = prop.crit;
            mCrit = prop.mCrit;
            dodge = prop.dodge;
            ignorPhdef = prop.ignorPhdef;
            ignorMgdef = prop.ignorMgdef;
            haste = prop.haste;
            healEffect = prop.healEffect;
            hitrate = prop.hitrate;
            toughness = prop.toughness;
            phdmgAdd = prop.phdmgAdd;
            mgdmgAdd = prop.mgdmgAdd;
            phdmgReduce = prop.phdmgReduce;
            mgdmgReduce = prop.mgdmgReduce;
            hpPercent = prop.hpPercent;
            phyDmgReturn = prop.phyDmgReturn;
            magicDmgReturn = prop.magicDmgReturn;
            beHealEffect = prop.beHealEffect;
            hpRestore = prop.hpRestore;
            mpRestore = prop.mpRestore;
        }

        //属性增加
        public void AddProp(FightProperty prop)
        {
            // Adds each of prop's 29 fields into the matching field here and leaves prop
            // unchanged; SubProp with the same argument restores the earlier values, up to float
            // rounding.
            stregth += prop.stregth;
            intelligence += prop.intelligence;
            agility += prop.agility;
            stamina += prop.stamina;
            spe += prop.spe;
            hp += prop.hp;
            atk += prop.atk;
            mAtk += prop.mAtk;
            phdef += prop.phdef;
            mgdef += prop.mgdef;
            crit += prop.crit;
            mCrit += prop.mCrit;
            dodge += prop.dodge;
            ignorPhdef += prop.ignorPhdef;
            ignorMgdef += prop.ignorMgdef;
            haste += prop.haste;
            healEffect += prop.healEffect;
            hitrate += prop.hitrate;
            toughness += prop.toughness;
            phdmgAdd += prop.phdmgAdd;
            mgdmgAdd += prop.mgdmgAdd;
            phdmgReduce += prop.phdmgReduce;
            mgdmgReduce += prop.mgdmgReduce;
            hpPercent += prop.hpPercent;
            phyDmgReturn += prop.phyDmgReturn;
            magicDmgReturn += prop.magicDmgReturn;
            beHealEffect += prop.beHealEffect;
            hpRestore += prop.hpRestore;
            mpRestore += prop.mpRestore;
        }

        //属性值减少
        public void SubProp(FightProperty prop)
        {
            // Inverse of AddProp. Nothing is clamped, so results can go negative: atk 50 minus a
            // bonus of 80 leaves -30.
            stregth -= prop.stregth;
            intelligence -= prop.intelligence;
            agility -= prop.agility;
            stamina -= prop.stamina;
            spe -= prop.spe;
            hp -= prop.hp;
            atk -= prop.atk;
            mAtk -= prop.mAtk;
            phdef -= prop.phdef;
            mgdef -= prop.mgdef;
            crit -= prop.crit;
            mCrit -= prop.mCrit;
            dodge -= prop.dodge;
            ignorPhdef -= prop.ignorPhdef;
            ignorMgdef -= prop.ignorMgdef;
            haste -= prop.haste;
            healEffect -= prop.healEffect;
            hitrate -= prop.hitrate;
            toughness -= prop.toughness;
            phdmgAdd -= prop.phdmgAdd;
            mgdmgAdd -= prop.mgdmgAdd;
            phdmgReduce -= prop.phdmgReduce;
            mgdmgReduce -= prop.mgdmgReduce;
            hpPercent -= prop.hpPercent;
            phyDmgReturn -= prop.phyDmgReturn;
            magicDmgReturn -= prop.magicDmgReturn;
            beHealEffect -= prop.beHealEffect;
            hpRestore -= prop.hpRestore;
            mpRestore -= prop.mpRestore;
        }

        //按照百分比改变属性
        public void ChangeByPercent(float rate)
        {
            // Multiplies all 29 fields by rate, so rate is a factor and not a percent count: 1.2
            // turns atk 200 into 240, 0.5 halves every attribute and 0 clears the instance.
            // Convert.ToSingle on the float product returns it unchanged.
            stregth = Convert.ToSingle(stregth * rate);
            intelligence = Convert.ToSingle(intelligence * rate);
            agility = Convert.ToSingle(agility * rate);
            stamina = Convert.ToSingle(stamina * rate);
            spe = Convert.ToSingle(spe * rate);
            hp = Convert.ToSingle(hp * rate);
            atk = Convert.ToSingle(atk * rate);
            mAtk = Convert.ToSingle(mAtk * rate);
            phdef = Convert.ToSingle(phdef * rate);
            mgdef = Convert.ToSingle(mgdef * rate);
            crit = Convert.ToSingle(crit * rate);
            mCrit = Convert.ToSingle(mCrit * rate);
            dodge = Convert.ToSingle(dodge * rate);
            ignorPhdef = Convert.ToSingle(ignorPhdef * rate);
            ignorMgdef = Convert.ToSingle(ignorMgdef * rate);
            haste = Convert.ToSingle(haste * rate);
            healEffect = Convert.ToSingle(healEffect * rate);
            hitrate = Convert.ToSingle(hitrate * rate);
            toughness = Convert.ToSingle(toughness * rate);
            phdmgAdd = Convert.ToSingle(phdmgAdd * rate);
            mgdmgAdd = Convert.ToSingle(mgdmgAdd * rate);
            phdmgReduce = Convert.ToSingle(phdmgReduce * rate);
            mgdmgReduce = Convert.ToSingle(mgdmgReduce * rate);
            hpPercent = Convert.ToSingle(hpPercent * rate);
            phyDmgReturn = Convert.ToSingle(phyDmgReturn * rate);
            magicDmgReturn = Convert.ToSingle(magicDmgReturn * rate);
            beHealEffect = Convert.ToSingle(beHealEffect * rate);
            hpRestore = Convert.ToSingle(hpRestore * rate);
            mpRestore = Convert.ToSingle(mpRestore * rate);
        }

        //获取属性的名字和值
        public static List<PropNameValue> GetPropNameValue(FightProperty prop)
        {
            // Adds one entry for each attribute whose value is strictly greater than zero, so zero
            // and negative attributes are left out and an all-zero instance yields an empty list.
            // Entries follow the order of the checks below, with movement speed first, which is
            // not the field order.
            List<PropNameValue> res = new List<PropNameValue>();

            PropNameValue nv = default(PropNameValue);
            if (prop.spe > 0)
            {
                // Movement speed takes its display name from the PropertyID.Start slot, the same
                // mapping the ID switches use.
                nv.name = StaticData.PropertyName[(int)PropertyID.Start];
                nv.value = prop.spe;
                res.Add(nv);
            }
            if (prop.stregth > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Stregth];
                nv.value = prop.stregth;
                res.Add(nv);
            }
            if (prop.intelligence > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Intelligence];
                nv.value = prop.intelligence;
                res.Add(nv);
            }
            if (prop.agility > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Agility];
                nv.value = prop.agility;
                res.Add(nv);
            }
            if (prop.stamina > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Stamina];
                nv.value = prop.stamina;
                res.Add(nv);
            }
            if (prop.hp > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Hp];
                nv.value = prop.hp;
                res.Add(nv);
            }
            if (prop.atk > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Atk];
                nv.value = prop.atk;
                res.Add(nv);
            }
            if (prop.mAtk > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.MagicAtk];
                nv.value = prop.mAtk;
                res.Add(nv);
            }
            if (prop.phdef > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Phdef];
                nv.value = prop.phdef;
                res.Add(nv);
            }
            if (prop.mgdef > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Mgdef];
                nv.value = prop.mgdef;
                res.Add(nv);
            }
            if (prop.crit > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Crit];
                nv.value = prop.crit;
                res.Add(nv);
            }
            if (prop.mCrit > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.MCrit];
                nv.value = prop.mCrit;
                res.Add(nv);
            }
            if (prop.dodge > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Dodge];
                nv.value = prop.dodge;
                res.Add(nv);
            }
            if (prop.ignorPhdef > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.IgnorPhdef];
                nv.value = prop.ignorPhdef;
                res.Add(nv);
            }
            if (prop.ignorMgdef > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.IgnorMgDef];
                nv.value = prop.ignorMgdef;
                res.Add(nv);
            }
            if (prop.haste > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Haste];
                nv.value = prop.haste;
                res.Add(nv);
            }
            if (prop.healEffect > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.HealEffect];
                nv.value = prop.healEffect;
                res.Add(nv);
            }
            if (prop.hitrate > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.HitRate];
                nv.value = prop.hitrate;
                res.Add(nv);
            }
            if (prop.toughness > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.Toughness];
                nv.value = prop.toughness;
                res.Add(nv);
            }
            if (prop.phdmgAdd > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.PhDmgAdd];
                nv.value = prop.phdmgAdd;
                res.Add(nv);
            }
            if (prop.mgdmgAdd > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.MgDmgAdd];
                nv.value = prop.mgdmgAdd;
                res.Add(nv);
            }
            if (prop.phdmgReduce > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.PhdmgRdc];
                nv.value = prop.phdmgReduce;
                res.Add(nv);
            }
            if (prop.mgdmgReduce > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.MgdmgRdc];
                nv.value = prop.mgdmgReduce;
                res.Add(nv);
            }
            // hpPercent, phyDmgReturn, magicDmgReturn and beHealEffect have no check here, so
            // hpRestore and mpRestore are the only derived attributes that can appear in the list.
            if (prop.hpRestore > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.HpRestore];
                nv.value = prop.hpRestore;
                res.Add(nv);
            }
            if (prop.mpRestore > 0)
            {
                nv.name = StaticData.PropertyName[(int)PropertyID.MpRestore];
                nv.value = prop.mpRestore;
                res.Add(nv);
            }
            return res;
        }

        //按ID增加值
        public void AddPropValueByID(PropertyID id, float value)
        {
            // Adds value to the field mapped to id, and a negative value subtracts. An id with no
            // case, such as PropertyID.Max, leaves the instance unchanged without raising an
            // error.
            switch (id)
            {
                // Start is a real attribute here, movement speed, and not just a marker before the
                // first one; GetHeroFightScore's loop includes it.
                case PropertyID.Start: spe += value; break;
                case PropertyID.Stregth: stregth += value; break;
                case PropertyID.Intelligence: intelligence += value; break;
                case PropertyID.Agility: agility += value; break;
                case PropertyID.Stamina: stamina += value; break;
                case PropertyID.Hp: hp += value; break;
                case PropertyID.Atk: atk += value; break;
                case PropertyID.MagicAtk: mAtk += value; break;
                case PropertyID.Phdef: phdef += value; break;
                case PropertyID.Mgdef: mgdef += value; break;
                case PropertyID.Crit: crit += value; break;
                case PropertyID.MCrit: mCrit += value; break;
                case PropertyID.Dodge: dodge += value; break;
                case PropertyID.IgnorPhdef: ignorPhdef += value; break;
                case PropertyID.IgnorMgDef: ignorMgdef += value; break;
                case PropertyID.Haste: haste += value; break;
                case PropertyID.HealEffect: healEffect += value; break;
                case PropertyID.HitRate: hitrate += value; break;
                case PropertyID.Toughness: toughness += value; break;
                case PropertyID.PhDmgAdd: phdmgAdd += value; break;
                case PropertyID.MgDmgAdd: mgdmgAdd += value; break;
                case PropertyID.PhdmgRdc: phdmgReduce += value; break;
                case PropertyID.MgdmgRdc: mgdmgReduce += value; break;
                case PropertyID.HpPercent: hpPercent += value; break;
                case PropertyID.PhyDmgReturn: phyDmgReturn += value; break;
                case PropertyID.MagicDmgReturn: magicDmgReturn += value; break;
                case PropertyID.BeHealEffect: beHealEffect += value; break;
                case PropertyID.HpRestore: hpRestore += value; break;
                case PropertyID.MpRestore: mpRestore += value; break;
            }
        }

        //按ID获取属性值
        public float GetPropValueByID(PropertyID id)
        {
            // Returns the field mapped to id, using the same mapping as AddPropValueByID.
            switch (id)
            {
                case PropertyID.Start: return spe;
                case PropertyID.Stregth: return stregth;
                case PropertyID.Intelligence: return intelligence;
                case PropertyID.Agility: return agility;
                case PropertyID.Stamina: return stamina;
                case PropertyID.Hp: return hp;
                case PropertyID.Atk: return atk;
                case PropertyID.MagicAtk: return mAtk;
                case PropertyID.Phdef: return phdef;
                case PropertyID.Mgdef: return mgdef;
                case PropertyID.Crit: return crit;
                case PropertyID.MCrit: return mCrit;
                case PropertyID.Dodge: return dodge;
                case PropertyID.IgnorPhdef: return ignorPhdef;
                case PropertyID.IgnorMgDef: return ignorMgdef;
                case PropertyID.Haste: return haste;
                case PropertyID.HealEffect: return healEffect;
                case PropertyID.HitRate: return hitrate;
                case PropertyID.Toughness: return toughness;
                case PropertyID.PhDmgAdd: return phdmgAdd;
                case PropertyID.MgDmgAdd: return mgdmgAdd;
                case PropertyID.PhdmgRdc: return phdmgReduce;
                case PropertyID.MgdmgRdc: return mgdmgReduce;
                case PropertyID.HpPercent: return hpPercent;
                case PropertyID.PhyDmgReturn: return phyDmgReturn;
                case PropertyID.MagicDmgReturn: return magicDmgReturn;
                case PropertyID.BeHealEffect: return beHealEffect;
                case PropertyID.HpRestore: return hpRestore;
                case PropertyID.MpRestore: return mpRestore;
            }
            // Reached for any id with no case, including Max, so such an id adds nothing when its
            // value is multiplied by a weight.
            return 0;
        }
    }
}

/*
 * Defines a name and float value pair, and property ids. Start and Speed both equal 1, so
 * converting 1 to a name yields just one of them. The rest count up by one to Max = 30.
 */
using UnityEngine;

namespace FenvaLia
{
	public struct PropNameValue
	{
		public string name;
		public float  value;
	}

	public enum PropertyID
	{
		Start = 1,
		Speed = 1,
		Stregth,
		Intelligence,
		Agility,
		Stamina,
		Hp,
		Atk,
		MagicAtk,
		Phdef,
		Mgdef,
		Crit, // coll 11
		MCrit,
		Dodge,
		IgnorPhdef,
		IgnorMgDef,
		Haste,
		HealEffect,
		HitRate,
		Toughness, // done
		PhDmgAdd,
		MgDmgAdd,
		PhdmgRdc,
		MgdmgRdc,
		HpPercent,
		PhyDmgReturn,
		MagicDmgReturn,
		BeHealEffect, // 被治疗效果 done
		HpRestore, // hp恢复
		MpRestore, // mp恢复
		Max
	}
}

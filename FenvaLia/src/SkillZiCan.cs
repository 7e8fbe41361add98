/*
 * When its effect ends, the owner takes damage equal to param 0 percent of its own max hp. If hp
 * falls to 0 or below, it dies with no killer. The hit is then recorded as one magic damage entry
 * in a new damage node.
 */
using System;
using UnityEngine;

namespace FenvaLia
{
    public class SkillZiCan : Skill
    {
        public override void EffectOnEnd()
        {
            base.EffectOnEnd();
            // For example, max hp 4000 and param 25 give 1000.
            int dmg = Convert.ToInt32(owner.GetMaxHp() * GetSpecialParam(0) / 100.0f);
            owner.TakeDmg(dmg, false, true, 0);
            if (owner.hp <= 0)
            {
                owner.OnDead(null);
            }

            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = owner.runtimeId;
            node.skillId = skillBase.skillId;
            node.buffId = 0;

            FightNodeDamage.dmgpack datapack;
            datapack.runtimeId = owner.runtimeId;
            datapack.dmgValue = dmg;
            // Read after TakeDmg and any OnDead, so it records the resulting hp.
            datapack.newHp = owner.hp;
            datapack.bMiss = false;
            datapack.bCritical = false;
            datapack.bIsHeal = false;
            datapack.bAbsorb = false;
            datapack.bImmune = false;
            datapack.bMagic = true;
            datapack.bResist = false;

            node.dmgList.Add(datapack);
            owner.fightData.AddNode(node);
        }
    }
}

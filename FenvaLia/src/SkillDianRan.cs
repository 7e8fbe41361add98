/*
 * CanCast finds the first enemy carrying the ZhuoShao buff and makes it the only target.
 * SelectTarget is left empty so that choice stands. Effect deals damage equal to a percentage of
 * that target's max hp to every living enemy, records all hits in one damage node, and then
 * removes the buff from that target.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    [RequireComponent("ImmuneYuanSu")]
    public class SkillDianRan : Skill
    {
        public override bool CanCast(bool preTest)
        {
            if (!base.CanCast(preTest))
                return false;

            List<FightEntity> enemyList;
            if (owner.bIsAttacker)
            {
                // The enemy side is the dictionary opposite the owner's, copied into a list.
                enemyList = new List<FightEntity>(owner.fightCalc.defenders.Values);
            }
            else
            {
                enemyList = new List<FightEntity>(owner.fightCalc.attackers.Values);
            }
            foreach (FightEntity target in enemyList)
            {
                Buff buff = target.GetBuffByType((int)BuffIndex.BuffIndex_ZhuoShao);
                if (buff != null)
                {
                    // Returns at the first match, so the dictionary's enumeration order decides
                    // which marked enemy is chosen.
                    targetList.Clear();
                    targetList.Add(target);
                    return true;
                }
            }
            return false;
        }

        public override void SelectTarget()
        {
            // nothing
        }

        public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
        {
            base.Effect(tar, p);

            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = owner.runtimeId;
            node.skillId = skillBase.skillId;
            node.buffId = 0;

            List<FightEntity> enemyList;
            if (owner.bIsAttacker)
            {
                enemyList = new List<FightEntity>(owner.fightCalc.defenders.Values);
            }
            else
            {
                enemyList = new List<FightEntity>(owner.fightCalc.attackers.Values);
            }

            // damage
            int dmg = Convert.ToInt32(GetSpecialParam(0) / 100.0f * tar.GetMaxHp());
            foreach (FightEntity enemy in enemyList)
            {
                if (enemy.IsDead())
                {
                    continue;
                }

                // Dead enemies are skipped. An enemy at 0 hp or below after the hit has OnDead
                // called with the owner, after its entry is built.
                enemy.TakeDmg(dmg, true, true, owner.visualType);

                FightNodeDamage.dmgpack p2;
                p2.runtimeId = enemy.runtimeId;
                p2.dmgValue = dmg;
                p2.newHp = enemy.hp;
                p2.bMiss = false;
                p2.bCritical = false;
                p2.bIsHeal = false;
                p2.bAbsorb = false;
                p2.bImmune = false;
                p2.bMagic = true;
                p2.bResist = false;

                node.dmgList.Add(p2);

                if (enemy.hp <= 0)
                {
                    enemy.OnDead(owner);
                }
            }

            // Added once, after the loop, holding every enemy's entry.
            owner.fightData.AddNode(node);

            // remove buff
            tar.DeleteBuff((int)BuffIndex.BuffIndex_ZhuoShao);
        }
    }
}

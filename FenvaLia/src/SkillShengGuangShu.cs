/*
 * After normal selection, may add a second target. The chance is set by special parameter 0 of
 * skill 2219 on the owner. The extra target comes from the owner's own side, since attackers are
 * used when the owner attacks. It is the living entity, other than the first target, with the most
 * missing hp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaLia
{
    public class SkillShengGuangShu : Skill
    {
        public override void AfterSelectTarget()
        {
            base.AfterSelectTarget();
            if (targetList.Count < 1)
                return;
            // second
            Skill shengguang = owner.GetSkillByIndex(2219);
            if (shengguang != null)
            {
                // For example, with param 30 the extra target is added only when the roll is below
                // 30.
                if (owner.fightData.FetchRandomValue(1, 100) < shengguang.GetSpecialParam(0))
                {
                    FightEntity first = targetList[0];

                    Dictionary<int, FightEntity> enemies;
                    if (owner.bIsAttacker)
                    {
                        // Despite its name, enemies holds the owner's own side here.
                        enemies = owner.fightCalc.attackers;
                    }
                    else
                    {
                        enemies = owner.fightCalc.defenders;
                    }

                    FightEntity bestTarget = null;
                    foreach (FightEntity enemy in enemies.Values)
                    {
                        if (!enemy.IsDead() && first != enemy)
                        {
                            if (bestTarget == null)
                            {
                                bestTarget = enemy;
                            }
                            else
                            {
                                // Strict less-than, so on a tie the earlier entity is kept. For
                                // example, 350 missing hp beats 200.
                                if (bestTarget.GetMaxHp() - bestTarget.hp < enemy.GetMaxHp() - enemy.hp)
                                    bestTarget = enemy;
                            }
                        }
                    }
                    if (bestTarget != null)
                    {
                        targetList.Add(bestTarget);
                    }
                }
            }
        }
    }
}

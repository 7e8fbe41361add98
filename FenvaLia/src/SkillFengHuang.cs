/*
 * After target selection, drains all mana from one enemy on the side opposite the owner, read from
 * fightData.fc. The chosen enemy is the first whose model resource is "m011", checked through
 * HeroInfo for heroes and through monsterinfo otherwise. When none matches, a random enemy is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaLia
{
    [RequireComponent("Enebox")]
    public class SkillFengHuang : Skill
    {
        public override void AfterSelectTarget()
        {
            base.AfterSelectTarget();
            List<FightEntity> enemyList;
            if (owner.bIsAttacker)
            {
                enemyList = new List<FightEntity>(owner.fightData.fc.defenders.Values);
            }
            else
            {
                enemyList = new List<FightEntity>(owner.fightData.fc.attackers.Values);
            }

            FightEntity dragon = null;
            foreach (FightEntity enemy in enemyList)
            {
                if (enemy.bIsHero && HeroInfo.table[enemy.herodata.heroId].modelRes.ToLower() == "m011")
                {
                    dragon = enemy;
                    break;
                }
                if (!enemy.bIsHero && enemy.monsterinfo.modelRes.ToLower() == "m011")
                {
                    dragon = enemy;
                    break;
                }
            }
            if (dragon == null)
            {
                // The index comes from the fight's own random source over the list count.
                dragon = enemyList[owner.fightData.FetchRandomValue(0, enemyList.Count)];
            }
            // Subtracts the enemy's whole current mana.
            dragon.SubMp(dragon.mp);
        }
    }
}

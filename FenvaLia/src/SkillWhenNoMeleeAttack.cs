/*
 * Castable only when the base check passes and no enemy on the opposite side has teamindex 1. The
 * attributes require the NoMelee and MustSingleTeam components.
 */
using System.Collections.Generic;

namespace FenvaLia
{
    [RequireComponent("NoMelee")]
    [RequireComponent("MustSingleTeam")]
    public class SkillWhenNoMeleeAttack : Skill
    {
        public override bool CanCast(bool preTest)
        {
            if (!base.CanCast(preTest))
                return false;

            List<FightEntity> enemyList;
            if (this.owner.bIsAttacker)
            {
                enemyList = new List<FightEntity>(this.owner.fightCalc.defenders.Values);
            }
            else
            {
                enemyList = new List<FightEntity>(this.owner.fightCalc.attackers.Values);
            }
            foreach (FightEntity enemy in enemyList)
            {
                // A single enemy with teamindex 1 blocks the cast.
                if (enemy.teamindex == 1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

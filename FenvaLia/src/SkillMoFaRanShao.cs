/*
 * A mana burn skill whose damage after defence is halved against melee units. For example, 300
 * becomes 150.
 */
using UnityEngine;

namespace FenvaLia
{
    public class SkillMoFaRanShao : SkillManaBurn
    {
        public override double CalDamageAfterDefence(double oridmg, FightEntity enemy)
        {
            double dmg = base.CalDamageAfterDefence(oridmg, enemy);
            if (enemy.IsMeleeUnit())
            {
                dmg /= 2;
            }
            return dmg;
        }
    }
}

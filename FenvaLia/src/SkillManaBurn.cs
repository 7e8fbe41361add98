/*
 * After the base effect, removes mana from the target equal to special parameter 0, truncated to
 * an int.
 */
using UnityEngine;

namespace FenvaLia
{
    public class SkillManaBurn : Skill
    {
        public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
        {
            base.Effect(tar, p);
            tar.SubMp((int)GetSpecialParam(0));
        }
    }
}

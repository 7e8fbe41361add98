/*
 * Sets bAlreadyUse on every Cast. Nothing in this class reads or resets it.
 */
using System.Linq;

namespace FenvaLia
{
    public class SkillFangWanCaiNengSi : Skill
    {
        public bool bAlreadyUse = false;
        public override void Cast(FightEntity hurtTarget)
        {
            base.Cast(hurtTarget);
            bAlreadyUse = true;
        }
    }
}

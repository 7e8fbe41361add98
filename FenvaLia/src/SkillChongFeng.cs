/*
 * A once-only skill: Effect sets bAlreadyUse and CanCast refuses while it is set, until ResetData
 * clears it. Cast also pulls the owner toward the hurt target.
 */
using System.Linq;
using UnityEngine;

namespace FenvaLia
{
    public class SkillChongFeng : Skill
    {
        public bool bAlreadyUse = false;
        public override bool CanCast(bool preTest)
        {
            if (bAlreadyUse)
                return false;
            return base.CanCast(preTest);
        }
        public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
        {
            base.Effect(tar, p);
            bAlreadyUse = true;
        }
        public override void ResetData()
        {
            base.ResetData();
            bAlreadyUse = false;
        }
        public override void Cast(FightEntity hurtTarget)
        {
            base.Cast(hurtTarget);
            if (Vector3.Distance(owner.pos, hurtTarget.pos) > 60)
            {
                // Moving from the target toward the owner by 60 leaves the owner 60 units from the
                // target on the line between them. For example, an owner 100 away ends up 60 away.
                owner.pos = Vector3.MoveTowards(hurtTarget.pos, owner.pos, 60); // move to cast skill pos
            }
        }
    }
}

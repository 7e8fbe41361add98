/*
 * Works like the mana-burn chase skill but derives from Skill. AfterSelectTarget makes the first
 * target the forced target, and Cast moves the owner to within 60 units of it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace FenvaLia
{
    public class SkillYingYongFeiYue : Skill
    {
        public override void Cast(FightEntity hurtTarget)
        {
            base.Cast(hurtTarget);
            if (targetList.Count < 1)
                return;
            FightEntity target = targetList[0];
            if (Vector3.Distance(owner.pos, target.pos) > 60)
            {
                owner.pos = Vector3.MoveTowards(target.pos, owner.pos, 60); // move to target's pos for attack
                owner.standPostion = owner.pos;
                // Stored as the stand position and the move target so the owner keeps the new
                // spot.
                owner.posTarget = owner.pos;
            }
        }

        public override void AfterSelectTarget()
        {
            base.AfterSelectTarget();
            if (targetList.Count < 1)
                return;
            FightEntity target = targetList[0];
            owner.targetEntity = target;
            owner.forceTarget = target; // chase it
        }
    }
}

/*
 * After the base effect, if the owner has skill 2183 and the target carries buff type 3028, this
 * adds skill 2183's buff to the target. It also links that buff into the 3028 buff's accreteBuffs
 * and subtracts skill 2183's param 0 as mana.
 */
namespace FenvaLia
{
    public class SkillYaoShu : Skill
    {
        public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
        {
            base.Effect(tar, p);
            {
                Skill skill = owner.GetSkillByIndex(2183);
                if (skill != null)
                {
                    Buff buff = tar.GetBuffByType(3028);
                    if (buff != null)
                    {
                        Buff buff2 = tar.AddBuff(skill.GetBuffID(), skill.skillLevel, owner, false, 0);
                        buff.accreteBuffs.Add(buff2);
                        tar.SubMp((int)skill.GetSpecialParam(0));
                    }
                }
            }
        }


    }
}

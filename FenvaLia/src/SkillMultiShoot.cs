/*
 * Scales damage for every target after the first by special parameter 0 as a percent. The first
 * target, and any enemy not in targetList, take the base damage.
 */
namespace FenvaLia
{
    [RequireComponent("BaseAttackDamage")]
    public class SkillMultiShoot : Skill
    {
        public override double CalDamageAfterDefence(double oridmg, FightEntity enemy)
        {
            double dmg = base.CalDamageAfterDefence(oridmg, enemy);
            int idx = 0;
            for (int i = 0; i < targetList.Count; ++i)
            {
                if (enemy == targetList[i])
                {
                    idx = i;
                    break;
                }
            }
            // For example, with param 50, 200 damage to the second target becomes 100.
            if (idx > 0)
            {
                dmg *= GetSpecialParam(0) / 100.0f;
            }
            return dmg;
        }
    }
}

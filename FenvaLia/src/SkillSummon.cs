/*
 * Adds no behaviour beyond Skill, only the MustSingleTeam requirement.
 */
namespace FenvaLia
{
    [RequireComponent("MustSingleTeam")]
    public class SkillSummon : Skill
    {
    }
}

/*
 * Kinds of hero improvement, numbered by position with None as 0.
 */
namespace FenvaLia
{
	public enum HeroImproveState
	{
		None = 0,
		LevelUp,
		StarUp,
		ColorUp,
		SkillUp,
		EquipmentUp
	}
}

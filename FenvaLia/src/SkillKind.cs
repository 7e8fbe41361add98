/*
 * Holds three enums: skill kinds from Auto = 0, skill target rules with explicit values 1 to 15,
 * and team slots where Max = 5 counts the slots.
 */
namespace FenvaLia
{
	public enum SkillKind
	{
		Auto = 0,
		Manual,
		Passive,
		Property
	}

	public enum SkillTargetType
	{
		/// <summary>
		/// No member is 0, so a default SkillTargetType value names no target rule.
		/// </summary>
		Target = 1,
		Self = 2,
		TargetTeam = 3,
		SelfTeam = 4,
		AllEnemy = 5,
		AllFriends = 6,
		MostHurtTeamMember = 7,
		DeadTeamMember = 8,
		MostHurtAndSameTeam = 9,
		MostHurtAll = 10,
		EnemyHighestInt = 11, /// MostIntelligentAndOutlandish 智力最高的敌人
		MostHurtEnemy = 12, ///  受伤最严重的敌人(综合治疗的时候需要)
		EnemyTeamRangeFirst = 13, /// 敌人最远且属性满足的单位
		TargetByOrder = 14, /// 通过表驱动计算
		MostHurtAllExceptSelf = 15,
	}
    public enum TeamIdx
    {
        Attack,       //正常推关
        Attack2,      //副本推关
        AttackFar,    //异界推关
        HomeDefence,  //大本营防守
        ToplistDefence,   //地图冲排防守
        Max
    }
}

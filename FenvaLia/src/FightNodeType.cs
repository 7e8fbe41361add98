/*
 * Declares two handler delegates that take a FightEntity, plus the enums that label fight node
 * kinds and fight modes.
 */
namespace FenvaLia
{
	public delegate void FightEntityHandler (FightEntity entity);
	public delegate void FightMeetHandler (FightEntity entity);
	public enum FightNodeType
	{
		/// <summary>
		/// Invalid is 0, so a default FightNodeType reads as Invalid. CreateRole is 1 and UpdateMp
		/// is 28.
		/// </summary>
		Invalid = 0,
		CreateRole,
		Move,
		Attack,
		Damage,
		RemoveRole,
		Result,
		RoleRelive,
		AddBuff,
		DelBuff,
		RefreshProperty,
		FightStateChange,
		Turn,
		Meet,
		Chase,
		ChaseEnd,
		AttackEnd,
		LegionSkillCast,
		DropItem,
		LegionSkillPrewarm,
		MonsterTalk,
		NextWalkGo,
		CreateHeroFinish,
		CRSkill,
		EntityFightState,
		GemSkill,
		Hold,
		CameraFocus,
		UpdateMp
	}
	public enum FightType
	{
		PVE = 0,
		ROB,
		LADDER,
		FAR,
		SHOW,
		GUILD,
		WORLDBOSS,
		RTPVP
	}
}

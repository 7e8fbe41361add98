namespace FenvaLia
{
	/// <summary>
	/// Builds a skill from an id, a level and the casting entity.
	/// </summary>
	public interface SkillCreator
	{
		Skill NewSkill (int id, int level, FightEntity caster);
	}

	/// <summary>
	/// Positional values, with Hurt as 0.
	/// </summary>
	public enum SkillEffectType
	{
		Hurt = 0,
		Heal,
		Buff,
		Aura,
		Summon,
		HurtOrHeal
	}

	// 技能效果的标识(需要一一对应pve_skill表)
	public enum SkillIndex
	{
		/// <summary>
		/// Zero stands for a skill with no special effect index.
		/// </summary>
		SkillIndex_Default			= 0,

		// 普通技能
		// 施加Debaff到目标的一个随机属性
		SkillIndex_LingJieDaJi 		= 2060,

		// 治疗生命之泉(50%的治愈光效)
		// 30%给友军附加攻击力+攻击速度
		SkillIndex_ChunGe 			= 2082,
		// 恢复固定血量
		SkillIndex_ShengMingHongXi 	= 2141,

		// 逃跑/撞墙一段时间还回来
		SkillIndex_DuoMingHeiYa 	= 2072,
		
		// 近战后跳
		SkillIndex_Ren 				= 2120,
		
		// 召唤骏马(肉搏·猎人可以)
		SkillIndex_ChongFeng 		= 2160,
		
		// 对目标进行一次百分比伤害(108%到117%)，却魔使用多次后目标驱散
		SkillIndex_LeiTingYiJi 		= 2170,
		// 对目标造成一定的固定伤害，这个伤害是基于使用者当前攻击力的(22%到27%)
		SkillIndex_CuoZhiNuHou 		= 2173,
		/// <summary>
		/// Has no comment, yet its value is fixed at 2174 like its neighbours.
		/// </summary>
		SkillIndex_FuSuZhiFeng 		= 2174,
		// -----------resolve the presence
		// 目标为全体敌人，对其进行百分比伤害(10%到14%)
		// [已实现]不处理旧版专属的Aura(TeamParsence/TeamPriest/TeamSwordSaint)
		SkillIndex_ZhanSha 			= 2180,
		// 目标为全体敌人，对其进行固定伤害(36到54)
		SkillIndex_YaoShu 			= 2181,
		// 增加一个敌方随机目标，对其进行一次固定伤害
		SkillIndex_TouCheZhiLi 		= 2183,
		// 减速，致盲
		SkillIndex_ShuangLangRenXing = 2186,
		// 增加自己与释放者5米内的队友攻速(14%到38%)
		SkillIndex_FengHuang 		= 2187,
		
		// 破盾
		SkillIndex_EMoZhuiJi 		= 2197,
		
		// 多重箭
		SkillIndex_DuoChongJian		= 2207,
		// 定时多重箭
		SkillIndex_DuSheDingCi		= 2208,
		
		// 冰冻(install)
		SkillIndex_TiggerHanBingZhi	= 2210,
		
		// 增加自己和周围的队友近战攻击力和远程攻击力(5%到15%)
		SkillIndex_ShengGuangShu	= 2217,
		
		// 增加所有队友3%的攻击速度和范围内释放效果范围减少50%
		// (这个技能处理实现与自身移动状态有关)
		// [注意]只能移动到距离治愈术师大于2.8米
		SkillIndex_ShouZhuFuDeYongShi	= 2219,
		
		// 这个技能免疫伤害
		SkillIndex_MoFaRanShao		= 2221,
		
		// 给自己施加减益(施放次数越多，减益效果越强)//---->妖术师
		SkillIndex_XueZhiYiBing		= 2224,
		
		// 给自己施加百分比减速
		SkillIndex_YingYongFeiYue	= 2225,
		
		// 让目标停止运动范围内的所有技能消失，为自己施加免疫
		//（一定时间）“恐惧伤残”Debuff。
		// （限技能：召唤技能，拥有伤残的目标不能接回畏惧。）
		// [明显是个bug，扔给客户端处理了]
		SkillIndex_XiWangZanMeiShi		= 2230,
		
		// 直线伤害+冰冻
		SkillIndex_HanBingZhi		= 2233,
		
		// 施放时总是目标在对方后排
		SkillIndex_FegnHuang2		= 2243,
		
		// 释放的技能为随机某群组内前排英雄的技能（除非本技能），
		// 英雄会原地释放而不是飞过去释放
		// 对于特殊召唤卡片别释放啊
		SkillIndex_FangWanCaiNengSi		= 2244,
		
		// 全体火属性伤害提高，对冰属性伤害降低
		SkillIndex_ShenShengChongJi		= 2251,
		
		// 将释放者和其英雄周围的地面上位于某个范围内的冰刀消除
		SkillIndex_HanShuangZhiChu		= 2264,			
		// this is a general skill, tag= jianmie,
		SkillIndex_JianMie 			= 2508, 

		// 对目标一个buff进行驱散
		// (没有划分到manager里)
		SkillIndex_ClearEnerge 					= 2524,

		// [暂时保留实现]
		SkillIndex_BingShuangChongJi 		= 2525, // tag=bottle

		// 增加自己与범위内冰霜之环的队友攻速(7%)
		// [已实现]不处理旧版专属的global_attack_speed////---->寒冰魔导(使用Aura)
		SkillIndex_LingHunRanShao			= 2528,
		
		// 暂时没使用
		SkillIndex_DianRan					= 2531,

		// 强制给关卡30的机关英雄添加一个没有远程攻击的CR
		SkillIndex_NoMeleeCR				= 2541,

		// 精灵自残技能 [神职使用]
		SkillIndex_ZiCan				= 2543,
		
		// 为了实现计算止荷的攻速技能添加的“技能映射”
		// [1]
		// 可能是我的实现问题，不可以给技能等级提供累积加攻速的作用而暂
		// 时用此办法...,(当前实现：现有技能效果的基础上加攻速百分比)
		// [2]
		// 因为讨伐你所脑壳疼的地方都在这个字段的使用上...
		// 鉴于时间问题，暂时以此折衷
		// [3]
		// 此机制需要注意：buff不可以叠加且主体目标每次被攻击时均会重
		// buff时间为2秒
		SkillIndex_AttackFreqToKill		= 9999,
	}
}

namespace FenvaLia
{
	/// <summary>
	/// Every value is explicit, with gaps such as 18, 26 to 28, 31, 40 to 42, 46 to 50 and 59 to
	/// 66; these numbers are stored ids, so never renumber them.
	/// </summary>
	public enum QuestTarget
	{
		equip_starup_times = 0,// 升星次数 coll
		stage0_times = 1,// 经典关卡次数 coll
		total_sweep_times = 2,// 扫荡次数 coll
		mcard_expire = 3,// 月卡过期 coll
		evercard_buy = 4,// 购买终生卡 coll
		charge_gem = 5,// 充值正式钻石数 coll
		rob_times = 6,// 刧特殊次数 coll
		challenge_times = 7,// 挑战特殊次数 coll
		VipGift = 8,// 领取VIP礼包 coll
		LevelGift = 9,// 领取等级礼包
		buy_str_times = 10,// 购买体力次数
		buy_gold_times = 11,// 购买金币次数
		send_str_times = 12,// 赠送体力次数
		guild_build_times = 13,// 军团建设次数
		far_waves = 14,// 异界击杀波数
		get_item = 15,// 获得指定物品
		/// <summary>
		/// Explicit values keep existing numbers when members are added or removed.
		/// </summary>
		LevelUp = 16,// 等级 change 32 to 16 + 15
		total_gold = 17,// 累积获得金币
		/// <summary>
		/// No member has value 18.
		/// </summary>
		total_gen_gem = 19,// 累积获得钻石
		total_use_gem = 20,// 累积消耗钻石
		MapClear = 21,// 地图扫荡 change 34 to 17
		HeroCount = 22,// 达到拥有英雄数量
		total_charge_gem = 23,// 充值钻石
		talent_times = 24,// 洗天赋点数
		TotalStageStar = 25,// 关卡总星数
		total_reset_talent = 29,// 重置天赋
		EnterGuild = 30,// 加入军团 coll
		total_mcard = 32,// 月卡次数
		colorup_eq_times = 33,// 进阶装备次数
		total_casino_times = 34,// 幸运抽次数
		summon_hero = 35,// 获取指定英雄 coll 19
		total_best_talent = 36,// 进阶天赋
		total_dkp = 37,// 获得DKP
		max_power5 = 38,// 装备最大战力五强 coll
		max_power10 = 39,// 装备最大战力十强
		max_friend = 43,// 好友数量
		rank_top = 44,// 得到排名 coll
		total_far_clear = 45,// 击杀异界
		/// <summary>
		/// Quality counters run 51 to 58, one per quality level from 1 to 8.
		/// </summary>
		quality1_times = 51,// 抽品质1英雄（绿色）coll
		quality2_times = 52,// 抽品质2英雄（蓝色）coll
		quality3_times = 53,// 抽品质3英雄（紫色）coll
		quality4_times = 54,// 抽品质4英雄（橙色）coll
		quality5_times = 55,// 抽品质5英雄（粉色）coll
		quality6_times = 56,// 抽品质6英雄
		quality7_times = 57,// 抽品质7英雄
		quality8_times = 58,// 抽品质8英雄
		vip_level = 67,// vip等级 coll
		summon_times = 68,// 抽卡次数-综合 coll
		quest_item_get = 69,// 获取道具 coll
		summon_times1 = 70,// 金币召唤次数
		summon_times2 = 71,// 钻石召唤次数
		StageClear = 72,// 关卡扫荡 change 39 to 19 + 16 + 17
		lvup_equipment = 73,// 装备升级 39
		skillup_times = 74,// 消耗技能点次数
		mission_times = 75,// 发放任务次数
		mission_total = 76,// 完成任务总次数
		stage2_times = 77,// 精英关卡次数
		stage_times0 = 78,// 当天通过经典关卡次数
		stage_times1 = 79,// 当天通过黄金关卡次数
		stage_times2 = 80,// 当天通过精英关卡次数
		world_boss_times = 81,// 讨伐BOSS次数
		world_boss_dmg = 82,// 造成BOSS最大增
		total_rob_win = 83,// 击败
		total_ladder_win = 84,// 击败
		total_world_boss = 85,// 击败
		starup_times = 86,
		colorup_times = 87,
		
		/// <summary>
		/// Daily counters take 88 to 91 and matching totals take 92 to 95, in the same order, so
		/// the total is the daily value plus 4.
		/// </summary>
		rtpvp_today = 88,
		yacb_today = 89,
		bj_today = 90,
		mjdb_today = 91,

		rtpvp_total = 92,
		yacb_total = 93,
		bj_total = 94,
		mjdb_total = 95,

		/// <summary>
		/// From 96 to 106 the values continue without gaps.
		/// </summary>
		stages_today = 96,
		sweep_today = 97,
		gem_summon_today = 98,
		friend_pvp_today = 99,
		friend_pvp_total = 100,

		star3_hero = 101,
		star4_hero = 102,
		star5_hero = 103,
		color1_equip = 104,
		color2_equip = 105,
		color3_equip = 106,
	}
}

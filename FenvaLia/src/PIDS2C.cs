/*
 * Integer ids anchored at Invalid = 3000. Each member takes the next integer by position, from
 * PlayerData at 3001 to ActSpecConsume at 3103.
 */
namespace FenvaLia
{
	public enum PIDS2C
	{
		Invalid = 3000,
		PlayerData, //3001,
		PveFightBegin, //3002,
		PveFightNodes, //3003,
		AddHero, //3004,
		ArenaFight,	//3005,
		ArenaReward,	//3006,
		RefreshDungeonTimes, //3007,
		UserStageData, //3008,
		StageComplete, //3009,
		GuildStageComplete, //3010,
		QuestDone, //3011,
		MainQuestChange, //3012
		HeroChanged, //3013,
		RemoveHero, //3014,
		ItemTable, //3015,
		ItemData, //3016,
		EquipmentData, //3017,
		DelEquipment, //3018,
		AddItem, //3019,
		Today, //3020,
		Toweek, //3021,
		OtherHomeData,	//3022
		RobStart, //3023,
		RobComplete, //3024,
		RobFightList, //3025,
		Mail, //3026,
		MsgWithFriend, //3027,
		NewMsgData, //3028,
		DayChanged, //3029,
		Rename, //3030,
		HomeBoxResult, //挖掘箱子送数据至服务器  3031
		SummonResult,  // 3032
		ToplistHeader, //3033,
		ToplistTarget, //3034,
		ToplistTargetShowData, //3035,
		ToplistChallenge, //3036,
		LadderFightList, //3037.
		LadderFightNodes, //3038,
		LadderFightHeroExp, //3039,
		RobFightNodes, //3040,
		AuctionData, //3041
		ShopData, //3042,
		SearchFriendRes, //3043,
		NewFriend, //3044,
		FriendList, //3045,
		FriendRequest, //3046,
		GuildList, //3047,
		GuildMemberList, //3048,
        LegionSkillList, //3049,
        SweepResult, //3050,
        FarData, //3051,
        FarAwardData, //3052,
        AdventureItem, //3053,
        BoxResult, //3054
        RobToplistHeader, //3055,
        RobToplistDetail, //3056,
        RandName, //3057 随机名字
        /// <summary>
        /// MapAwardState and MapAwardBoxRes have no number comments. By position they are 3058 and
        /// 3059, which is why SoulBoxInfo lands on 3060.
        /// </summary>
        MapAwardState,//地图宝箱奖励
        MapAwardBoxRes,
        SoulBoxInfo, //3060\
        SoulBoxRes,
        SettingProp,
        ActivityFirstChargeGift, //首冲奖励
        ActivityGrowPlan, //成长计划
        ActivityChargeGift, //充值赠礼
        ActivityConsumeGift, //消费赠礼
        ActivityExchange, //兑换商店
        ActivityVipGift, //vip赠礼
        ActivityData, //活动数据（collection）
        WorldBoss, //3070,
        FightResultWorldBoss, //3071
        Mission, //3072 给客户端的可接任务
        MissionResult,//3073
        NewMission, //3074
        /// <summary>
        /// From here to ChatTargetInfo the members carry no numbers. DuelUserData is 3075, the
        /// RTPVP group spans 3077 to 3085, IosChargeDone is 3086 and ChatTargetInfo is 3089.
        /// </summary>
        DuelUserData,
        DuelFightNodes,
        RTPVPFightStart,
        RTPVPFightNode,
        RTPVPFightAbort,
        RTPVPFightResult,
        RTPVPMatchTarget,
        RTPVPMatchHeroes,
        RTPVPMatchSignUpResponse,
        RTPVPMatchFreeHero,
        RTPVPFightList,
        IosChargeDone, //IOS计费点完成
        Chat,    //聊天数据
        ChatList, //聊天目标列表
        ChatTargetInfo, //发送目标信息

        /// <summary>
        /// The blank line leaves no gap in values. TopListGroup is 3090 because it follows
        /// ChatTargetInfo at 3089.
        /// </summary>
        TopListGroup, //3090 得到某种排行的竞争群组
        TopListData, //3091

        CommonValueChange, //3092 通用数值改变

        InviteeList, //3093 获取邀请的玩家列表

        ActivityOnlineGift, //3094

        TreasureDiscData, //3095 奇宝信息
        TreasureResult, //3096 奇宝招募结果
        TreasureLogList, //3097 奇宝log数据

        GetOnlineGift, //3098 领取在线奖励
        NotifyItemsPanel, //3099 更新道具面板
        /// <summary>
        /// ScrollTips is 3100, and the three Act members after it are 3101 to 3103.
        /// </summary>
        ScrollTips,

        ActContinusLogin,    //连续登录
        ActSpecCharge,       //特定充值
        ActSpecConsume       //特定消费
    }
}

/*
 * Integer ids named for client actions, anchored at Invalid = 1000. Every later member takes the
 * next integer, so the set runs contiguously from 1001 to 1085.
 */
namespace FenvaLia
{
	public enum PIDC2S
	{
		Invalid = 1000,
		SetEmail,
		RequestPveFight, //1002,
		RequestPvpFight, //1003,
		PveDone, //1004,
		OpenHomeRandBox, //1005,
		RequestSummon, //1006
		RequestArenaFight, //1007,
		GetArenaReward, // 1008
		RequestRob, //1009,
		RobDone, //1010,
		GMCommand, //1011,
		ExpandHeroLimit, //1012,
		GetQuestReward, //1013,
		GetMainQuestAward, //1014,
		ColorUpHero, //1015,
		StarUpHero, //1016
		SkillUpHero, //1017
		SetLeader, //1018,
		SetHeroPos, //1019,
		SetHeroState, //1020
		HeroDismiss, //1021,
		OtherHome, //1022,
		LoadMail, //1023,
		GetMailAttachment, //1024,
		DelMail, //1025,
		SendMail, //1026
		SendMsg, //1027,
		LoadMsg, //1028,
		ReadMsgFrom, //1029,
		/// <summary>
		/// This member carries no number comment. By position it is 1030, and the members up to
		/// IosCharge follow as 1031 to 1037.
		/// </summary>
		GetTotalLoginReward,
		CheckIn,
		GetCheckInReward,
		GetLevelReward,
		GetChargeReward,
		GetRobFightRecord,
		BuyShopItem,
		GetGiftByCode,
		IosCharge, //1038,
		Rename,
		StarUpEquipment,
		LevelUpEquipment,
		ColorUpEquipment,
		SetSignature, //1043  //个性签名
		TutorialStepDone,
		SelectLeaderSkill, //1045  一键装备统御技能
		Sweep,
		BuyAdventureItem,	//1047 购买综合商店里的宝箱

        /// <summary>
        /// Blank lines and group comments do not affect numbering. GetRandName is 1048 only because
        /// it follows BuyAdventureItem at 1047.
        /// </summary>
        GetRandName, //1048 取随机名字
        GetMapAward, //1049 领取地图奖励

        //社交
        SearchFriend, //1050 搜索好友
        AddFriend, //1051 添加好友/添加为关注
        FriendDual, //1052 同意或者拒绝

        //活动
        GetGrowPlanGem,
        LoadActivity, //1054
        GetActivityConsumeGift, //1055
        GetActivityExchangeGift, //1056
        BuyVipGift, //1057

        //世界Boss
        LoadWorldBoss, //1058,
        BuyWorldBossTimes, //1059,

        //任务
        AcceptMission, //1060,
        DelMission, //1061,
        FinishMission, //1062,


        //实时PVP
        RTPvPGetFreeHero, //1063 获取免费试用英雄
        RTPvPSignUp, //1064 报名RTPVP
        RTPvPCancel, //1065 取消RTPVP
        RTPvPReady, //1066 就绪        
        CastHeroSkill, //1067 施放英雄技能
        SetTempHeroPos,  //1068 布阵临时英雄的技能站位信息

        ReqActivityPvEFight, //1069 请求开始活动里的PvE战斗

        /// <summary>
        /// Chat and SearchChatTarget have no number comments. By position they are 1070 and 1071,
        /// which keeps ChargeOrderDone at 1072.
        /// </summary>
        Chat,   //聊天相关
        SearchChatTarget, //搜索聊天对象

        ChargeOrderDone, //1072

        EnterInviteCode, //1073
        GetInviteeData, //1074
        GetInviteReward, //1075

        /// <summary>
        /// GetOnlineGift is 1076 by position.
        /// </summary>
        GetOnlineGift, //领取在线奖励

        ReportClientAct, //1077

        GetTreasureDisc, //1078 获取指定奇宝的信息
        BuyTreasure, //1079 购买奇宝
        UpgradeDisc, //1080 升级奇宝

        GetActivityContinusLoginReward, //1081 领取活动 - 连续登录奖励
        GetActivitySpecChargeReward, //1082 领取活动 - 特定充值奖励
        GetActivitySpecConsumeReward, //1083 领取活动 - 特定消费奖励
        GetSettingProp, //1084 获取设置数据
        /// <summary>
        /// GetMissionData is the last member, at 1085. Adding a member anywhere but the end changes
        /// every id after it.
        /// </summary>
        GetMissionData //1085 获取任务数据
    }
}

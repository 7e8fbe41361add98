/*
 * Ids starting at Invalid = 5000, each member one higher by position, ending at GetMapAwardState =
 * 5045.
 */
namespace FenvaLia
{
	public enum ReqId
	{
		Invalid = 5000,
		BuyStrength,	//5001
		BuyGold,	//5002
		ToplistHeader,	//5003
		ToplistTarget,	//5004
		ToplistUserData,	//5005
		ToplistChallenge,	//5006
		ToplistBuy,	//5007
		ToplistClearCD,	//5008
		RobBuy,	//5009
		ReadFightRecord,	//5010
		AuctionList,	//5011
		AuctionBid,	//5012
		OpenShop,	//5013
		RefreshShopItems,	//5014
		RequestFriendList,	//5015
		ResponseAddFriend,	//5016
		RemoveFriend,	//5017
		SendStr,	//5018
		GetStr,	//5019
		RefreshLeaderSkill,	//5020
		LearnLeaderSkill,	//5021
		UpgradeLegionTech,	//5022
		SetIconHero,	//5023
		SelectLegionTech,	//5024
		SetHeroEquipment,	//5025
		SellRubbish,	//5026
		SellItem,	//5027
		UseItem,	//5028
		DecomposeItem,	//5029
		FormulaBuild,	//5030
		FarFight,	//5031
		FarReset,	//5032
		FarAward,	//5033
		GetRobTopListHeader,	//5034
		GetRobTopListDetail,	//5035
		OpenSoulBox,//5036
		ResetStage,	//5037
		GuildPVEPrepare,	//5038
		GuildPVEFight,	//5039
		BuySkillPoint, //5040
		GetTopListGroup, //5041请求排行榜竞争群组
		GetTopListData, //5042
		/// <summary>
		/// GetHourGift has no number comment. Because it follows GetTopListData at 5042, it is
		/// 5043.
		/// </summary>
		GetHourGift, //整点礼包
		/// <summary>
		/// Position makes this 5044.
		/// </summary>
		SelectStartHero, //5044 选择开局英雄
		/// <summary>
		/// New ids belong after this member. Inserting one earlier renumbers every id that follows.
		/// </summary>
		GetMapAwardState, //5045 地图宝箱奖励状态
	}
}

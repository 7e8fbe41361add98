/*
 * Link targets numbered from NoLink = 0. Max is 24, one past UIWorldBoss at 23.
 */
namespace FenvaLia
{
	public enum QuestLinkType
	{
		NoLink = 0,
		UICharge,
		UIHeroMgr,
		UIArena,
		UIPvpRob,
		UICasino,
		UIShop,
		UIHotel,
		UIGoldHand,
		UIBlackMarket,
		UITech,
		UITalent,
		UIFriend,
		UIBackPack,
		UIGuild,
		UIPve0,
		UIPve1,
		UIPve2,
		UIBuyStr,
		UIBuyGold,
		UIItemList,
		UIMission,
		UIFar,
		UIWorldBoss,

		Max
	}
}

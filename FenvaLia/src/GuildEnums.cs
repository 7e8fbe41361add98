/*
 * Guild join options, guild log entry kinds and member ranks, each numbered from zero by position.
 */
namespace FenvaLia
{
	public enum GuildJoinOpt
	{
		Normal,
		FreeJoin,
		ForbidJoin
	}

	public enum GuildLogType
	{
		ShopBuy = 0,
		Join,
		Quit,
		RankChange,
		OptChange,
		Notice,
		InstanceReset,
		InstanceDone,
		Build,
		Kick,
		ChangeMaster
	}

	public enum GuildRank
	{
		Normal,
		Official,
		Master
	}
}

/*
 * Shop kinds from Normal = 0. Max is 5, the count of kinds before it.
 */
namespace FenvaLia
{
	public enum ShopType
	{
		Normal = 0,
		Fame,
		Far,
		Goblin, //保健商人
		WorldBoss,
		Max
	}
}

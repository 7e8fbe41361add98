/*
 * Item categories: Special is 0, and each later member counts up by one.
 */
namespace FenvaLia
{
	public enum ItemType
	{
		// don't change the order!
		Special = 0,
		Rubish,
		Material4Hero,
		Material4Equipment,
		MaterialOther,
		Piece,
		ResourceBox,
		ItemBox,
		SoulStone,
		ExpItem,
		Other
	}
}

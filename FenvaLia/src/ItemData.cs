/*
 * Represents an item stack of id and count, serialized as two Int32 values, with table lookups for
 * name, color, formula and sell price. Hero items are detected through ItemInfo.IsHero and take
 * their names from HeroInfo.table, other items from ItemInfo.table.
 */
using System.IO;

namespace FenvaLia
{
	// 道具
	public class ItemData
	{
		public int itemId;
		public int count;
		
		/// <summary>
		/// 复制道具数据
		/// </summary>
		/// <param name='data'>
		/// 数据.
		/// </param>
		public void Copy(ItemData data)
		{
			itemId = data.itemId;
			count = data.count;
		}
		
		public void PackTo(BinaryWriter bw)
		{
			bw.Write(itemId);
			bw.Write(count);
		}
		
		public void RestoreFrom(BinaryReader br)
		{
			itemId = br.ReadInt32();
			count = br.ReadInt32();
		}
		
		public bool IsHero()
		{
			return FenvaLia.ItemInfo.IsHero(itemId);
		}

		public bool IsMonster()
		{
			return FenvaLia.ItemInfo.IsMonster(itemId);
		}
		
		/// <summary>
		/// Builds a fresh HeroData with quality 0 and the hero table's initial star; non-hero items
		/// give null.
		/// </summary>
		public HeroData GetHeroData()
		{
			if(IsHero())
			{
				HeroData data = new HeroData();
				data.heroId = itemId;
				data.quality = 0;
				data.star = HeroInfo.table[data.heroId].initStar;
				return data;
			}
			return null;
		}

		/// <summary>
		/// 道具的名称(*个数)
		/// </summary>
		/// <returns>
		/// The desc.
		/// </returns>
		public string GetDesc()
		{
			if(IsHero())
			{
				// For heroes, count is used as the HeroQualityInfo key that picks a color prefix,
				// and no "x count" suffix is added.
				return FenvaLia.StaticData.ColorName[HeroQualityInfo.table[count].color] + GetName();
			}
			else
			{
				return ItemInfo.table[itemId].itemName + "x" + count;
			}
		}

        /// <summary>
        /// 道具的名称
        /// </summary>
        /// <returns></returns>
        public string GetDesc2Line()
        {
            if (IsHero())
                return FenvaLia.StaticData.ColorName[HeroQualityInfo.table[count].color] + GetName();
            else
                return GetName() + "\n" + count;
        }

		public string GetName()
		{
			if(IsHero())
				return HeroInfo.table[itemId].name;
			else
				return ItemInfo.table[itemId].itemName;
		}
		
		public int GetColor()
		{
			return ItemInfo.table[itemId].color;
		}

        public Formula form
        {
            get
            {
                return ItemInfo.table[itemId].form;
            }
        }

        public int GetSellGold()
        {
            // Unit sell price times count, e.g. price 10 and count 3 give 30.
            return ItemInfo.table[itemId].sellPrice * count;
		}
	}
}

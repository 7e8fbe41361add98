/*
 * Represents one owned equipment piece as an item id, slot level and accumulated star experience,
 * with level, slot, name, color and formula looked up in ItemInfo.table. Star count and progress
 * inside the current star come from walking StaticData.starUpExpNeed in order. GetProperty
 * combines the table's base properties with growth from slot level and stars. Pack, Restore and
 * Clone all handle the same three fields.
 */
using System.IO;

namespace FenvaLia
{
	// 装备
	public class EquipmentData
	{
		public int itemId;
		public int slotLv = 1;
		
		public int itemLevel
		{
			get
			{
				return ItemInfo.table[itemId].equipmentInfo.level;
			}
		}
		// 升星-当前经验值
		public int starExp = 0;
        /// <summary>
        /// Subtracts each threshold in order while starExp covers it; e.g. needs {10,20,30} and
        /// starExp 35 give star 2 with 5 left.
        /// </summary>
        public int star
        {
            get
            {
                int star = 0;
                int exp = starExp;
                foreach (int starExpNeed in StaticData.starUpExpNeed)
                {
                    if (exp >= starExpNeed)
                    {
                        ++star;
                        exp -= starExpNeed;
                    }
                    else
                    {
                        return star;
                    }
                }
                return star;
            }
        }

        /// <summary>
        /// Same walk as star but returns the leftover; the example above gives 5.
        /// </summary>
        public int curStarExp
        {
            get
            {
                int exp = starExp;
                foreach (int starExpNeed in StaticData.starUpExpNeed)
                {
                    if (exp >= starExpNeed)
                    {
                        exp -= starExpNeed;
                    }
                    else
                    {
                        return exp;
                    }
                }
                return exp;
            }
        }

        public float curStarProgress
        {
            get
            {
                // Indexes starUpExpNeed[star]; once star equals the table length the progress is full.
                int s = star;
                if (s >= StaticData.starUpExpNeed.Length)
                    return 1.0f;
                return curStarExp*1.0f/StaticData.starUpExpNeed[s];
            }
        }

		public int slot
		{
			get
			{
				return ItemInfo.table[itemId].equipmentInfo.slot;
			}
		}
		
		/// <summary>
		/// Levels the up cost.
		/// </summary>
		/// <returns>
		/// The up cost.
		/// </returns>
		/// <param name='lvTimes'>
		/// 升级花费
		/// </param>
		public int LevelUpCost(int lvTimes)
		{
			int cost = 0;
			// Sums levelUpGold from index slotLv through slotLv+lvTimes-1; e.g. slotLv 3 and
			// lvTimes 2 add entries 3 and 4, and lvTimes <= 0 costs 0.
			for(int i = slotLv; i < slotLv + lvTimes; ++i)
			{
				cost += EquipmentInfo.levelUpGold[i];
			}
			return cost;
		}
		
		public void Pack(BinaryWriter bw)
		{
			bw.Write(itemId);
			bw.Write(slotLv);
			bw.Write(starExp);
		}
		
		public void Restore(BinaryReader br)
		{
			itemId = br.ReadInt32();
			slotLv = br.ReadInt32();
			starExp = br.ReadInt32();
		}
		
		public string GetName()
		{
			return ItemInfo.table[itemId].itemName;
		}

		/// <summary>
		/// 获取装备属性
		/// </summary>
		/// <returns>
		/// The property.
		/// </returns>
		public FightProperty GetProperty()
		{
			FightProperty prop = new FightProperty();
			EquipmentInfo eInfo = ItemInfo.table[itemId].equipmentInfo;
			prop.Clone( eInfo.prop );
			
			for(int i = 0; i < eInfo.growAttrType.Length; ++i)
			{
				// Growth per attribute is growLv times levels above 1 plus growStar times stars;
				// e.g. growLv 5, slotLv 4, growStar 2, star 3 adds 15+6=21.
				prop.AddPropValueByID( (PropertyID)eInfo.growAttrType[i], eInfo.growLv[i] * (slotLv - 1) + eInfo.growStar[i] * star);
			}
			return prop;
		}

		public void Clone(EquipmentData ed)
		{
			itemId = ed.itemId;
			slotLv = ed.slotLv;
			starExp = ed.starExp;
		}

		public int GetColor()
		{
			return ItemInfo.table[itemId].color;
		}

        //返回最大星
        public int GetStarMax()
        {
            int lv = GetColor();
            if(lv < 1)
                return 0;
            
            // Two stars per color step minus one: color 3 allows 5 stars.
            return 2 * lv - 1;
        }

		/// <summary>
		/// 升星到最大等级需要的经验值
		/// </summary>
        public int ExpStarUpToMax()
        {
            int lv = GetColor();
            if (lv < 1)
                return 0;
            
            int max = GetStarMax();
            // Sums the first max thresholds and subtracts starExp, clamping at 0 when already at
            // or past the cap.
            int need = 0;
            for (int i = 0; i < max; ++i)
            {
                need += StaticData.starUpExpNeed[i];
            }
            need -= starExp;
            if (need < 0)
                need = 0;
            return need;
        }

        /// <summary>
        /// Three gems per missing experience point.
        /// </summary>
        public int GemStarUpToMax()
        {
            return 3 * ExpStarUpToMax();
        }

        public Formula form
        {
            get
            {
                return ItemInfo.table[itemId].form;
            }
        }
	}
}

/*
 * Builds the static item catalogue from text resources. ItemInfo, EquipmentInfo and Formula each
 * load a resource with StaticData.LoadContent and hand it to TableReader.Parse, whose per-row
 * ParseInfo skips the header row and adds one object to a static dictionary. Load order matters.
 * EquipmentInfo rows are also added into ItemInfo.table, and Formula rows write crafting data back
 * into existing ItemInfo and HeroInfo entries, so ItemInfo.Load must run before
 * EquipmentInfo.Load, and both, along with the hero table, before Formula.Load. Calling
 * ItemInfo.Load again replaces ItemInfo.table and drops any equipment already added to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using mmo;

namespace FenvaLia
{
    public class ItemInfo
    {
        public int itemId;
        public string itemName;
        public string desc;
        public int columnInBag;//1:用于装备背包 2:用于材料背包
        public int itemType;
        public int columnInBook;//1:用于装备图录 2:用于材料图录
        public string icon;
        public int color;
        public int sellPrice;
        public string spec;
        /// <summary>
        /// Comes from the item row, but Formula parsing overwrites it with the material count of
        /// the first formula that uses this item, if productItemId is still 0 at that point.
        /// </summary>
        public int needCount;
        /// <summary>
        /// Read from the item row; when that is 0, Formula parsing sets it to the product of the
        /// first formula listing this item as a material.
        /// </summary>
        public int productItemId;
        /// <summary>
        /// Filled only for ItemBox rows, from spec; it stays null for other types and when spec
        /// does not parse.
        /// </summary>
        public BoxRateInfo boxRate;
        public int decompositionValue;
        public EquipmentInfo equipmentInfo;
        public Formula form;
        public int sourceMode;//产生方式
        public List<int> stages;//出现关卡
        public int dropCD;
        public int productneedGold;//合成需要的钱

        /// <summary>
        /// Holds every item row plus every equipment row added by EquipmentInfo.ParseInfo.
        /// </summary>
        public static Dictionary<int, ItemInfo> table;
        /// <summary>
        /// Holds only item rows whose columnInBook is above 0; the same objects are also in table.
        /// </summary>
        public static Dictionary<int, ItemInfo> tableMat;
        static char[] trimChar = new char[]{'"'};
        /// <summary>
        /// Columns are read in a fixed order through a running offset, so adding a column means
        /// shifting every later read. Convert.ToInt32 throws FormatException on non-numeric text,
        /// and Dictionary.Add throws ArgumentException on a repeated itemId.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            ItemInfo si = new ItemInfo();
            si.itemId = Convert.ToInt32(fields[offset++]);
            // Trim(trimChar) removes only double quotes at either end of the name.
            si.itemName =Convert.ToString(fields[offset++]).Trim(trimChar);
            si.sellPrice = Convert.ToInt32(fields[offset++]);
            si.desc = fields[offset++].Trim(trimChar);
            si.columnInBag = Convert.ToInt32(fields[offset++]);
            si.itemType = Convert.ToInt32(fields[offset++]);
            si.color = Convert.ToInt32(fields[offset++]);
            si.icon = fields[offset++];
            si.productItemId = Convert.ToInt32(fields[offset++]);
            si.needCount = Convert.ToInt32(fields[offset++]);
            si.spec = fields[offset++];
            si.decompositionValue = Convert.ToInt32(fields[offset++]);
            si.dropCD = Convert.ToInt32(fields[offset++]);
            si.columnInBook = Convert.ToInt32(fields[offset++]);

            if(si.itemType == (int)ItemType.ItemBox)
            {
                si.boxRate = BoxRateInfo.Parse(si.spec);
                // A bad spec does not reject the row: the item is still added with a null boxRate,
                // and only a console line is written.
                if(si.boxRate == null)
                {
                    Console.WriteLine("XXX InvalidSpecField {0},{1},{2}", si.itemId, si.itemName, si.spec);
                }
            }
            if(si.columnInBook > 0)
                tableMat.Add(si.itemId, si);
            table.Add(si.itemId, si);
        }
        /// <summary>
        /// Recreates both dictionaries, so a reload discards earlier rows, including equipment
        /// added by EquipmentInfo. Returns false when the resource text is null; otherwise it
        /// succeeds only if TableReader.Parse reports a positive count.
        /// </summary>
        public static bool Load(string res)
        {
            table = new Dictionary<int, ItemInfo>();
            tableMat = new Dictionary<int, ItemInfo>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(ItemInfo.ParseInfo));
            return rcount > 0;
        }

        /// <summary>
        /// Draws a random position below table.Count and walks the keys in dictionary order until
        /// it reaches that position, so the cost grows with table size. It returns 0 if the walk
        /// ends without a match.
        /// </summary>
        public static int GetRandomId()
        {
            int rv = Timer.rand.Next(table.Count);
            int j = 0;
            foreach(int i in table.Keys)
            {
                if(j == rv) return i;
                ++j;
            }
            return 0;
        }

        /// <summary>
        /// The range is 50000 inclusive to 50100 exclusive. It overlaps IsItem for 50001–50099 and
        /// also accepts 50000, which IsItem rejects.
        /// </summary>
        public static bool IsSpecialItem(int itemId)
        {
            return itemId >= 50000 && itemId < 50100;
        }
        /// <summary>
        /// Accepts 1 through 999 inclusive; IsMonster below accepts 10000 through 19999.
        /// </summary>
        public static bool IsHero(int heroId)
        {
            return heroId > 0 && heroId <= 999;
        }
        public static bool IsMonster(int monsterId)
        {
            return monsterId >= 10000 && monsterId < 20000;
        }
        /// <summary>
        /// These test item and equipment id ranges: items 50001–59999
        /// and equipment 40001–49999.
        /// </summary>
        public static bool IsItem(int itemId)
        {
            return itemId >= 50001 && itemId <= 59999;
        }
        public static bool IsEquipment(int equipmentId)
        {
            return equipmentId >= 40001 && equipmentId <= 49999;
        }
    }

    public class EquipmentInfo
    {
        public int level;
        public int slot;
        public int weaponType;
        public int nextId;
        public int[] growAttrType = new int[5];
        public float[] growLv = new float[5];
        public float[] growStar = new float[5];
        public int skillId;
        public FightProperty prop = new FightProperty();

        public static Dictionary<int, int> levelUpGold = new Dictionary<int, int>();
        public static Dictionary<int, ItemInfo> table;
        static char[] trimChar = new char[]{'"'};
        /// <summary>
        /// Each equipment row creates an ItemInfo and its EquipmentInfo, linked through
        /// equipmentInfo. The same object is registered in ItemInfo.table and in this table. An id
        /// already present in ItemInfo.table throws before this table is touched.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            ItemInfo ii = new ItemInfo();
            EquipmentInfo ei = new EquipmentInfo();
            ii.equipmentInfo = ei;
            ii.itemId = Convert.ToInt32(fields[offset++]);
            ii.itemName =  Convert.ToString(fields[offset++]).Trim(trimChar);
            ei.level = Convert.ToInt32(fields[offset++]);
            ei.nextId= Convert.ToInt32(fields[offset++]);
            // The slot column is one-based and is stored zero-based, so a file value of 1 becomes
            // 0.
            ei.slot = Convert.ToInt32(fields[offset++]) - 1;
            ei.weaponType = Convert.ToInt32(fields[offset++]);
            ii.color = Convert.ToInt32(fields[offset++]);
            ii.sellPrice = Convert.ToInt32(fields[offset++]);
            ii.icon = fields[offset++];
            // FightProperty.ParseInfo consumes its own columns, and the offset it returns is where
            // the five grow triples start.
            offset = ei.prop.ParseInfo(fields, offset);
            // Five triples of attribute type, per-level growth and per-star growth follow. The
            // floats use InvariantCulture, so '.' is always the decimal separator.
            for(int i = 0; i < 5; ++i)
            {
                ei.growAttrType[i] = Convert.ToInt32(fields[offset++]);
                ei.growLv[i] = Convert.ToSingle(fields[offset++], CultureInfo.InvariantCulture);
                ei.growStar[i] = Convert.ToSingle(fields[offset++], CultureInfo.InvariantCulture);
            }
            ei.skillId = Convert.ToInt32(fields[offset++]);
            ii.decompositionValue = Convert.ToInt32(fields[offset++]);
            ii.desc = fields[offset++].Trim(trimChar);
            ii.dropCD = Convert.ToInt32(fields[offset++]);
            // Equipment rows carry no bag column, so columnInBag is fixed to the equipment bag
            // value.
            ii.columnInBag = (int)FenvaLia.EquipmentSlot.EquipMentBag;
            ItemInfo.table.Add(ii.itemId, ii);
            table.Add(ii.itemId, ii);
        }
        public static bool Load(string res)
        {
            // Recreates only its own table; ItemInfo.table must already exist, or the Add in
            // ParseInfo fails.
            table = new Dictionary<int, ItemInfo>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(EquipmentInfo.ParseInfo));
            return rcount > 0;
        }
    }

    public class Formula
    {
        public ItemData product = new ItemData();
        public List<ItemData> material = new List<ItemData>();
        public int formulaId;
        public int goldNeed;

        public static Dictionary<int, Formula> table;
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;
            int offset = 0;
            Formula f = new Formula();
            f.formulaId = Convert.ToInt32(fields[offset++]);
            f.product.itemId = Convert.ToInt32(fields[offset++]);
            f.product.count = Convert.ToInt32(fields[offset++]);
            for(int i = 0; i < 5; ++i)
            {
                ItemData item = new ItemData();
                item.itemId = Convert.ToInt32(fields[offset++]);
                item.count = Convert.ToInt32(fields[offset++]);
                // A material slot with an id or count of 0 or below counts as empty and is
                // skipped.
                if(item.itemId > 0 && item.count > 0)
                {
                    f.material.Add(item);
                    if(ItemInfo.table.ContainsKey(item.itemId))
                    {
                        // Only the first formula that names an item as a material sets that item's
                        // productItemId and needCount; later formulas leave them unchanged.
                        if(ItemInfo.table[item.itemId].productItemId == 0)
                        {
                            ItemInfo.table[item.itemId].productItemId = f.product.itemId;
                            ItemInfo.table[item.itemId].needCount = item.count;
                        }
                    }
                }
            }
            f.goldNeed = Convert.ToInt32(fields[offset++]);
            // Only single-material formulas record their gold cost, storing it on that one
            // material as productneedGold.
            if(f.material.Count == 1)
            {
                if(ItemInfo.table.ContainsKey(f.material[0].itemId))
                {
                    ItemInfo.table[f.material[0].itemId].productneedGold = f.goldNeed;
                }
            }
            table.Add(f.formulaId, f);
            // Products are looked up among items first, then heroes. A product found in neither
            // table is kept only in Formula.table.
            if(ItemInfo.table.ContainsKey(f.product.itemId))
            {
                ItemInfo.table[f.product.itemId].form = f;
                // For equipment products, the first material is dropped from the stored list. This
                // happens after the loop above has already set that material's productItemId and
                // needCount.
                if(ItemInfo.IsEquipment(f.product.itemId))
                    f.material.RemoveAt(0);
            }
            else if(HeroInfo.table.ContainsKey(f.product.itemId))
            {
                HeroInfo.table[f.product.itemId].form = f;
                // For a hero, the first material is taken as the soul stone, so a hero formula
                // needs at least one material. A first-material count of 30 sets initStar to 2, 80
                // sets it to 3, and any other count leaves it unchanged.
                HeroInfo.table[f.product.itemId].soulStoneId = f.material[0].itemId;
                if(30 == f.material[0].count)
                    HeroInfo.table[f.product.itemId].initStar = 2;
                else if(80 == f.material[0].count)
                    HeroInfo.table[f.product.itemId].initStar = 3;
            }
        }

        public static bool Load(string res)
        {
            // Parsing reads ItemInfo.table and HeroInfo.table, so both must be loaded before this
            // call.
            table = new Dictionary<int, Formula>();
            string	rcontent = StaticData.LoadContent(res);
            if(rcontent == null) return false;
            int rcount = TableReader.Parse(rcontent, new LineParser(Formula.ParseInfo));
            return rcount > 0;
        }
    }
}

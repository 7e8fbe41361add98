/*
 * Defines network packets, each deriving from Packet and overriding Pack to write its fields to
 * the inherited writer bw and Restore to read them back from the inherited reader br. Nested
 * objects are delegated to their own Pack/PackTo and Restore/RestoreFrom methods, so each packet's
 * layout is the concatenation of those payloads. Collections go out as an int32 count followed by
 * the elements, and dictionaries as a count followed by key and value pairs. No field tags or
 * lengths are written, so each Restore must read exactly the types Pack wrote, in the same order,
 * or every later value in the stream shifts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mmo;


namespace FenvaLia
{    
    /**
网络协议所用到的辅助类
*/
	
	public class PacketSweepResult : Packet
    {
    	public int stageId;
    	/// <summary>
    	/// Restore appends to these lists instead of replacing them, so only a freshly constructed
    	/// instance ends up holding exactly the entries just read.
    	/// </summary>
    	public List<PVEAwards> results=new List<PVEAwards>();
    	public List<ItemData> extra=new List<ItemData>();
    	
    	/// <summary>
    	/// Layout is stageId, then the results count and each PVEAwards, then the extra count and
    	/// each ItemData. With two results and no extras, that is 4 bytes, a 4-byte count of 2, two
    	/// award payloads, and a 4-byte zero count.
    	/// </summary>
    	public override void Pack()
        {
            bw.Write(stageId);
            
            bw.Write(results.Count);
            foreach (var d in results) {
            	// Awards use their Pack method while the extra items below use PackTo; Restore
            	// pairs each with its matching Restore or RestoreFrom.
            	d.Pack(bw);
            }
            
            bw.Write(extra.Count);
            foreach (var d in extra) {
            	d.PackTo(bw);
            }
        }
        public override void Restore()
        {
        	stageId=br.ReadInt32();
        	// A zero or negative count skips the loop and adds nothing to the list.
        	int nc=br.ReadInt32();
        	for (int i=0; i<nc; ++i) {
        		PVEAwards d=new PVEAwards();
        		d.Restore(br);
        		results.Add(d);
        	}
        	
        	nc=br.ReadInt32();
        	for (int i=0; i<nc; ++i) {
        		ItemData d=new ItemData();
        		d.RestoreFrom(br);
        		extra.Add(d);
        	}
        }
    }
    
	
    //抢无尽关卡相关
    public class PacketRobComplete: Packet
    {
        public bool win;
        public int star;
        public int fame;
        public int medal;
        public string defName;

        /// <summary>
        /// Writes a one-byte bool, three int32 values and a length-prefixed string. With an empty
        /// defName the body is 1 + 12 + 1 = 14 bytes; BinaryWriter throws on a null string, so
        /// defName must be set before packing.
        /// </summary>
        public override void Pack()
        {
            bw.Write(win);
            bw.Write(star);
            bw.Write(fame);
            bw.Write(medal);
            bw.Write(defName);
        }
        public override void Restore()
        {
            win = br.ReadBoolean();
            star = br.ReadInt32();
            fame = br.ReadInt32();
            medal = br.ReadInt32();
            defName = br.ReadString();
        }
    }
    //抢无尽关卡相关
    public class PacketRobFightList: Packet
    {
        public FightRecord record;

        /// <summary>
        /// Pack needs record to be non-null; Restore always builds a new FightRecord and replaces
        /// any previous one.
        /// </summary>
        public override void Pack()
        {
            record.Pack(bw);
        }
        public override void Restore()
        {
            record = new FightRecord();
            record.Restore(br);
        }
    }

    //道具相关
    public class PacketItemData : Packet
    {
        public int showMode;
        public ItemData item;

        /// <summary>
        /// showMode precedes the item payload, and Restore reads them in that same order.
        /// </summary>
        public override void Pack()
        {
            bw.Write(showMode);
            item.PackTo(bw);
        }
        public override void Restore()
        {
            showMode = br.ReadInt32();
            item = new ItemData();
            item.RestoreFrom(br);
        }
    }
    public class PacketItemList : Packet
    {
        public List<ItemData> items;

        /// <summary>
        /// Writes an int32 count and then each item via PackTo. An empty list writes only the zero
        /// count; a null list throws when Count is read.
        /// </summary>
        public override void Pack()
        {
            bw.Write(items.Count);
            foreach (ItemData item in items)
            {
                item.PackTo(bw);
            }
        }

        public override void Restore()
        {
            // The list is replaced here, unlike the lists created at declaration elsewhere in this
            // file, so repeated Restore calls do not accumulate items.
            items = new List<ItemData>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                ItemData item = new ItemData();
                item.RestoreFrom(br);
                items.Add(item);
            }
        }
    }
    public class PacketItemTable : Packet
    {
        public Dictionary<int, ItemData> items;

        /// <summary>
        /// After a leading int32 entry count, each entry is its int key followed by the ItemData
        /// payload.
        /// </summary>
        public override void Pack()
        {
            bw.Write(items.Count);
            foreach (KeyValuePair<int, ItemData> pair in items)
            {
                bw.Write(pair.Key);
                pair.Value.PackTo(bw);
            }
        }

        public override void Restore()
        {
            items = new Dictionary<int, ItemData>();
            
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                int itemIdx = br.ReadInt32();
                ItemData item = new ItemData();
                item.RestoreFrom(br);
                // Dictionary.Add throws ArgumentException if the stream repeats a key; keys packed
                // from a Dictionary are unique, so a matching Pack never produces that case.
                items.Add(itemIdx, item);
            }
        }
    }

    //装备相关
    public class PacketEquipmentData : Packet
    {
        public EquipmentData equipment;

        public override void Pack()
        {
        	equipment.Pack(bw);
        }
        public override void Restore()
        {
            equipment = new EquipmentData();
            equipment.Restore(br);
        }

    }

    //乱入相关
    public class PacketToweekData : Packet
    {
        public ToweekData toweek;

        public override void Pack()
        {
        	toweek.PackTo(bw);
        }
        public override void Restore()
        {
        	toweek = new ToweekData();
        	toweek.RestoreFrom(br);

        }

    }

    //冒险相关
    public class PacketFarData : Packet
    {
        // 冒险信息
        public UserFarData ufd;
        // 是否需要运行冒险关卡
        public bool bCalMonster;

        /// <summary>
        /// The flag is written as a single byte before the UserFarData payload, so Restore must
        /// read the flag first to stay aligned.
        /// </summary>
        public override void Pack()
        {
        	bw.Write(bCalMonster);
            ufd.Pack(bw);
        }
        public override void Restore()
        {
        	bCalMonster = br.ReadBoolean();
        	ufd = new UserFarData();
        	ufd.Restore(br);
        }
    }
    public class PacketFarAward : Packet
    {
        // 冒险奖励物品
        public ItemData award;
        // 冒险奖励金币
        public int gold;
        // 冒险奖励稀有宠物
        public int specailId;

        /// <summary>
        /// Wire order is gold, award, specailId, which differs from declaration order. Restore
        /// follows the wire order, so reordering either side alone shifts every later read.
        /// </summary>
        public override void Pack()
        {
        	bw.Write(gold);
            award.PackTo(bw);
            bw.Write(specailId);
        }
        public override void Restore()
        {
            gold = br.ReadInt32();
        	award = new ItemData();
        	award.RestoreFrom(br);
            specailId = br.ReadInt32();
        }
    }

    //邮件相关
    public class PacketMail : Packet
    {
        // 邮件相关
        public MailData mail;
        
        public override void Pack()
        {
            mail.Pack(bw);
        }
        public override void Restore()
        {
        	// A new MailData is created on each Restore rather than refilling an existing one.
        	mail = new MailData();
        	mail.Restore(br);
        }
    }

    public class PacketSetHeroState : Packet
    {
        public List<int> listHero;
        public int newState;
        
        /// <summary>
        /// newState is written before the hero count. For example, newState 2 with heroes {5, 9}
        /// gives the int32 sequence 2, 2, 5, 9.
        /// </summary>
        public override void Pack()
        {
            bw.Write(newState);
        	bw.Write(listHero.Count);
            foreach(int heroId in listHero)
            {
                bw.Write(heroId);
            }
        }
        public override void Restore()
        {
            // The list is recreated, so Restore replaces any previous hero ids.
            listHero = new List<int>();
            newState = br.ReadInt32();
            int n = br.ReadInt32();
            for(int i = 0; i < n; i++)
            {
                int heroId = br.ReadInt32();
                listHero.Add(heroId);
            }
        }
    }

    //天梯相关
    public class PacketUserList : Packet
    {
        public List<UserLadderBriefData> listUser;

        /// <summary>
        /// Uses the brief form of each ladder entry, so the receiver must restore with RestoreBrief
        /// rather than Restore.
        /// </summary>
        public override void Pack()
        {
            bw.Write(listUser.Count);
            foreach (var ld in listUser)
            {
                ld.PackBrief(bw);
            }
        }
        public override void Restore()
        {
            listUser = new List<UserLadderBriefData>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var ld = new UserLadderBriefData();
                ld.RestoreBrief(br);
                listUser.Add(ld);
            }
        }
    }

    public class PacketUserShowData : Packet
    {
        public UserLadderShowData showData;

        public override void Pack()
        {
            showData.Pack(bw);
        }
        public override void Restore()
        {
            showData = new UserLadderShowData();
            showData.Restore(br);
        }
    }

    //跨服拍卖相关
    public class PacketAuctionData : Packet
    {
        public AuctionItemData aucData;

        public override void Pack()
        {
            aucData.PackTo(bw);
        }
        public override void Restore()
        {
            aucData = new AuctionItemData();
            aucData.RestoreFrom(br);

        }
    }

    //商店相关
    public class PacketShopData : Packet
    {
        public ShopData shop;

        public override void Pack()
        {
            shop.PackTo(bw);
        }
        public override void Restore()
        {
            shop = new ShopData();
            shop.RestoreFrom(br);

        }
    }
    public class PacketBuyShopItem : Packet
    {
        public int shopId;
        public int itemIdx;
        public int refreshTime;

        /// <summary>
        /// Three int32 values in fixed order, twelve bytes in all.
        /// </summary>
        public override void Pack()
        {
            bw.Write(shopId);
            bw.Write(itemIdx);
            bw.Write(refreshTime);
        }

        public override void Restore()
        {
            shopId = br.ReadInt32();
            itemIdx = br.ReadInt32();
            refreshTime = br.ReadInt32();
        }
    }

    //好友相关
    public class PacketFriendData : Packet
    {
        public FriendData friend;
        public override void Pack()
        {
            friend.Pack(bw);
        }

        public override void Restore()
        {
            friend = new FriendData();
            friend.Restore(br);
        }
    }
    public class PacketFriendDataList : Packet
    {
        public List<FriendData> friends;
        /// <summary>
        /// Count-prefixed list; each FriendData uses its own Pack and Restore pair.
        /// </summary>
        public override void Pack()
        {
            bw.Write(friends.Count);
            foreach (FriendData item in friends)
            {
                item.Pack(bw);
            }
        }

        public override void Restore()
        {
            friends = new List<FriendData>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                FriendData item = new FriendData();
                item.Restore(br);
                friends.Add(item);
            }
        }
    }


    // 支援相关
    public class PacketSupporterDataList : Packet
    {
        public List<SupporterData> supporters;
        public override void Pack()
        {
            bw.Write(supporters.Count);
            foreach (SupporterData item in supporters)
            {
                // Same count-then-elements layout as the friend list, restored into a newly
                // created list.
                item.Pack(bw);
            }
        }

        public override void Restore()
        {
            supporters = new List<SupporterData>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                SupporterData item = new SupporterData();
                item.Restore(br);
                supporters.Add(item);
            }
        }
    }

    public class PacketIosCharge : Packet
    {
        public mmo.IapPurchaseInfo purchaseInfo;

        /// <summary>
        /// The purchase info travels as one length-prefixed string built by ToUrlRequestParam.
        /// Restore parses it with FromUrlRequestParam using the same false argument, so both sides
        /// apply the same setting.
        /// </summary>
        public override void Pack()
        {
            bw.Write(purchaseInfo.ToUrlRequestParam(false));
        }
        public override void Restore()
        {
            purchaseInfo = new mmo.IapPurchaseInfo();
            purchaseInfo.FromUrlRequestParam(br.ReadString(), false);
        }
    }

  	// 升星相关
    public class PacketStarUpEquipment : Packet
    {
        public int heroId;
        public int slot;
        public int useGem;
        public int useMatItem;

        /// <summary>
        /// Four int32 values, sixteen bytes, in the order heroId, slot, useGem, useMatItem.
        /// </summary>
        public override void Pack()
        {
            bw.Write(heroId);
            bw.Write(slot);
            bw.Write(useGem);
			bw.Write(useMatItem);
        }

        public override void Restore()
        {
            heroId = br.ReadInt32();
            slot = br.ReadInt32();
            useGem = br.ReadInt32();
			useMatItem = br.ReadInt32();
        }
    }

    // 兵团技能
    public class PacketLegionSkillList : Packet
    {
        public Dictionary<int, int> legionTech;
        /// <summary>
        /// Starts with three zeroed slots. The array length is not written, and Restore reads as
        /// many values as the receiver's array holds, so sender and receiver arrays must have the
        /// same length.
        /// </summary>
        public int[] legionSkillUsed = new int[3] {0, 0, 0};

        /// <summary>
        /// Layout is the tech entry count, then int key/value pairs, then the skill-used slots with
        /// no count. Two tech entries give 4 + 2×8 + 3×4 = 32 bytes.
        /// </summary>
        public override void Pack()
        {
            bw.Write(legionTech.Count);
            foreach (var item in legionTech)
            {
                bw.Write(item.Key);
                bw.Write(item.Value);
            }

            for (int i = 0; i < legionSkillUsed.Length; ++i)
            {
                bw.Write(legionSkillUsed[i]);
            }
        }

        public override void Restore()
        {
            legionTech = new Dictionary<int, int>();

            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                int skillId = br.ReadInt32();
                int skillCount = br.ReadInt32();
                // A repeated skillId in the stream makes Dictionary.Add throw ArgumentException.
                legionTech.Add(skillId, skillCount);
            }
            for (int i = 0; i < legionSkillUsed.Length; ++i)
            {
                legionSkillUsed[i] = br.ReadInt32();
            }
        }
    }

	// 兑换物品相关
    public class PacketAdventureItem : Packet
    {
        public ItemData item;
        public int price;

        /// <summary>
        /// The item payload precedes the price, the opposite of PacketFarAward, where the int comes
        /// before the item.
        /// </summary>
        public override void Pack()
        {
        	item.PackTo(bw);
            bw.Write(price);
        }

        public override void Restore()
        {
        	item = new ItemData();
        	item.RestoreFrom(br);
            price = br.ReadInt32();
        }
    }
    
    //抢夺显示排行榜榜相关
    public class PacketRobTopList: Packet
    {
        public List<UserRobTopData> listUser;

        /// <summary>
        /// Brief form per entry, matched by RestoreBrief on the reading side.
        /// </summary>
        public override void Pack()
        {
            bw.Write(listUser.Count);
            foreach (var ld in listUser)
            {
                ld.PackBrief(bw);
            }
        }
        public override void Restore()
        {
            listUser = new List<UserRobTopData>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var ld = new UserRobTopData();
                ld.RestoreBrief(br);
                listUser.Add(ld);
            }
        }
    }
    
     //抢夺显示排行榜英雄详细榜相关
    public class PacketRobTopListDetail: Packet
    {
        public UserRobTopData target;

        /// <summary>
        /// Uses the full Pack/Restore of the entry, not the brief form used by PacketRobTopList.
        /// </summary>
        public override void Pack()
        {
           target.Pack(bw);
        }
        public override void Restore()
        {
        	target = new UserRobTopData();
            target.Restore(br);
        }
    }

    // 活动相关
    public class PacketActivityChargeGift : Packet
    {
        public ActivityChargeGift activity;

        /// <summary>
        /// This and the following activity packets each carry one object, written with PackTo and
        /// restored into a newly created instance with RestoreFrom.
        /// </summary>
        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityChargeGift();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivityConsumeGift : Packet
    {
        public ActivityConsumeGift activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityConsumeGift();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivityExchange : Packet
    {
        public ActivityExchange activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityExchange();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivityVipGift : Packet
    {
        public ActivityVipGift activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityVipGift();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivityOnlineGift : Packet
    {
        public ActivityOnlineGift activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityOnlineGift();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivityContinusLogin : Packet
    {
        public ActivityContinusLogin activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivityContinusLogin();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivitySpecCharge : Packet
    {
        public ActivitySpecCharge activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivitySpecCharge();
            activity.RestoreFrom(br);
        }
    }
    public class PacketActivitySpecConsume : Packet
    {
        public ActivitySpecConsume activity;

        public override void Pack()
        {
            activity.PackTo(bw);
        }

        public override void Restore()
        {
            activity = new ActivitySpecConsume();
            activity.RestoreFrom(br);
        }
    }

    public class PacketActivityData : Packet
    {
        public UserActivityData data;

        public override void Pack()
        {
            data.PackTo(bw);
        }

        public override void Restore()
        {
            data = new UserActivityData();
            data.RestoreFrom(br);
        }
    }

    // 世界BOSS相关
    public class PacketWorldBoss : Packet
    {
        public WorldBoss wb;
        public int myRankMax;
        public int myRankTotal;
        public long myDmgMax;
        public long myDmgTotal;

        /// <summary>
        /// After the WorldBoss payload come two int32 ranks and two int64 damage totals, 4 + 4 + 8
        /// + 8 = 24 bytes. The damages are written as long, so they must be read with ReadInt64.
        /// </summary>
        public override void Pack()
        {
            wb.PackTo(bw);
            bw.Write(myRankMax);
            bw.Write(myRankTotal);
            bw.Write(myDmgMax);
            bw.Write(myDmgTotal);
        }

        public override void Restore()
        {
            wb = new WorldBoss();
            wb.RestoreFrom(br);
            myRankMax = br.ReadInt32();
            myRankTotal = br.ReadInt32();
            myDmgMax = br.ReadInt64();
            myDmgTotal = br.ReadInt64();
        }
    }
    public class PacketFightResultWorldBoss : Packet
    {
        public long currentDmg;
        public int myRankMax;
        public int myRankTotal;
        public long myDmgMax;
        public long myDmgTotal;

        public int gemCost;
        public int gemSkillCount;

        /// <summary>
        /// Fixed 40-byte body: currentDmg (8), two ranks (4 each), two damage totals (8 each), and
        /// gemCost and gemSkillCount (4 each).
        /// </summary>
        public override void Pack()
        {
            bw.Write(currentDmg);
            bw.Write(myRankMax);
            bw.Write(myRankTotal);
            bw.Write(myDmgMax);
            bw.Write(myDmgTotal);
            bw.Write(gemCost);
            bw.Write(gemSkillCount);
        }

        public override void Restore()
        {
            currentDmg = br.ReadInt64();
            myRankMax = br.ReadInt32();
            myRankTotal = br.ReadInt32();
            myDmgMax = br.ReadInt64();
            myDmgTotal = br.ReadInt64();
            gemCost = br.ReadInt32();
            gemSkillCount = br.ReadInt32();
        }
    }


    // 任务相关
    public class PacketMission : Packet
    {
        public MissionData md;

        public override void Pack()
        {
            md.PackTo(bw);
        }

        public override void Restore()
        {
            md = new MissionData();
            md.RestoreFrom(br);
        }
    }

    // 天梯相关
    public class PacketLadderHeroExp : Packet
    {
        public int expValue;
        /// <summary>
        /// Created with the packet; Restore appends to it rather than replacing it.
        /// </summary>
        public List<HeroLevelExp> heroExp = new List<HeroLevelExp> ();

        public override void Pack()
        {
            bw.Write(expValue);
            bw.Write(heroExp.Count);
            foreach (var exp in heroExp)
            {
				exp.Pack(bw);
            }
        }

        /// <summary>
        /// expValue comes first, then the entry count and each HeroLevelExp.
        /// </summary>
        public override void Restore()
        {
            expValue = br.ReadInt32();
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                HeroLevelExp exp = new HeroLevelExp();
                exp.Restore(br);
                heroExp.Add(exp);
            }
        }
    }
	
	//消息相关
    public class  PacketMsgData: Packet
    {
        public MsgData md;
        public override void Pack()
        {
        	md.PackTo(bw);
        }
        public override void Restore()
        {
        	md = new MsgData();
            md.RestoreFrom(br);
        }
    }
    
    public class PacketMsgWithFriend: Packet
    {
		public List<MsgData> listMsg = new List<MsgData>();
    	
    	public override void Pack()
        {
            bw.Write(listMsg.Count);
            foreach (var v in listMsg) {
            	v.PackTo(bw);
            }
        }
        /// <summary>
        /// Messages are appended to the list created with the packet, after a leading int32 count.
        /// </summary>
        public override void Restore()
        {
            int n=br.ReadInt32();
            for (int i=0; i<n; ++i) {
            	MsgData md=new MsgData();
            	md.RestoreFrom(br);
            	listMsg.Add(md);
            }
        }
    }
	
	//RTPVP相关
	
    public class PacketRTPVPFightStart: Packet
    {
    	public UserData atkUser;
    	public UserData  defUser; 
    	
    	/// <summary>
    	/// The attacker is always written before the defender, and both must be non-null when
    	/// packing.
    	/// </summary>
    	public override void Pack()
    	{
    		atkUser.Pack(bw);
        	defUser.Pack(bw);
    	}
    	public override void Restore()
    	{	
    		atkUser = new UserData();
    		atkUser.Restore(br);
    		defUser = new UserData();
    		defUser.Restore(br); 	
    	}
    }
    
    
    //战斗节点
	public class PacketRTPVPFightNode : Packet
	{
		public FightNode node;

		/// <summary>
		/// The node is prepared and then packed into the same writer. Restore reads an int32 type
		/// id itself before PrepareForRestore, so the bytes Pack emits must begin with that id.
		/// </summary>
		public override void Pack()
		{
			node.PrepareForPack(bw);
            node.Pack(bw);
		}
		
		public override void Restore()
		{
			int nodeType = br.ReadInt32();
			// The type id chooses the concrete node class through CreateById.
			node = FightNode.CreateById(nodeType);
			
			// When no node is created, the rest of the body is left unread and node stays null, so
			// callers must check it.
			if(null != node)
			{
				node.PrepareForRestore(br);
				node.Restore(br);
			}
		}
	}
    
    
    public class PacketUserShortData: Packet
    {
    	/// <summary>
    	/// Created with the packet; Restore fills this instance in place instead of allocating a
    	/// new one.
    	/// </summary>
    	public UserShortData shortdata = new UserShortData();
    	
		public override void Pack()
		{
			shortdata.Pack(bw);
		}
		
		public override void Restore()
		{
			shortdata.Restore(br);
		}
    }
    
    
    //双方战场英雄
    public class PacketRTPvPHeroes: Packet
    {
    	public UserShortData atk = new UserShortData();
    	public UserShortData def = new UserShortData();
    	public List<HeroData> atkHeroes;
    	public List<HeroData> defHeroes;
		
		/// <summary>
		/// Layout is attacker summary, defender summary, then the attacker hero count and heroes,
		/// then the defender count and heroes. Two attacker and three defender heroes give count 2
		/// with two HeroData payloads, then count 3 with three.
		/// </summary>
		public override void Pack()
		{
			atk.Pack(bw);
            def.Pack(bw);
            
            bw.Write(atkHeroes.Count);
            foreach (var h in atkHeroes)
            {
                h.Pack(bw);
            }
            
            bw.Write(defHeroes.Count);
            foreach (var h in defHeroes)
            {
                h.Pack(bw);
            }
 
		}
		
		public override void Restore()
		{
            // atk and def are restored in place into the objects created with the packet, while
            // both hero lists are replaced with new ones.
            atk.Restore(br);
            def.Restore(br);

            atkHeroes=new List<HeroData>();
            defHeroes = new List<HeroData>();

            int nHero = br.ReadInt32();
            for (int i = 0; i < nHero; ++i)
            {
                var h = new HeroData();
                h.Restore(br);
                atkHeroes.Add(h);
            }

            nHero = br.ReadInt32();
            for (int i = 0; i < nHero; ++i)
            {
                var h = new HeroData();
                h.Restore(br);
                defHeroes.Add(h);
            }
		}
    }
    
    
    public class PacketRTPvPFreeHero: Packet
    {
    	public List<int> heroid;
    	
		/// <summary>
		/// An int32 count followed by each hero id, so ids {3, 7} give the sequence 2, 3, 7.
		/// </summary>
		public override void Pack()
        {
            bw.Write(heroid.Count);
            foreach (var v in heroid)
            {
                bw.Write(v);
            }
        }
        public override void Restore()
        {
        	heroid=new List<int>();
            int n = br.ReadInt32();
            for (int i = 0; i < n; ++i)
            {
                int id = br.ReadInt32();
                heroid.Add(id);
            }
        }
    }
		
	//聊天相关
    public class PacketChat:Packet
    {
    	//对应于chatChannel
        public int channel;       //频道
        //具体的消息
        public int type;          //显示在界面类型
        public string chatMsg;      //具体消息 
        //可能用到的参数
        public int targetSerial;    //对方角色serial    
        
        /// <summary>
        /// Writes channel, type, message and targetSerial in that order. chatMsg must be non-null
        /// because BinaryWriter rejects a null string.
        /// </summary>
        public override void Pack()
        {
            bw.Write(channel);
            bw.Write(type);
            bw.Write(chatMsg);
            bw.Write(targetSerial);
         }
        public override void Restore()
        {
        	channel=br.ReadInt32();
            type=br.ReadInt32();
        	chatMsg = br.ReadString();            
            targetSerial = br.ReadInt32();
        }
    }
    
    //聊天相关
    //服务器到客户端的聊天信息
    public class PacketChatBroadcast:Packet
    {
        public int channel;       
        public int type; 
        public int createTime;
        
        public string chatMsg;      //具体消息      
        
        //可能用到的参数  
        public int senderSerial; 
        public int receiverSerial;
          
        public UserShortData senderData;
        public UserShortData receiverData;
        
        /// <summary>
        /// Pack and Restore delegate to the public PackTo and RestoreFrom with the inherited writer
        /// and reader, which lets PacketChatMsgList embed the same layout for each entry.
        /// </summary>
        public override void Pack()
        {
        	PackTo(bw);
        }
        
        public override void Restore()
        {
        	RestoreFrom(br);
        }
        
        /// <summary>
        /// Writes channel, type, createTime, message and the sender summary, then the receiver
        /// summary only when receiverData is set; senderData must be non-null.
        /// </summary>
        public void PackTo(BinaryWriter _bw)
        {
        	_bw.Write(channel);
            _bw.Write(type);
            _bw.Write(createTime);
        	_bw.Write(chatMsg);
        	senderData.Pack(_bw);
        	if (receiverData != null) {
        		receiverData.Pack(_bw);
        	}
        }
        
        /// <summary>
        /// Whether a receiver summary follows is decided from the channel alone, not from a flag in
        /// the stream. A round trip therefore needs receiverData to be set exactly when channel is
        /// ChatChannelWisper.
        /// </summary>
        public void RestoreFrom(BinaryReader _br)
        {
        	channel=_br.ReadInt32();
            type=_br.ReadInt32();
            createTime=_br.ReadInt32();
        	chatMsg=_br.ReadString(); 
        	
        	// A new sender summary is created on every read, so a reused instance does not keep
        	// old sender data.
        	senderData = new UserShortData();
        	senderData.Restore(_br);
        	// 发给自己的私聊，带receiver信息，其它情况都带sender信息
        	if (channel == (int)ChatChannel.ChatChannelWisper) {
        		receiverData = new UserShortData();
        		receiverData.Restore(_br);
        	}
        }
    }
    
    public class PacketChatMsgList: Packet
    {
    	public int channel;
    	public List<PacketChatBroadcast> lst=new List<PacketChatBroadcast>();
    	
    	/// <summary>
    	/// Writes the channel and entry count, then each broadcast via PackTo directly into this
    	/// packet's writer.
    	/// </summary>
    	public override void Pack()
        {
            bw.Write(channel);
            
            bw.Write(lst.Count);
            foreach (var v in lst) {
                v.PackTo(bw);
            }
        }
        public override void Restore()
        {
        	channel=br.ReadInt32();
            
            int nlst=br.ReadInt32();
            for (int i=0; i<nlst; ++i) {
                // Entries are restored with RestoreFrom and appended to the list created with the
                // packet.
                PacketChatBroadcast v=new PacketChatBroadcast();
                v.RestoreFrom(br);
                lst.Add(v);
            }
        }
    }
	
	//排行榜相关
	
	public struct IntAndString {
		public int intValue;
		public string stringValue;
		
		/// <summary>
		/// Builds a value with both fields set. A default struct leaves stringValue null, which
		/// PacketTopListGroup's Pack cannot write.
		/// </summary>
		public static IntAndString Create(int v, string s) {
			IntAndString iv=new IntAndString { stringValue=s, intValue=v };
			return iv;
		}
	}
	
	// 每个排行榜数据，包括玩家的排行榜数据和第一名名字
	public class PacketTopListGroup : Packet
	{
		/// <summary>
		/// Maps each top-list key to its entries; created with the packet and filled by Restore.
		/// </summary>
		public Dictionary<int, List<IntAndString>> lst=new Dictionary<int, List<IntAndString>>();
		
		/// <summary>
		/// Layout is the group count, then for each group its int key, entry count, and each entry
		/// as an int32 followed by a string. One group keyed 1 holding the single entry 50 writes
		/// 1, 1, 1, 50 and then that entry's string.
		/// </summary>
		public override void Pack()
		{
			bw.Write(lst.Count);
			foreach (int key in lst.Keys) {
				bw.Write(key);
				var lstValue=lst[key];
				
				bw.Write(lstValue.Count);
				foreach (IntAndString cell in lstValue) {
					bw.Write(cell.intValue);
					bw.Write(cell.stringValue);
				}
			}
		}
		
		public override void Restore()
		{
			int n=br.ReadInt32();
			for (int i=0; i<n; ++i) {
				int key=br.ReadInt32();
				// Each key's list is added before its entries are read; a repeated key makes
				// Dictionary.Add throw ArgumentException.
				lst.Add(key, new List<IntAndString>());
				
				int n2=br.ReadInt32();
				for (int j=0; j<n2; ++j) {
					IntAndString iv=new IntAndString();
					iv.intValue=br.ReadInt32();
					iv.stringValue=br.ReadString();
					lst[key].Add(iv);
				}
			}
		}
	}
	
	// 拉取排行榜信息
    public class PacketTopListData : Packet
    {
        public int type;        // 排行榜类型
        public bool isUser;     // 是个人排行榜还是军团排行榜
        public TopListData_User self;   // 玩家自己的排行信息
        public List<TopListData_User> lstDataUsers;     // 用户排行榜数据
        
        public TopListData_Guild selfGuild;	// 玩家自己的军团排名信息
        public List<TopListData_Guild> lstDataGuilds;	// 军团排行榜数据
    	
    	/// <summary>
    	/// isUser selects which half of the packet is written. Fields of the other half are not
    	/// touched and may be null.
    	/// </summary>
    	public override void Pack()
        {
            bw.Write(type);
            bw.Write(isUser);
            
            if (isUser) {
	            // The user branch always writes self, so self must be non-null whenever isUser is
	            // true.
	            self.PackTo(bw);
	            
	            bw.Write(lstDataUsers.Count);
	            // 列表
	            foreach (var v in lstDataUsers) {
	                v.PackTo(bw);
	            }
            } else {
            	// The guild self rank is optional and flagged by a two-byte short, 0 when absent
            	// and 1 when present.
            	if (selfGuild == null) {
            		bw.Write((short)0);
            	} else {
            		bw.Write((short)1);
            		selfGuild.PackTo(bw);
            	}
        
	            bw.Write(lstDataGuilds.Count);
	            // 列表
	            foreach (var v in lstDataGuilds) {
	                v.PackTo(bw);
	            }
            }
        }
        
        public override void Restore()
        {
            type=br.ReadInt32();
            isUser=br.ReadBoolean();
            
            if (isUser) {
	            self=new TopListData_User();
	            self.RestoreFrom(br);
	            
	            lstDataUsers=new List<TopListData_User>();
	            int n=br.ReadInt32();
	            for (int i=0; i<n; ++i) {
	                var tt=new TopListData_User();
	                tt.RestoreFrom(br);
	                lstDataUsers.Add(tt);
	            }
            } else {
            	short boHasSelfRank = br.ReadInt16();
            	// Only the value 1 means a guild payload follows. Any other value leaves selfGuild
            	// as it was and goes straight to the list count.
            	if (boHasSelfRank == 1) {
	            	selfGuild = new TopListData_Guild();
	            	selfGuild.RestoreFrom(br);
	            }
	            
	            lstDataGuilds=new List<TopListData_Guild>();
	            int n=br.ReadInt32();
	            for (int i=0; i<n; ++i) {
	                var tt=new TopListData_Guild();
	                tt.RestoreFrom(br);
	                lstDataGuilds.Add(tt);
	            }
            }
        }
    }
    
	// 邀请相关
    public class PacketInviteeList: Packet
    {
    	public List<InviteeInfo> list = new List<InviteeInfo>();
    	
    	public override void Pack()
        {
            bw.Write(list.Count);
            foreach (var v in list) {
            	v.PackTo(bw);
            }
        }
        public override void Restore()
        {
            // Invitees are appended to the list created with the packet.
            int n=br.ReadInt32();
            for (int i=0; i<n; ++i) {
            	InviteeInfo md=new InviteeInfo();
            	md.RestoreFrom(br);
            	list.Add(md);
            }
        }
    }	
    
	// 活动相关
    public class PacketClientAct : Packet
    {
        public ClientAct act;

        public override void Pack()
        {
            act.PackTo(bw);
        }

        public override void Restore()
        {
            act = new ClientAct();
            act.RestoreFrom(br);
        }
    }
	
	//无尽宝藏
    public class PacketTreasureDiscData: Packet
    {
    	public int notifyType;		//通知类型
    	public UserTreasureData treasure;
    	
    	/// <summary>
    	/// notifyType is written before the treasure payload and read back first.
    	/// </summary>
    	public override void Pack()
        {
            bw.Write(notifyType);
        	treasure.PackTo(bw);
        }
        public override void Restore()
        {
            notifyType=br.ReadInt32();
            treasure=new UserTreasureData();
            treasure.RestoreFrom(br);
        }

    }
    
    //宝藏聊天相关
    public class PacketTreasureLogList : Packet
    {
    	public List<TreasureLog> loglist=new List<TreasureLog>();
    	
        public override void Pack()
        {
            bw.Write(loglist.Count);
            foreach (var md in loglist) {
                md.PackTo(bw);
            }
        }
        public override void Restore()
        {
        	// Logs are appended to the list created with the packet, after a leading int32 count.
        	int n=br.ReadInt32();
            for (int i=0; i<n; ++i) {
            	TreasureLog md=new TreasureLog();
            	md.RestoreFrom(br);
            	loglist.Add(md);
            }
        }
    }
    //拍卖通知购买相关
    public class PacketNotifyItems : Packet
    {
    	public List<ItemData> lstItems=new List<ItemData>();
    	
        public override void Pack()
        {
            bw.Write(lstItems.Count);
            foreach (var md in lstItems) {
                md.PackTo(bw);
            }
        }
        public override void Restore()
        {
        	// Items are appended to the list created with the packet, so a fresh instance holds
        	// only the items just read.
        	int n=br.ReadInt32();
            for (int i=0; i<n; ++i) {
            	ItemData md=new ItemData();
            	md.RestoreFrom(br);
            	lstItems.Add(md);
            }
        }
    }
    
	// 礼包兑换码相关
    public class PacketGiftCode : Packet
    {
        public string platform;
        public string code;

        /// <summary>
        /// code is written before platform, the reverse of declaration order. Restore mirrors that
        /// order, and both strings must be non-null to pack.
        /// </summary>
        public override void Pack()
        {
        	bw.Write(code);
            bw.Write(platform);
        }

        public override void Restore()
        {
            code = br.ReadString();
            platform = br.ReadString();
        }

    }
}

/*
 * Keeps the client's copy of the player's guild, and of the known guild list, in step with the
 * server. OnAttach registers one handler per server guild packet plus a disconnect handler. Each
 * handler writes its payload into myGuild, guilds, dmgList, pkgLoot or user data, then raises a
 * named view notification. The public methods build and send client packets, and many apply the
 * expected result to myGuild at once without waiting for a reply. Join option and level limit
 * edits stay local until the matching ...Do method sends them. Most members dereference myGuild,
 * so they need OnPkgGuildData to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLia;
using mmo;
using mmo.Client;

namespace SelteRenClient
{
	public class ClientGuildComponent : ClientComponent
	{
		/// <summary>
		/// Dirty flag set by ChangeJoinOpt and cleared once ChangeJoinOptDo has sent the value.
		/// </summary>
		private bool joinOptChanged = false;
		/// <summary>
		/// Dirty flag set by ChangeLvLimit and cleared once ChangeLvLimitDo has sent the value.
		/// </summary>
		private bool lvlimitChanged = false;
		private GameData gameData;
		/// <summary>
		/// Null while the player has no guild: OnPkgGuildData sets it, and a quit or dismiss sets
		/// it back to null.
		/// </summary>
		public GuildData myGuild;
		/// <summary>
		/// Null until the first guild list arrives; later lists are merged into it by key, so
		/// entries from earlier lists stay.
		/// </summary>
		public Dictionary<int, GuildData> guilds;

		/// <summary>
		/// Assigned in OnAttach, so it refers to the most recently attached component;
		/// OnPkgGuildData sends through it.
		/// </summary>
		public static ClientGuildComponent instance;

		public override void OnAttach()
		{
			instance = this;
			gameData = owner.dataComponent as GameData;
			owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildData, OnPkgGuildData);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildExp, OnPkgGuildExp);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildList, OnPkgGuildList);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildInRequest, OnPkgGuildInRequest);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cRequestList, OnPkgRequestList);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cQuit, OnPkgGuildQuit);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cDismiss, OnPkgDismiss);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cNewMember, OnPkgNewMember);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cNewRank, OnPkgNewRank);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildLog, OnPkgGuildLog);	

			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildShop, OnPkgGuildShop);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildMapTimes, OnPkgGuildMapTimes);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cStageDmgList, OnPkgGuildDmgList);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cStageDataList, OnPkgGuildStageList);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cStageData, OnPkgGuildStageData);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cStageLootList, OnPkgGuildLootList);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cStageLootLog, OnPkgGuildLootLog);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cSkill, OnPkgSkill);
			owner.netConn.AddPacketHandler((int)PIDGuild.s2cGuildGold, OnPkgGuildGold);
		}
		/// <summary>
		/// Dropping the flags means an edit made before the disconnect is not sent by a later ...Do
		/// call.
		/// </summary>
		private void OnDisconnect(int eventId)
		{
			lvlimitChanged = false;
			joinOptChanged = false;
		}

		/*************************************************对外接口****************************************************/
		public void UpgradeGuildSkill(int skillIdx, int skillId)
		{
			Packet2Int pkg = Packet.CreateById((int)PIDGuild.c2sUpgradeSkill) as Packet2Int;
			pkg.num1 = skillIdx;
			pkg.num2 = skillId;
			owner.netConn.SendPacket(pkg);
		}
		private int OnPkgSkill(Packet pk)
		{
			Packet2Int pkg = pk as Packet2Int;
			// Reads the reply with the same layout UpgradeGuildSkill sends: num1 is the slot index
			// and num2 the skill id.
			myGuild.skills[pkg.num1] = pkg.num2;
			owner.NotifyView("OnGuildSkill", pkg.num1);
			return -1;
		}
		private int OnPkgGuildExp(Packet pk)
		{
			Packet2Int pkg = pk as Packet2Int;
			// num1 carries the level and num2 the experience.
			myGuild.guildLevel = pkg.num1;
			myGuild.guildExp = pkg.num2;
			owner.NotifyView("OnGuildExp", null);
			return -1;
		}
		private int OnPkgGuildGold(Packet pk)
		{
			PacketInt64 pkg = pk as PacketInt64;
			myGuild.gold = pkg.num;
			owner.NotifyView("OnGuildGold", null);
			return -1;
		}
		private int OnPkgGuildLog(Packet pk)
		{
			// Log packets that arrive before guild data, or after leaving, are dropped.
			if(myGuild == null || myGuild.logs == null)
				return -1;
			PacketGuildLog pkg = pk as PacketGuildLog;
			// Inserting at index 0 keeps the newest entry first.
			myGuild.logs.Insert(0, pkg.log);
			owner.NotifyView("NewGuildLog", pkg.log);
			return -1;
		}

		private int OnPkgTech(Packet pk)
		{
			return -1;
		}

		private int OnPkgNewRank(Packet pk)
		{
			Packet2Int pkg = pk as Packet2Int;
			// Members are looked up by serial, so the serial in num1 must already be in the table.
			myGuild.members[pkg.num1].guildRank = pkg.num2;
			owner.NotifyView("NewRank", myGuild.members[pkg.num1]);
			return -1;
		}

		private int OnPkgNewMember(Packet pk)
		{
			PacketGuildMember pkg = pk as PacketGuildMember;
			myGuild.members.Add(pkg.mem.serial, pkg.mem);
			owner.NotifyView("NewMember", pkg.mem);
			return -1;
		}
		private int OnPkgGuildQuit(Packet pk)
		{
			PacketSimple pkg = pk as PacketSimple;
			// The player's own serial clears the whole guild. Any other serial means another
			// member left or was kicked, so only that member is removed.
			if (pkg.num == UserData.instance.serial)
			{
				myGuild = null;
				owner.NotifyView("QuitGuild", null);
			}			
			else
			{
				if (myGuild != null && myGuild.members != null)
				{
					myGuild.members.Remove(pkg.num);
				}
				owner.NotifyView("KickMember", pkg.num);
			}
			return -1;
		}
		private int OnPkgGuildData(Packet pk)
		{
			PacketGuildData pkg = pk as PacketGuildData;
			// Replaces the whole guild object, then asks for shop data so that OnPkgGuildShop
			// fills myGuild.shops, which GuildShopBuy needs.
			myGuild = pkg.guild;
			Console.WriteLine("guild {0},{1},{2}", myGuild.guildId, myGuild.guildName, myGuild.members.Count);
			owner.NotifyView("OnGuildData", myGuild);
			instance.SendSimplePkg((int)PIDGuild.c2sGuildShop, 0);
			return -1;
		}
		private int OnPkgGuildList(Packet pk)
		{
			PacketGuildList pkg = pk as PacketGuildList;
			// The first list is kept as the packet's own dictionary. Later ids overwrite or add
			// entries, and ids absent from the packet stay. Example: holding {1,2} and receiving
			// {2,3} gives {1, new 2, 3}, while the view gets only {2,3}.
			if (guilds == null)
				guilds = pkg.guilds;
			else
			{
				foreach (var kv in pkg.guilds)
				{
					if (guilds.ContainsKey(kv.Key))
					{
						guilds[kv.Key] = kv.Value;
					}
					else
					{
						guilds.Add(kv.Key, kv.Value);
					}
				}
			}
			owner.NotifyView("RecvGuildList", pkg.guilds);
			return -1;
		}
		private int OnPkgRequestList(Packet pk)
		{
			PacketRequestList pkg = pk as PacketRequestList;
			// The whole requester collection is replaced by the server's.
			myGuild.requester = pkg.listRequester;
			owner.NotifyView("RecvRequester", null);
			return -1;
		}
		private int OnPkgDismiss(Packet pk)
		{
			myGuild = null;
			owner.NotifyView("GuildDismiss", null);
			return -1;
		}
		private int OnPkgGuildMapTimes(Packet pk)
		{
			PacketGuilMapTimes pkg = pk as PacketGuilMapTimes;
			// Map times are stored on the player's data, not on the guild.
			gameData.playerData.guildMapTimes = pkg.dic;
			owner.NotifyView("GuildMapTimes", null);
			return -1;
		}
		private int OnPkgGuildDmgList(Packet pk)
		{
			PacketGuildDamageList pkg = pk as PacketGuildDamageList;
			// Both the damage list and the loot packet are replaced whole on each arrival; the
			// views read these public fields.
			dmgList = pkg.lst;
			owner.NotifyView("GuildDamageList", null);
			return -1;
		}
		public List<GuildMemberDamageData> dmgList;
		public PacketGuildLootList pkgLoot;
		private int OnPkgGuildLootList(Packet pk)
		{
			pkgLoot = pk as PacketGuildLootList;
			owner.NotifyView("GuildLootList", null);
			return -1;
		}
		private int OnPkgGuildLootLog(Packet pk)
		{
			PacketGuildLootLog pkg = pk as PacketGuildLootLog;
			// The loot log is only forwarded to the view, never stored.
			owner.NotifyView("GuildLootLog", pkg);
			return -1;
		}
		private int OnPkgGuildStageList(Packet pk)
		{
			PacketGuildStageList pkg = pk as PacketGuildStageList;
			// Replaces every stage and raises no notification. OnPkgGuildStageData needs this
			// dictionary to exist.
			myGuild.guildStages = pkg.dic;
			return -1;
		}
		private int OnPkgGuildStageData(Packet pk)
		{
			PacketGuildStageData pkg = pk as PacketGuildStageData;
			// Upserts by mapId, so one stage's update leaves the others unchanged.
			if (myGuild.guildStages.ContainsKey(pkg.stageData.mapId))
			{
				myGuild.guildStages[pkg.stageData.mapId] = pkg.stageData;
			}
			else
			{
				myGuild.guildStages.Add(pkg.stageData.mapId, pkg.stageData);
			}
			owner.NotifyView("GuildStageData", pkg.stageData.mapId);
			return -1;
		}
		public void RequestCreateGuild(int guildIcon, string guildName)
		{
			PacketCreateGuild pkg = Packet.CreateById((int)PIDGuild.c2sCreate) as PacketCreateGuild;
			pkg.guildIcon = guildIcon;
			pkg.guildName = guildName;
			owner.netConn.SendPacket(pkg);
		}
		/// <summary>
		/// Requests only count for vice masters and above. This relies on the rank order placing
		/// Master at or above Official.
		/// </summary>
		public bool HasRequesterToAccept()
		{
			if (myGuild != null && UserData.instance.guild_rank >= (int)GuildRank.Official && myGuild.requester.Count > 0)
				return true;
			return false;
		}
		public void RequestBuild(int buildType)
		{
			SendSimplePkg((int)PIDGuild.c2sBuild, buildType);
		}
		public void RequestGuildData()
		{
			SendSimplePkg((int)PIDGuild.c2sGuildData, 0);
		}
		/// <summary>
		/// A serial of 0 means all requesters and clears the local list. Otherwise one entry is
		/// removed. Either way the change is made right after sending, without waiting for
		/// confirmation.
		/// </summary>
		public void AcceptRequester(int requesterSerial)
		{
			SendSimplePkg((int)PIDGuild.c2sAccept, requesterSerial);
			if (requesterSerial == 0)
			{
				myGuild.requester.Clear();
			}
			else
			{
				myGuild.requester.Remove(requesterSerial);
			}
			owner.NotifyView("RemoveRequester", requesterSerial);
		}
		public void RefuseRequester(int requesterSerial)
		{
			// Uses the same 0-means-all rule as AcceptRequester.
			SendSimplePkg((int)PIDGuild.c2sRefuse, requesterSerial);
			if (requesterSerial == 0)
				myGuild.requester.Clear();
			else
				myGuild.requester.Remove(requesterSerial);
			owner.NotifyView("RemoveRequester", requesterSerial);
		}
		public void QuitGuild()
		{
			// Local state is cleared at once. If the server then sends s2cQuit with the player's
			// serial, OnPkgGuildQuit repeats the clearing and the notification.
			SendSimplePkg((int)PIDGuild.c2sQuit, 0);
			myGuild = null;
			owner.NotifyView("QuitGuild", null);
		}
		public void KickMember(int serial)
		{
			SendSimplePkg((int)PIDGuild.c2sKick, serial);
			// The member is removed locally right after the kick request, before any server reply.
			myGuild.members.Remove(serial);
			owner.NotifyView("RefreshMembers", serial);
		}
		/// <summary>
		/// Toggles the rank locally: a vice master (Official) becomes Normal, any other non-master becomes
		/// Official. The master is left unchanged and nothing is sent for them.
		/// </summary>
		public void RankMember(int serial)
		{
			GuildRank rank = (GuildRank)myGuild.members[serial].guildRank;
			if (rank == GuildRank.Master)
				return;
			myGuild.members[serial].guildRank = rank == GuildRank.Official ? (int)GuildRank.Normal : ((int)GuildRank.Official);
			SendSimplePkg((int)PIDGuild.c2sRank, serial);
		}
		public void ChangeMaster(int serial)
		{
			// Returns without doing anything if the target is already master or the caller is not
			// master. Otherwise the ranks are swapped locally, in the user props and in the member
			// table, before the request is sent. The player's own serial must therefore be a key
			// in members.
			GuildRank rank = (GuildRank)myGuild.members[serial].guildRank;
			if (rank == GuildRank.Master)
				return;
			if (!UserData.instance.guild_rank.Equals((int)GuildRank.Master))
				return;
			UserData.instance.props.SetProp("guild_rank", (int)GuildRank.Normal, "");
			myGuild.members[UserData.instance.serial].guildRank = (int)GuildRank.Normal;
			myGuild.members[serial].guildRank = (int)GuildRank.Master;
			SendSimplePkg((int)PIDGuild.c2sChangeMaster, serial);
			owner.NotifyView("RefreshMembers", null);
		}
		public void ModifyDesc(string str)
		{
			PacketString pkg = Packet.CreateById((int)PIDGuild.c2sModifyDesc) as PacketString;
			pkg.str = str;
			owner.netConn.SendPacket(pkg);
			// The description is updated locally after the packet is sent, assuming success.
			myGuild.desc = str;
			owner.NotifyView("GuildDesc", null);
		}
		public void ModifyNotice(string str)
		{
			PacketString pkg = Packet.CreateById((int)PIDGuild.c2sModifyNotice) as PacketString;
			pkg.str = str;
			owner.netConn.SendPacket(pkg);
			// Same as ModifyDesc: the local notice changes without waiting for a reply.
			myGuild.notice = str;
			owner.NotifyView("GuildNotice", null);
		}
		private int OnPkgGuildShop(Packet pk)
		{
			PacketGuildShop pkg = pk as PacketGuildShop;
			// Each shop type keeps only its latest data.
			myGuild.shops[pkg.shop.shopType] = pkg.shop;
			owner.NotifyView("GuildShop", pkg.shop.shopType);
			return -1;
		}
		public void GuildShopBuy(int shopType, int idx)
		{
			// Requires the shop data requested by OnPkgGuildData to have arrived for this
			// shopType.
			GuildShopData gsd = myGuild.shops[shopType];
			Packet3Int pkg = Packet.CreateById((int)PIDGuild.c2sBuy) as Packet3Int;
			pkg.num1 = shopType;
			pkg.num2 = idx;
			pkg.num3 = gsd.goodsId[idx];

			owner.netConn.SendPacket(pkg);
			//修改剩余数量
			//此时假定购买成功
			gsd.goodsRemain[idx] -= (shopType == 0 ? GuildShopInfo.normal : GuildShopInfo.good).shopItems[gsd.goodsId[idx]].item.count;
			owner.NotifyView("GuildShopRemainChanged", idx);
		}
		public void GuildOpenMap(int mapID)
		{
			PacketSimple pkg = Packet.CreateById((int)PIDGuild.c2sOpenMap) as PacketSimple;
			pkg.num = mapID;
			owner.netConn.SendPacket(pkg);
		}
		public void PrepareGuildPVE(int mapID)
		{
			PacketSimple pkg = Packet.CreateById((int)PIDGuild.c2sPrepareFight) as PacketSimple;
			pkg.num = mapID;
			owner.netConn.SendPacket(pkg);
		}
		public void RequestDamageList(int mapId)
		{
			SendSimplePkg((int)PIDGuild.c2sStageDmgList, mapId);
		}
		public void RequestLootList(int mapId)
		{
			SendSimplePkg((int)PIDGuild.c2sStageLootList, mapId);
		}
		public void RequestWaitLoot(int itemId, int curMapId)
		{
			Packet2Int pkg = Packet.CreateById((int)PIDGuild.c2sWaitItem) as Packet2Int;
			pkg.num1 = itemId;
			pkg.num2 = curMapId;
			owner.netConn.SendPacket(pkg);
		}
		public void RequestOrz(int targetUserSerial, int orzMode)
		{
			Packet2Int pkg = Packet.CreateById((int)PIDGuild.c2sOrz) as Packet2Int;
			pkg.num1 = targetUserSerial;
			pkg.num2 = orzMode;
			owner.netConn.SendPacket(pkg);
		}
		public void RequestLootLog()
		{
			SendSimplePkg((int)PIDGuild.c2sStageLootLog, 0);
		}
		public Dictionary<int, GuildData> SearchGuild(string key)
		{
			// A guild matches if the key equals its id as text or appears in its name.
			// String.Contains is case-sensitive, and an empty key matches every name. Example:
			// "12" finds guild 12 and "Team12". Needs guilds to have been received.
			Dictionary<int, GuildData> matches = new Dictionary<int, GuildData>();
			foreach (GuildData guild in guilds.Values)
			{
				if (guild.guildId.ToString() == key || guild.guildName.Contains(key))
				{
					matches.Add(guild.guildId, guild);
				}
			}
			return matches;
		}
		public void ChangeJoinOpt(bool up)
		{
			// Steps the option by one, then clamps it to Normal..ForbidJoin. The flag is set even
			// when clamping undoes the step, so the unchanged value is sent anyway.
			if (up)
				myGuild.requesterJoinOpt++;
			else
				myGuild.requesterJoinOpt--;
			if (myGuild.requesterJoinOpt < (int)GuildJoinOpt.Normal)
				myGuild.requesterJoinOpt = (int)GuildJoinOpt.Normal;
			if (myGuild.requesterJoinOpt > (int)GuildJoinOpt.ForbidJoin)
				myGuild.requesterJoinOpt = (int)GuildJoinOpt.ForbidJoin;
			joinOptChanged = true;
		}
		//切换界面时候的发包处理
		public void ChangeJoinOptDo()
		{
			// Sends only if something changed since the last send.
			if (joinOptChanged)
			{
				SendSimplePkg((int)PIDGuild.c2sModifyOpt, myGuild.requesterJoinOpt);
				joinOptChanged = false;
			}
		}
		public void ChangeLvLimit(bool up)
		{
			if (up)
				myGuild.requesterLevelMin++;
			else
				myGuild.requesterLevelMin--;
			lvlimitChanged = true;
			// Clamps to the configured bounds after the step. Example: with a max of 60, pressing
			// up at 60 gives 61, which is clamped back to 60.
			int min = StaticData.GetConstVal("guild_member_lvmin");
			int max = StaticData.GetConstVal("guild_member_lvmax");
			if (myGuild.requesterLevelMin < min)
				myGuild.requesterLevelMin = min;
			if (myGuild.requesterLevelMin > max)
				myGuild.requesterLevelMin = max;
		}
		public void ChangeLvLimitDo()
		{
			if (lvlimitChanged)
			{
				// Sends only if something changed since the last send, then clears the flag.
				SendSimplePkg((int)PIDGuild.c2sModifyLvLimit, myGuild.requesterLevelMin);
				lvlimitChanged = false;
			}
		}
		public void ChangeIcon(int newIcon)
		{
			// The icon changes locally before the request is sent.
			myGuild.guildIcon = newIcon;
			SendSimplePkg((int)PIDGuild.c2sModifyIcon, newIcon);
		}
		private int OnPkgGuildInRequest(Packet pk)
		{
			PacketIntList pkg = pk as PacketIntList;
			// The server's list replaces the user's pending join requests outright.
			UserData.instance.guildInRequest = pkg.listInt;
			owner.NotifyView("OnGuildInRequest", null);
			return -1;
		}
	}
}

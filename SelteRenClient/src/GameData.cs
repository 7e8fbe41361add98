/*
 * Handles the client side of the game protocol for one player session. OnAttach registers a
 * handler for each server packet id and hooks the login, disconnect and timer events. The
 * PlayerData packet is the entry point: it installs the new UserData as both playerData and
 * UserData.instance, hooks its property callbacks, and sends the follow-up loads (world boss,
 * activities, settings, map awards, missions) whose replies reach the other handlers. Fight setup
 * shares curStageId between RequestPveFight, the FightBegin packet and OnFightData. Activity and
 * world boss state live in static current fields of their own classes, which OnDisconnect clears
 * through ResetActivity.
 */
using System;
using System.Collections.Generic;
using mmo;
using mmo.Client;
using FenvaLia;
namespace SelteRenClient
{
	/// <summary>
	/// Client-side store of the player's state. It holds the server's last copy of the player,
	/// fights, shops, auctions and activities, forwards each change to the interface through
	/// NotifyView, and sends the player's requests. Most packet handlers do nothing until
	/// playerData has arrived. They return ErrCode.OK even when they ignore a packet.
	/// </summary>
	public class GameData : DataComponent
	{
		/// <summary>
		/// Set by OnAttach, so it stays null until this component is attached; a second attached
		/// instance would replace the first.
		/// </summary>
		public static GameData instance;

		/// <summary>
		/// Replaced as a whole by every PlayerData packet and never set back to null in this class,
		/// so it can still hold the previous session's copy after OnDisconnect.
		/// </summary>
		public UserData playerData = null;
		/// <summary>
		/// Filled by the PveFightNodes packet and set to null by RequestPveFight, so it is null
		/// between a request and the arrival of its fight nodes.
		/// </summary>
		public FightData curFightData = null;
		/// <summary>
		/// Written by RequestPveFight (the requested map id) and again by the PveFightBegin packet
		/// (the server's stage id); OnFightData reads it to initialise the fight and to look up
		/// StageInfo for guild fights.
		/// </summary>
		public int curStageId = 0;
		/// <summary>
		/// Filled by the SettingProp packet, which OnPacketPlayerData requests through
		/// GetSettingProp.
		/// </summary>
		public PropMgr propSetting = null;
		public Dictionary<int, HeroImproveState> tabHeroesCanImprove;

		public override void OnAttach()
		{
			// The static instance is set before base.OnAttach and before any handler is
			// registered, so code reached during registration can already find it.
			instance = this;
			base.OnAttach();
			// Registers a hook that runs after packet handlers; its body is empty in this class.
			owner.netConn.AddPacketPostProcess(OnPostPkgHandler);
			owner.eventMgr.AddEventHandler((int)ClientEventId.LoginOK, OnConnect);
			owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);

			// Each registration maps a server packet id to one handler; every handler casts the
			// incoming Packet with 'as' to the class it expects for that id.
			owner.netConn.AddPacketHandler((int)PIDS2C.PlayerData, OnPacketPlayerData);
			owner.netConn.AddPacketHandler((int)PIDS2C.PveFightBegin, OnPacketFightBegin);
			owner.netConn.AddPacketHandler((int)PIDS2C.PveFightNodes, OnPacketFightNodes);
			owner.netConn.AddPacketHandler((int)PIDS2C.AddHero, OnPacketAddHero);
			owner.netConn.AddPacketHandler((int)PIDS2C.SummonResult, OnPacketSummonResult);
			owner.netConn.AddPacketHandler((int)PIDS2C.UserStageData, OnPkgDungeonDataList);
			owner.netConn.AddPacketHandler((int)PIDS2C.RefreshDungeonTimes, OnPkgDungeonData);
			owner.netConn.AddPacketHandler((int)PIDS2C.StageComplete, OnPkgStageComplete);
			owner.netConn.AddPacketHandler((int)PIDS2C.GuildStageComplete, OnPkgGuildStageComplete);
			owner.netConn.AddPacketHandler((int)PIDS2C.SweepResult, OnPkgSweepResult);
			owner.netConn.AddPacketHandler((int)PIDS2C.QuestDone, OnPkgQuestDone);
			owner.netConn.AddPacketHandler((int)PIDS2C.MainQuestChange, OnPkgMainQuest);
			owner.netConn.AddPacketHandler((int)PIDS2C.HeroChanged, OnPkgHeroChanged);
			owner.netConn.AddPacketHandler((int)PIDS2C.RemoveHero, OnPkgRemoveHero);
			owner.netConn.AddPacketHandler((int)PIDS2C.ItemTable, OnPkgItemTable);
			owner.netConn.AddPacketHandler((int)PIDS2C.AddItem, OnPkgAddItem);
			owner.netConn.AddPacketHandler((int)PIDS2C.ItemData, OnPkgItemData);
			owner.netConn.AddPacketHandler((int)PIDS2C.Mail, OnPkgMail);
			owner.netConn.AddPacketHandler((int)PIDS2C.MsgWithFriend, OnPkgMsgWithFriend);
			owner.netConn.AddPacketHandler((int)PIDS2C.NewMsgData, OnPkgMsgData);
			owner.netConn.AddPacketHandler((int)PIDS2C.DayChanged, OnPkgDayChanged);
			owner.netConn.AddPacketHandler((int)PIDS2C.AuctionData, OnPkgAuctionData);
			owner.netConn.AddPacketHandler((int)PIDS2C.ShopData, OnPkgShopData);
			owner.netConn.AddPacketHandler((int)PIDS2C.FriendRequest, OnPkgFriendRequestList);
			owner.netConn.AddPacketHandler((int)PIDS2C.FriendList, OnPkgFriendList);
			owner.netConn.AddPacketHandler((int)PIDS2C.SearchFriendRes, OnPkgSearchFriendRes);
			owner.netConn.AddPacketHandler((int)PIDS2C.NewFriend, OnPkgFriendData);
			owner.netConn.AddPacketHandler((int)PIDS2C.LegionSkillList, OnPkgLegionSkillList);
			owner.netConn.AddPacketHandler((int)PIDS2C.Rename, OnPkgRename);
			owner.netConn.AddPacketHandler((int)PIDS2C.FarData, OnPkgFarData);
			owner.netConn.AddPacketHandler((int)PIDS2C.FarAwardData, OnPkgFarAwardData);
			owner.netConn.AddPacketHandler((int)PIDS2C.AdventureItem, OnPkgAdventure);
			owner.netConn.AddPacketHandler((int)PIDS2C.BoxResult, OnPkgBoxResult);
			owner.netConn.AddPacketHandler((int)PIDS2C.RandName, OnPkgRandName);
			owner.netConn.AddPacketHandler((int)PIDS2C.MapAwardState, OnPkgMapAwardState);
			owner.netConn.AddPacketHandler((int)PIDS2C.MapAwardBoxRes, OnPkgMapAwardBoxRes);
			owner.netConn.AddPacketHandler((int)PIDS2C.SoulBoxRes, OnPkgSoulBoxRes);
			owner.netConn.AddPacketHandler((int)PIDS2C.SoulBoxInfo, OnPkgSoulBoxInfo);
			owner.netConn.AddPacketHandler((int)PIDS2C.SettingProp, OnPkgSettingProp);

			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityChargeGift, OnPkgActivityChargeGift);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityConsumeGift, OnPkgActivityConsumeGift);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityExchange, OnPkgActivityExchange);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityFirstChargeGift, OnPkgActivityFirstChargeGift);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityGrowPlan, OnPkgActivityGrowPlan);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityVipGift, OnPkgActivityVipGift);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityData, OnPkgActivityData);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActivityOnlineGift, OnPkgActivityOnlineGift);
			owner.netConn.AddPacketHandler((int)PIDS2C.WorldBoss, OnPkgWorldBoss);
			owner.netConn.AddPacketHandler((int)PIDS2C.FightResultWorldBoss, OnPkgFightResultWorldBoss);

			owner.netConn.AddPacketHandler((int)PIDS2C.Mission, OnPkgMissionUpdate);
			owner.netConn.AddPacketHandler((int)PIDS2C.MissionResult, OnPkgMissionResult);
			owner.netConn.AddPacketHandler((int)PIDS2C.NewMission, OnPkgNewMission);
			owner.netConn.AddPacketHandler((int)PIDS2C.CommonValueChange, OnPkgCommonValue);
			owner.netConn.AddPacketHandler((int)PIDS2C.IosChargeDone, OnPkgIosChargeDone);
			owner.netConn.AddPacketHandler((int)PIDS2C.InviteeList, OnPkgInviteeList);

			owner.netConn.AddPacketHandler((int)PIDS2C.TreasureDiscData, OnPkgTreasureDiscData);
			owner.netConn.AddPacketHandler((int)PIDS2C.TreasureResult, OnPkgTreasureResult);
			owner.netConn.AddPacketHandler((int)PIDS2C.TreasureLogList, OnPkgTreasureLogList);
			owner.netConn.AddPacketHandler((int)PIDS2C.GetOnlineGift, OnPkgGetOnlineGift);

			owner.netConn.AddPacketHandler((int)PIDS2C.NotifyItemsPanel, OnPkgNotifyItems);
			owner.netConn.AddPacketHandler((int)PIDS2C.ScrollTips, OnPkgScrollTips);

			owner.netConn.AddPacketHandler((int)PIDS2C.ActContinusLogin, OnPkgActContinusLogin);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActSpecCharge, OnPkgActSpecCharge);
			owner.netConn.AddPacketHandler((int)PIDS2C.ActSpecConsume, OnPkgSpecConsume);

			// OnSecond only acts at minute 0 and second 0 of the local clock, so it depends on
			// this timer firing at least once during that second.
			owner.timerMgr.AddTimer(1000, OnSecond);
		}
		int OnPkgActContinusLogin(Packet pk)
		{
			// Activity handlers store the server's object in a static current field without
			// checking playerData; ResetActivity sets these fields back to null.
			PacketActivityContinusLogin resp = pk as PacketActivityContinusLogin;
			ActivityContinusLogin.current = resp.activity;
			return (int)ErrCode.OK;
		}
		int OnPkgActSpecCharge(Packet pk)
		{
			PacketActivitySpecCharge resp = pk as PacketActivitySpecCharge;
			ActivitySpecCharge.current = resp.activity;
			return (int)ErrCode.OK;
		}
		int OnPkgSpecConsume(Packet pk)
		{
			PacketActivitySpecConsume resp = pk as PacketActivitySpecConsume;
			ActivitySpecConsume.current = resp.activity;
			return (int)ErrCode.OK;
		}
	

		/// <summary>
		/// Each accepted ScrollTips packet appends one message string to this list.
		/// </summary>
		public List<string> listScrollTips = new List<string>();
		int OnPkgScrollTips(Packet pk)
		{
			// Tips that arrive before the player data are dropped instead of being queued.
			if (playerData == null) return (int)ErrCode.OK;
			PacketResult resp = pk as PacketResult;
			listScrollTips.Add(resp.resMsg);
			return (int)ErrCode.OK;
		}

		int OnPkgInviteeList(Packet pk)
		{
			if (playerData == null)
			{
				return (int)ErrCode.OK;
			}
			PacketInviteeList resp = pk as PacketInviteeList;
			// The stored list is replaced by the packet's list, not merged with it.
			playerData.listInvitee = resp.list;
			owner.NotifyView("OnInviteeList", resp.list);
			return (int)ErrCode.OK;
		}
		int OnPkgIosChargeDone(Packet pk)
		{
			// Does not check playerData, so the charge result reaches the view even before the
			// player data has loaded.
			PacketResult resp = pk as PacketResult;
			owner.NotifyView("OnIosChargeDone", resp.resMsg);
			PrintLog("OnIosChargeDone " + resp.resMsg);
			return (int)ErrCode.OK;
		}

		void OnConnect(int eventId)
		{
		}
		/// <summary>
		/// Keyed by auctionID. Cleared on disconnect and by RequestAuctionData, then refilled one
		/// AuctionData packet at a time.
		/// </summary>
		public Dictionary<int, AuctionItemData> auction = new Dictionary<int, AuctionItemData>();

		void OnDisconnect(int eventId)
		{
			// ResetActivity also backdates dtLastRefreshActivity, so the first RefreshActivity
			// after reconnecting reloads the activities.
			ResetActivity();
			auction.Clear();
		}
		void On3seconds(int timerId)
		{
		}
		void OnSecond(int timerId)
		{
			// The check runs only at the exact top of a local hour; for example it runs at
			// 14:00:00 but not at 14:00:01. The view is told only when CalcQuestListFinished
			// returns true.
			if (playerData != null && DateTime.Now.Minute == 0 && DateTime.Now.Second == 0)
			{
				if (playerData.CalcQuestListFinished())
				{
					owner.NotifyView("OnQuestStateChanged", null);
				}
			}
		}
		/// <summary>
		/// 网络消息处理；
		/// </summary>
		/// <param name="pk"></param>
		/// <returns></returns>
		int OnPacketPlayerData(Packet pk)
		{
			PrintLog("OnUserData");
			PacketPlayerData resp = pk as PacketPlayerData;
			// The new UserData replaces the old object, so the property callbacks below must be
			// hooked again on every PlayerData packet.
			playerData = resp.ud;
			// Registers the main and daily property tables in owner.propTable under their own
			// table names, overwriting any entry with the same name.
			owner.propTable[playerData.props.tableName] = playerData.props;
			owner.propTable[playerData.today.props.tableName] = playerData.today.props;
			// Main property sets go to OnMainPropChanged and daily ones to OnTodayPropChanged; the
			// add hook points to OnMainPropDelta, whose body is empty.
			playerData.props.afterSetProp = OnMainPropChanged;
			playerData.props.afterAddProp = OnMainPropDelta;
			playerData.today.props.afterSetProp = OnTodayPropChanged;

			// Also published through UserData.instance, which OnPkgMainQuest, SetSignature and
			// ReportAct read instead of playerData.
			UserData.instance = playerData;
			UserData.server_id = owner.svrId;

			PrintLog("HeroCount" + playerData.roles.Count);

			this.SendSimplePkg((int)PIDC2S.LoadWorldBoss, 0);

			// Stamping the refresh time before sending LoadActivity means a RefreshActivity call
			// within the next three minutes only notifies the view and does not ask the server
			// again.
			dtLastRefreshActivity = DateTime.Now;
			this.SendSimplePkg((int)PIDC2S.LoadActivity, 0);
			this.SendSimplePkg((int)PIDC2S.GetSettingProp, 0);

			// Quest thread progress is calculated before OnUserDataOK runs, so anything reacting
			// to that call sees up-to-date quest state.
			playerData.CalcQuestThreadDone();
			PrintLog("Type1Quest" + playerData.questList[1].Count);

			OnUserDataOK();
			// Map award state and mission data are requested only after OnUserDataOK; their
			// handlers need playerData, which is set by this point.
			this.SimpleRequest((int)ReqId.GetMapAwardState, 0, 0);
			this.SendSimplePkg((int)PIDC2S.GetMissionData, 0);
			return (int)ErrCode.OK;
		}

		int OnPacketFightBegin(Packet pk)
		{
			PacketFightBegin req = pk as PacketFightBegin;
			// Overwrites the map id stored by RequestPveFight with the stage id the server chose,
			// and OnFightData later uses this value.
			curStageId = req.stageId;
			owner.NotifyView("OnFightBegin", curStageId);
			return (int)ErrCode.OK;
		}
		void OnFightData(FightData fd)
		{
			if (playerData == null) return;
			// Hero teams are recalculated first so that each Init call below builds the fight from
			// the current team layout.
			playerData.CalcHeroTeam();
			if (fd.type == FightType.PVE)
			{
				fd.InitPVEFight(curStageId, playerData);
				fd.CreateAtkAndDef();
			}
			else if (fd.type == FightType.FAR)
			{
				fd.InitFarFight(curStageId, playerData);
				fd.CreateAtkAndDef();
			}
			else if (fd.type == FightType.GUILD)
			{
				// For guild fights the stage's mapId selects the guild's saved stage data, whose
				// fightStep and monsterHP are passed into the fight.
				int mapId = StageInfo.table[curStageId].mapId;
				if (ClientGuildComponent.instance.myGuild == null)
				{
					// Without a guild the fight is left without CreateAtkAndDef being called,
					// while OnPacketFightNodes still stores it and notifies the view.
					return;
				}
				GuildStageData staData = ClientGuildComponent.instance.myGuild.GetGuildStageData(mapId);
				fd.InitGuildPveFight(curStageId, playerData, (byte)staData.fightStep, staData.monsterHP);
				fd.CreateAtkAndDef();
			}
			else if (fd.type == FightType.WORLDBOSS)
			{
				fd.InitPVEFight(curStageId, playerData);
				// The type is written back after InitPVEFight, so the fight is WORLDBOSS when
				// CreateAtkAndDef runs whatever InitPVEFight set. Fight types not listed here are
				// left uninitialised.
				fd.type = FightType.WORLDBOSS;
				fd.CreateAtkAndDef();
			}
		}
		int OnPacketFightNodes(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketFightData resp = pk as PacketFightData;
			curFightData = resp.fightData;

			// Initialisation comes before the notification, so the view receives a fight whose
			// attackers and defenders are already built.
			this.OnFightData(curFightData);
			owner.NotifyView("OnFightData", curFightData);
			return (int)ErrCode.OK;
		}

		public void RequestPveFight(int mapId)
		{
			// curFightData is cleared before sending, so until new fight nodes arrive a reader
			// sees null rather than the previous fight.
			curStageId = mapId;
			curFightData = null;
			PacketReqPVEFight req = Packet.CreateById((int)PIDC2S.RequestPveFight) as PacketReqPVEFight;
			req.mapId = mapId;
			GameClient.instance.netConn.SendPacket(req);
		}
		public void OpenHomeRandBox()
		{
			PacketSimple req = Packet.CreateById((int)PIDC2S.OpenHomeRandBox) as PacketSimple;
			GameClient.instance.netConn.SendPacket(req);
		}
		public void RequestSummon(int nMode, int count)
		{
			// The summon mode goes in num1 and the count in num2.
			Packet2Int req = Packet.CreateById((int)PIDC2S.RequestSummon) as Packet2Int;
			req.num1 = nMode;
			req.num2 = count;
			GameClient.instance.netConn.SendPacket(req);
		}

		int OnPacketAddHero(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketHeroData resp = pk as PacketHeroData;
			playerData.AddHero(resp.heroData);
			owner.NotifyView("AddHero", resp.heroData);
			return (int)ErrCode.OK;
		}
		int OnPkgHeroChanged(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketHeroData resp = pk as PacketHeroData;
			// Equipment is compared before HeroChanged stores the new data, because after that the
			// old slots can no longer be read. An unknown hero skips the comparison but is still
			// passed to HeroChanged.
			if (playerData.roles.ContainsKey(resp.heroData.heroId))
			{
				HeroData oldHero = playerData.roles[resp.heroData.heroId];
				for (int i = 0; i < StaticData.maxEquipSlot; i++)
				{
					// One HeroEquipmentChanged notice is sent for each slot whose itemId differs,
					// carrying the new slot. For example, if slot 2 goes from item 5 to item 7,
					// one notice carries equips[2].
					if (oldHero.equips[i].itemId != resp.heroData.equips[i].itemId)
					{
						// slot of equipment changed.
						owner.NotifyView("HeroEquipmentChanged", resp.heroData.equips[i]);
					}
				}
			}
			playerData.HeroChanged(resp.heroData);
			owner.NotifyView("HeroChanged", resp.heroData);
			return (int)ErrCode.OK;
		}
		int OnPkgRemoveHero(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketSimple resp = pk as PacketSimple;
			// The hero is looked up under the packet's number, then removed using the stored
			// hero's heroId as the key.
			HeroData heroData = playerData.roles[resp.num];
			playerData.roles.Remove(heroData.heroId);
			owner.NotifyView("RemoveHero", resp.num);
			return (int)ErrCode.OK;
		}
		int OnPkgItemTable(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketItemTable resp = pk as PacketItemTable;
			// Replaces the whole item table; ItemsReceived carries no data, so views must read
			// playerData.items again.
			playerData.items = resp.items;
			owner.NotifyView("ItemsReceived", null);
			return (int)ErrCode.OK;
		}
		int OnPkgAddItem(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketItemData req = pk as PacketItemData;
			// AddItem must leave an entry for the itemId, because the OnItemChanged notice below
			// reads it back by that key.
			playerData.AddItem(req.item.itemId, req.item.count);
			owner.NotifyView("OnAddItem", req);
			// notify item change;
			owner.NotifyView("OnItemChanged", playerData.items[req.item.itemId]);
			return (int)ErrCode.OK;
		}

		int OnPkgItemData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketItemData req = pk as PacketItemData;
			// The view receives the entry stored in playerData.items after ItemChanged, not the
			// packet's own item.
			playerData.ItemChanged(req.item);
			owner.NotifyView("OnItemChanged", playerData.items[req.item.itemId]);
			return (int)ErrCode.OK;
		}
		public void GMSendCommand(string command)
		{
			PacketResult req = Packet.CreateById((int)PIDC2S.GMCommand) as PacketResult;
			req.resMsg = command;
			GameClient.instance.netConn.SendPacket(req);
		}

		int CheckStars(FightData fight)
		{
			// Every result starts at one star, and each of the star-2 and star-3 conditions adds
			// one, giving 1 to 3 stars. For example, meeting star2 but not star3 gives 2. Without
			// stage data the result is always 1.
			if (fight.stagedata != null)//内政关卡为空
			{
				//第1颗；
				int stars = 1;
				//第2颗；
				if (fight.CheckStarCondition(fight.stagedata.star2cond, fight.stagedata.star2param))
				{
					stars++;
				}
				//第3颗；
				if (fight.CheckStarCondition(fight.stagedata.star3cond, fight.stagedata.star3param))
				{
					stars++;
				}
				return stars;
			}
			return 1;
		}
		public void PveDone(int dungeon, FightData fd)
		{
			// Reports the client's view of the fight: the legion, gem and hero skill lists, the
			// win flag and the stars counted by CheckStars.
			PacketPVEDone req = Packet.CreateById((int)PIDC2S.PveDone) as PacketPVEDone;
			req.skillList = fd.listLegionSkill;
			req.gemSkillList = fd.listGemSkill;
			req.heroSkillList = fd.listHeroSkill;
			req.bClientResult = fd.finalWin;
			req.nClientStars = CheckStars(fd);
			GameClient.instance.netConn.SendPacket(req);
		}
		public void RequestRob()
		{
			PacketSimple req = Packet.CreateById((int)PIDC2S.RequestRob) as PacketSimple;
			GameClient.instance.netConn.SendPacket(req);
		}
		public void RobDone(int result)
		{
			PacketSimple req = Packet.CreateById((int)PIDC2S.RobDone) as PacketSimple;
			// The caller's result code is sent in num.
			req.num = result;
			GameClient.instance.netConn.SendPacket(req);
		}

		int OnPkgDungeonDataList(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketStageDataList resp = pk as PacketStageDataList;
			// Replaces the whole stage table with the server's list.
			playerData.stages = resp.stages;
			return (int)ErrCode.OK;
		}
		int OnPkgDungeonData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			Console.WriteLine("OnPkgDungeonData");
			PacketStageData req = pk as PacketStageData;
			// Inserts or updates a single stage, then rechecks quests, since stage progress can
			// change their completion.
			if (playerData.stages.ContainsKey(req.stage.stageId))
			{
				playerData.stages[req.stage.stageId] = req.stage;
			}
			else
			{
				playerData.stages.Add(req.stage.stageId, req.stage);
			}

			if (playerData.CalcQuestListFinished())
			{
				owner.NotifyView("OnQuestStateChanged", null);
			}
			owner.NotifyView("OnStageData", req.stage);

			return (int)ErrCode.OK;
		}
		int OnPkgStageComplete(Packet pk)
		{
			PacketStageComplete req = pk as PacketStageComplete;
			// Stage, guild stage and sweep results are passed to the view as whole packets without
			// touching playerData.
			owner.NotifyView("OnRevStageComplete", req);
			return (int)ErrCode.OK;
		}

		int OnPkgGuildStageComplete(Packet pk)
		{
			PacketGuildStageComplete req = pk as PacketGuildStageComplete;
			owner.NotifyView("OnRevGuildStageComplete", req);
			return (int)ErrCode.OK;
		}
		int OnPkgSweepResult(Packet pk)
		{
			PacketSweepResult req = pk as PacketSweepResult;
			owner.NotifyView("OnRevSweepResult", req);
			return (int)ErrCode.OK;
		}

		public void ExpandHeroLimit()
		{
			PacketSimple req = Packet.CreateById((int)PIDC2S.ExpandHeroLimit) as PacketSimple;
			owner.netConn.SendPacket(req);
			Console.WriteLine("RequestExpandHeroLimit");
		}


		void OnPostPkgHandler(Packet pk, int resCode)
		{
		}

		void OnTodayPropChanged(String propName, object propValue, string reason)
		{
			if (playerData == null) return;
			// Fires after a daily property is set; the quest state notice is sent only when the
			// recalculation returns true, and the property notice is always sent.
			if (playerData.CalcQuestListFinished())
			{
				owner.NotifyView("OnQuestStateChanged", null);
			}
			owner.NotifyView("OnTodayPropertyChanged", propName);
		}
		void OnMainPropDelta(String propName, object propValue, string reason)
		{
		}
		void OnMainPropChanged(String propName, object propValue, string reason)
		{
			if (playerData == null) return;
			// tutorial_step changes return early, so they neither recheck quests nor reach the
			// view.
			if (propName == "tutorial_step")
			{
				return;
			}

			// 充值事件通知任务系统
			if (propName == "total_charge_gem")
			{
				// A change to total_charge_gem updates quest thread progress before the quest list
				// is rechecked below.
				playerData.CalcQuestThreadDone();
			}
			int val = 0;
			// val is filled only when the boxed value is exactly Int32; any other value type, such
			// as a long, leaves val at 0.
			if (propValue.GetType() == typeof(Int32))
				val = Convert.ToInt32(propValue);
			switch (propName)
			{
				case "guild_exp":
					// A player with no guild (e.g. after leaving one) has no guild to update.
					if (ClientGuildComponent.instance.myGuild != null)
						ClientGuildComponent.instance.myGuild.guildExp = val;
					break;
			}

			if (playerData.CalcQuestListFinished())
			{
				owner.NotifyView("OnQuestStateChanged", null);
			}
			owner.NotifyView("OnMainPropertyChanged", propName);
		}
		public void GetQuestReward(int questId)
		{
			PacketSimple req = Packet.CreateById((int)PIDC2S.GetQuestReward) as PacketSimple;
			req.num = questId;
			owner.netConn.SendPacket(req);
		}

		public void Request1Int(PIDC2S pid, int requestValue)
		{
			// The pid must map to a PacketSimple class; Request2Int likewise needs a pid that maps
			// to Packet2Int.
			PacketSimple req = Packet.CreateById((int)pid) as PacketSimple;
			req.num = requestValue;
			owner.netConn.SendPacket(req);
		}
		public void Request2Int(PIDC2S pid, int n1, int n2)
		{
			Packet2Int req = Packet.CreateById((int)pid) as Packet2Int;
			req.num1 = n1;
			req.num2 = n2;
			owner.netConn.SendPacket(req);
		}

		public void SetHeroPos(int heroSerial, int teamIdx, int posIdx)
		{
			if (playerData == null) return;

			if (!playerData.roles.ContainsKey(heroSerial)) return;
			HeroData hd = playerData.roles[heroSerial];
			//不是远征出战英雄不允许站在远征
			if (teamIdx == (int)TeamIdx.AttackFar && posIdx > 0 && hd.far_state == 0)
			{
				return;
			}
			// A positive position must fall in [posStart, posStart + limit) for the hero's fight
			// row. For example, start 1 and limit 3 accept 1 to 3 and reject 4. Position 0 skips
			// the check, and negative positions are rejected.
			if (posIdx > 0)
			{
				if (!HeroInfo.table.ContainsKey(hd.heroId)) return;
				HeroInfo hi = HeroInfo.table[hd.heroId];
				int posStart = playerData.GetSubTeamPosIndexStart(hi.fightPosIndex);
				int posEnd = posStart + playerData.GetSubTeamLimit(teamIdx, hi.fightPosIndex);
				if (posIdx >= posEnd || posIdx < posStart) return;
			}
			else if (posIdx != 0) return;

			// The local copy is updated before the request is sent, so the view shows the new
			// position without waiting for the server.
			playerData.SetHeroPos(heroSerial, teamIdx, posIdx);
			// Temporary heroes use a separate packet id with the same three fields: serial, team
			// and position.
			if (hd.tempHero)
			{
				Packet3Int req = (Packet3Int)Packet.CreateById((int)PIDC2S.SetTempHeroPos);
				req.num1 = heroSerial;
				req.num2 = teamIdx;
				req.num3 = posIdx;
				owner.netConn.SendPacket(req);
			}
			else
			{
				Packet3Int req = (Packet3Int)Packet.CreateById((int)PIDC2S.SetHeroPos);
				req.num1 = heroSerial;
				req.num2 = teamIdx;
				req.num3 = posIdx;
				owner.netConn.SendPacket(req);
			}
		}
		public void SetLeader(int heroSerial, int teamIdx)
		{
			Packet2Int req = Packet.CreateById((int)PIDC2S.SetLeader) as Packet2Int;
			req.num1 = heroSerial;
			req.num2 = teamIdx;
			owner.netConn.SendPacket(req);
		}

		int OnPkgMainQuest(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketSimple resp = pk as PacketSimple;
			// Writes through UserData.instance, which OnPacketPlayerData set to the same object as
			// playerData.
			FenvaLia.UserData.instance.cur_quest = resp.num;
			owner.NotifyView("OnMainQuest", null);
			return (int)ErrCode.OK;
		}
		int OnPkgQuestDone(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketSimple resp = pk as PacketSimple;
			// Records the local time of completion before OnQuestDone runs, so that call can
			// already see the quest among the completed ones.
			playerData.questDone.Add(resp.num, DateTime.Now);
			playerData.OnQuestDone(resp.num);
			owner.NotifyView("OnQuestDone", resp.num);
			owner.NotifyView("OnQuestChanged", null);
			return (int)ErrCode.OK;
		}
		int OnPkgMapAwardBoxRes(Packet pk)
		{
			PacketItemList resp = pk as PacketItemList;
			owner.NotifyView("OnMapAwardBoxRes", resp.items);
			return (int)ErrCode.OK;
		}
		public void GetMapAward(int mapId, int starLevel)
		{
			Packet2Int req = Packet.CreateById((int)PIDC2S.GetMapAward) as Packet2Int;
			req.num1 = mapId;
			req.num2 = starLevel;
			owner.netConn.SendPacket(req);
		}
		int OnPkgMapAwardState(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			Packet2Int resp = pk as Packet2Int;
			MapAwardState state = new MapAwardState();
			// Starts from a fresh MapAwardState when the map has no entry yet and writes the state
			// back so a new one is stored. For example, num1 3 and num2 1 set
			// mapAwardState[3].boxState[1] to 1.
			if (playerData.mapAwardState.ContainsKey(resp.num1)) state = playerData.mapAwardState[resp.num1];
			state.boxState[resp.num2] = 1;
			playerData.mapAwardState[resp.num1] = state;
			owner.NotifyView("OnMapAwardState", resp);
			return (int)ErrCode.OK;
		}
		int OnPkgFarData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketFarData resp = pk as PacketFarData;
			// Fields are copied into the existing farData object instead of replacing it, so
			// anything else holding that object sees the update.
			playerData.farData.noCoin = resp.ufd.noCoin;
			playerData.farData.energe = resp.ufd.energe;
			playerData.farData.seed = resp.ufd.seed;
			playerData.farData.fightScore = resp.ufd.fightScore;
			playerData.farData.curStageId = resp.ufd.curStageId;
			// Exactly three monster HP values are copied from the packet.
			for (int i = 0; i < 3; ++i)
			{
				playerData.farData.monsterHp[i] = resp.ufd.monsterHp[i];
			}
			// Monsters are rebuilt only when the server sets bCalMonster; otherwise only the
			// copied values change.
			if (resp.bCalMonster)
			{
				playerData.farData.InitMonsters();
			}
			owner.NotifyView("FarDataChanged", playerData.farData);
			return (int)ErrCode.OK;
		}
		int OnPkgFarAwardData(Packet pk)
		{
			PacketFarAward resp = pk as PacketFarAward;
			owner.NotifyView("OnFarAwardData", resp);
			return (int)ErrCode.OK;
		}
		public void SendMsgTo(int receiverSerial, string content)
		{
			// Messages can only go to someone in the friend list; the receiver's name comes from
			// that friend entry, and the time is the sender's local time.
			FriendData fd = playerData.GetFriend(receiverSerial);
			if (fd == null) return;
			PacketMsgData req = Packet.CreateById((int)PIDC2S.SendMsg) as PacketMsgData;
			req.md = new MsgData();
			req.md.sender = playerData.name;
			req.md.sender_serial = playerData.serial;
			req.md.recver_serial = receiverSerial;
			req.md.recver = fd.friend.name;
			req.md.content = content;
			req.md.dt = DateTime.Now;
			owner.netConn.SendPacket(req);
		}
		int OnPkgMsgWithFriend(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketMsgWithFriend resp = pk as PacketMsgWithFriend;
			foreach (MsgData m in resp.listMsg)
			{
				// Every message in the batch is appended to playerData.msgs, and the view gets a
				// single notice with no data.
				playerData.msgs.Add(m);
			}
			owner.NotifyView("OnMsgWithFriend", null);

			return (int)ErrCode.OK;
		}
		int OnPkgMsgData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketMsgData resp = pk as PacketMsgData;
			playerData.msgs.Add(resp.md);
			owner.NotifyView("OnMsgData", resp.md);
			return (int)ErrCode.OK;
		}
		public void SendMail(MailData mail)
		{
			PacketMail req = Packet.CreateById((int)PIDC2S.SendMail) as PacketMail;
			req.mail = mail;
			owner.netConn.SendPacket(req);
		}
		int OnPkgMail(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketMail resp = pk as PacketMail;
			playerData.mails.Add(resp.mail);
			owner.NotifyView("GetAMail", resp.mail);
			return (int)ErrCode.OK;
		}
		public void GetMailAttachment(MailData mail)
		{
			if (playerData == null) return;
			// 先读取邮件，如果有附件删除、没附件标记已读；
			if (mail.HasAttachment())
			{
				playerData.mails.Remove(mail);
				owner.NotifyView("OnMailChanged", null);
				// Both paths send the same packet id and identify the mail by sender serial, send
				// time and mail id.
				SendPkg3Int((int)PIDC2S.GetMailAttachment, mail.sender_serial, mail.send_time, mail.mail_id);
			}
			else
			{
				if (mail.state == (int)MailState.Unread)
				{
					mail.state = (int)MailState.Read;
					owner.NotifyView("OnMailChanged", null);
					SendPkg3Int((int)PIDC2S.GetMailAttachment, mail.sender_serial, mail.send_time, mail.mail_id);
				}
			}
		}
		public void DeleteMail(MailData mail)
		{
			if (playerData == null) return;
			// Removed locally first; the server request identifies the mail only by sender serial
			// and send time.
			playerData.mails.Remove(mail);
			Request2Int(PIDC2S.DelMail, mail.sender_serial, mail.send_time);
		}
		public void RequestGetLoginReward()
		{
			Request1Int(PIDC2S.GetTotalLoginReward, 0);
		}
		public void RequestCheckIn(int checkInType)
		{
			SendSimplePkg((int)PIDC2S.CheckIn, checkInType);
		}
		public override void OnMonthChanged()
		{
			base.OnMonthChanged();
			// The check-in table is reloaded before the view hears of the new month.
			CheckInInfo.ReloadCheckInTable();
			owner.NotifyView("OnMonthChanged", null);
		}
		int OnPkgDayChanged(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketSimple req = pk as PacketSimple;
			// On the first day of a month (num 1), check_in_times is set back to 0 through
			// SetProp.
			if (req.num == 1)//新的月份的第一天；
			{
				playerData.props.SetProp("check_in_times", 0, "");
			}
			// All daily properties and the daily guild map counts are cleared, and every stage's
			// play and reset counts go back to 0.
			playerData.today.props.properties.Clear();
			// mapTimesLimit
			playerData.guildMapTimes.Clear();
			// stageLimit
			foreach (StageData stg in playerData.stages.Values)
			{
				stg.times = 0;
				stg.resetTimes = 0;
			}
			owner.NotifyView("DayChanged", req.num);
			return (int)ErrCode.OK;
		}

		public void RequestAuctionData()
		{
			// Clearing before the request means the dictionary holds only items from the new
			// listing as its packets arrive.
			auction.Clear();
			this.SimpleRequest((int)ReqId.AuctionList, 0, 0);
		}
		int OnPkgAuctionData(Packet pk)
		{
			PacketAuctionData resp = pk as PacketAuctionData;
			AuctionItemData aid = resp.aucData;
			Console.WriteLine("AuctionItem: {0},{1},{2},{3},{4}", aid.auctionID, aid.item.itemId, aid.item.count, aid.bidPrice, aid.priceMax);
			// Each packet carries one item, inserted or updated under its auctionID.
			if (auction.ContainsKey(aid.auctionID))
			{
				auction[aid.auctionID] = aid;
			}
			else
			{
				auction.Add(aid.auctionID, aid);
			}
			owner.NotifyView("AuctionData", aid);
			return (int)ErrCode.OK;
		}
		int OnPkgShopData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketShopData resp = pk as PacketShopData;
			// Stored by shopId, so a new packet for a shop replaces the older one.
			playerData.shops[resp.shop.shopId] = resp.shop;
			PrintLog(string.Format("ShopData {0},{1},{2},{3}", resp.shop.shopId, resp.shop.refreshTime, System.DateTime.Now, resp.shop.items.Count));
			owner.NotifyView("ShopChanged", resp.shop);
			// OnGoblinShow is sent only for the Goblin shop when its refreshTime is after now
			// minus 10 seconds. For example, with now 1000 a refreshTime of 995 qualifies and 985
			// does not.
			if (resp.shop.shopId == (int)ShopType.Goblin && resp.shop.refreshTime > mmo.Timer.TimestampNow() - 10)
			{
				owner.NotifyView("OnGoblinShow", null);		// 防止新玩家有擦边金块；
			}
			return (int)ErrCode.OK;
		}

		int OnPkgFriendRequestList(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketFriendDataList req = pk as PacketFriendDataList;
			// Replaces the whole pending request list with the server's list.
			playerData.friendRequest = req.friends;
			PrintLog(string.Format("FriendRequestList {0},{1}", req.friends.Count, System.DateTime.Now));
			owner.NotifyView("FriendRequest", req.friends);
			return (int)ErrCode.OK;
		}
		int OnPkgSearchFriendRes(Packet pk)
		{
			PacketFriendDataList req = pk as PacketFriendDataList;
			// Search results go only to the view and are not stored.
			PrintLog(string.Format("SearchFriendResList {0},{1}", req.friends.Count, System.DateTime.Now));
			owner.NotifyView("OnSearchFriendRes", req.friends);
			return (int)ErrCode.OK;
		}
		int OnPkgFriendData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketFriendData req = pk as PacketFriendData;
			// Appends one new friend to the existing list.
			playerData.friends.Add(req.friend);
			owner.NotifyView("OnFriendData", req.friend);
			return (int)ErrCode.OK;
		}

		int OnPkgFriendList(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketFriendDataList req = pk as PacketFriendDataList;
			playerData.friends = req.friends;
			PrintLog(string.Format("FriendList {0},{1}", req.friends.Count, System.DateTime.Now));
			// Quest state is recalculated here, but no OnQuestStateChanged notice is sent,
			// whatever the result.
			playerData.CalcQuestListFinished();
			owner.NotifyView("FriendList", req.friends);
			return (int)ErrCode.OK;
		}

		void RespAddFriend(int requesterSerial, int respType)
		{
			if (playerData == null) return;
			// Sends the reply first, then removes the first pending request from that serial;
			// AcceptFriend passes 0 and RefuseFriend passes 1.
			this.SimpleRequest((int)ReqId.ResponseAddFriend, requesterSerial, respType);

			for (int i = 0; i < playerData.friendRequest.Count; i++)
			{
				FriendData f = playerData.friendRequest[i];
				if (f.friend.serial == requesterSerial)
				{
					playerData.friendRequest.RemoveAt(i);
					owner.NotifyView("RemoveFriendRequest", requesterSerial);
					return;
				}
			}
		}
		public void AcceptFriend(int requesterSerial)
		{
			RespAddFriend(requesterSerial, 0);
		}
		public void RefuseFriend(int requesterSerial)
		{
			RespAddFriend(requesterSerial, 1);
		}
		public void RemoveFriend(int requesterSerial)
		{
			if (playerData == null) return;
			// The request is sent even if the serial is not in the local list; the local entry and
			// the FriendRemoved notice happen only when a match is found.
			this.SimpleRequest((int)ReqId.RemoveFriend, requesterSerial, 0);

			for (int i = 0; i < playerData.friends.Count; i++)
			{
				if (playerData.friends[i].friend.serial == requesterSerial)
				{
					playerData.friends.RemoveAt(i);
					owner.NotifyView("FriendRemoved", requesterSerial);
					return;
				}
			}

		}
		public void SendFriendStrength(int friendSerial)
		{
			if (playerData == null) return;
			FriendData fd = playerData.GetFriend(friendSerial);
			if (fd == null) return;
			this.SimpleRequest((int)ReqId.SendStr, friendSerial, 0);
			// Stores the send timestamp and increments today's send count locally without waiting
			// for the server.
			fd.send_str_time = mmo.Timer.TimestampNow();
			playerData.today.send_str_times++;
			owner.NotifyView("FriendChanged", friendSerial);
		}
		public void GetFriendStrength(int friendSerial, int single)
		{
			if (playerData == null) return;
			FriendData fd = playerData.GetFriend(friendSerial);
			if (fd == null) return;
			this.SimpleRequest((int)ReqId.GetStr, friendSerial, single);
			fd.get_str_time = mmo.Timer.TimestampNow();
			playerData.today.recv_str_times++;
			// The friend's strength is set to 0 locally and today's receive count is incremented.
			// single is passed through as the second request value.
			fd.strength = 0;
			owner.NotifyView("FriendChanged", friendSerial);
		}

		public void GetCodeGift(string strCode, string platform)
		{
			PacketGiftCode req = Packet.CreateById((int)PIDC2S.GetGiftByCode) as PacketGiftCode;
			req.code = strCode;
			req.platform = platform;
			owner.netConn.SendPacket(req);
		}

		public void RequestIosCharge(int chargeId, string transactionId, string receipt)
		{
			PacketIosCharge req = Packet.CreateById((int)PIDC2S.IosCharge) as PacketIosCharge;
			req.purchaseInfo = new IapPurchaseInfo();
			req.purchaseInfo.transactionId = transactionId;
			// The charge id is sent as the product id in string form, together with the
			// transaction id and receipt.
			req.purchaseInfo.productId = chargeId.ToString();
			req.purchaseInfo.receipt = receipt;
			owner.netConn.SendPacket(req);
		}
		public void BuyShopItem(ShopData shop, int itemIdx)
		{
			PacketBuyShopItem req = Packet.CreateById((int)PIDC2S.BuyShopItem) as PacketBuyShopItem;
			// Besides the item index, the request carries the shop's refreshTime as this client
			// last received it.
			req.shopId = shop.shopId;
			req.refreshTime = shop.refreshTime;
			req.itemIdx = itemIdx;
			owner.netConn.SendPacket(req);
		}

		int OnPkgLegionSkillList(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketLegionSkillList req = pk as PacketLegionSkillList;
			// Both the used legion skills and the legion tech table are replaced from the packet.
			playerData.legionSkillUsed = req.legionSkillUsed;
			playerData.legionTechDic = req.legionTech;
			owner.NotifyView("OnLegionSkillList", null);
			return (int)ErrCode.OK;
		}

		public void RequestRename(string newName)
		{
			PacketResult req = Packet.CreateById((int)PIDC2S.Rename) as PacketResult;
			req.resMsg = newName;
			owner.netConn.SendPacket(req);
		}

		int OnPkgRename(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketResult resp = pk as PacketResult;
			// The name is changed only when the server's Rename packet arrives, not when
			// RequestRename sends it.
			playerData.name = resp.resMsg;
			owner.NotifyView("Rename", playerData.name);
			return (int)ErrCode.OK;
		}

		public void RequestStarUpEquipment(int heroId, int slot, int matItem, int useGem)
		{
			PacketStarUpEquipment req = Packet.CreateById((int)PIDC2S.StarUpEquipment) as PacketStarUpEquipment;
			req.heroId = heroId;
			req.slot = slot;
			req.useMatItem = matItem;
			req.useGem = useGem;
			owner.netConn.SendPacket(req);
		}

		public void SetSignature(string newSign)
		{
			if (playerData == null) return;
			// The signature is changed locally and the view notified without waiting for a server
			// reply.
			UserData.instance.signature = newSign;
			PacketString req = Packet.CreateById((int)PIDC2S.SetSignature) as PacketString;
			req.str = newSign;
			owner.netConn.SendPacket(req);
			owner.NotifyView("SignatureChanged", null);
		}

		/// <summary>
		/// Filled together with adventurePrice by each AdventureItem packet.
		/// </summary>
		public ItemData adventureItem = null;
		public int adventurePrice = 0;

		int OnPkgAdventure(Packet pk)
		{
			PacketAdventureItem data = pk as PacketAdventureItem;
			adventureItem = data.item;
			adventurePrice = data.price;
			owner.NotifyView("OnAdventureItem", null);
			return (int)ErrCode.OK;
		}
		int OnPacketSummonResult(Packet pk)
		{
			PacketSummonResult data = pk as PacketSummonResult;
			owner.NotifyView("OnSummonResult", data);
			return (int)ErrCode.OK;
		}

		int OnPkgBoxResult(Packet pk)
		{
			PacketItemList resp = pk as PacketItemList;
			owner.NotifyView("OnBoxResult", resp);
			return (int)ErrCode.OK;
		}
		int OnPkgRandName(Packet pk)
		{
			PacketString resp = pk as PacketString;
			owner.NotifyView("OnRandName", resp.str);
			return (int)ErrCode.OK;
		}

		/// <summary>
		/// Replaced as a whole by each SoulBoxInfo packet.
		/// </summary>
		public List<int> soulBoxHero;

		int OnPkgSoulBoxInfo(Packet pk)
		{
			PacketIntList resp = pk as PacketIntList;
			soulBoxHero = resp.listInt;
			owner.NotifyView("OnSoulBoxInfo", soulBoxHero);
			return (int)ErrCode.OK;
		}
		int OnPkgSoulBoxRes(Packet pk)
		{
			PacketItemList resp = pk as PacketItemList;
			owner.NotifyView("OnSoulBoxRes", resp.items);
			return (int)ErrCode.OK;
		}
		int OnPkgSettingProp(Packet pk)
		{
			PacketPropMgr resp = pk as PacketPropMgr;
			propSetting = resp.propMgr;
			owner.NotifyView("OnSettingProp", propSetting);
			return (int)ErrCode.OK;
		}
		#region 活动
		public override void OnHourChanged()
		{
			base.OnHourChanged();
		}

		/// <summary>
		/// Set to the current time when activities are loaded and to the year 2000 by
		/// ResetActivity, so the next RefreshActivity after a reset always reloads.
		/// </summary>
		DateTime dtLastRefreshActivity;
		void ResetActivity()
		{
			// Eight activity currents are set to null, so views see no activity until LoadActivity
			// replies arrive.
			ActivityExchange.current = null;
			ActivityChargeGift.current = null;
			ActivityConsumeGift.current = null;
			ActivityVipGift.current = null;
			ActivityOnlineGift.current = null;
			ActivitySpecCharge.current = null;
			ActivitySpecConsume.current = null;
			ActivityContinusLogin.current = null;
			dtLastRefreshActivity = new DateTime(2000, 1, 1);
		}
		public void RefreshActivity()
		{
			// 活动数据是全局的，所以英雄解锁之后并不能立即收到活动数据；
			if ((DateTime.Now - dtLastRefreshActivity).TotalMinutes > 3)
			{
				ResetActivity();
				dtLastRefreshActivity = DateTime.Now;
				SendSimplePkg((int)PIDC2S.LoadActivity, 0);
			}
			else
			{
				owner.NotifyView("ActivityRefreshed", null);
			}
		}
		public override void OnPkgResp(PkgResponse pr)
		{
			base.OnPkgResp(pr);
			// Only the response to a LoadActivity request triggers ActivityRefreshed.
			if (pr.reqPacketId == (int)PIDC2S.LoadActivity)
			{
				owner.NotifyView("ActivityRefreshed", null);
			}
		}


		int OnPkgActivityFirstChargeGift(Packet pk)
		{
			PacketItemList resp = pk as PacketItemList;
			// 此限时礼包活动底层直接将配置传递过来，界面和Logic中直接刷新；
			ActivityFirstChargeGift.items = resp.items;
			return (int)ErrCode.OK;
		}

		int OnPkgActivityChargeGift(Packet pk)
		{
			PacketActivityChargeGift resp = pk as PacketActivityChargeGift;
			// 此限时礼包活动底层直接将配置传递过来，界面和Logic中直接刷新；
			ActivityChargeGift.current = resp.activity;
			return (int)ErrCode.OK;
		}
		int OnPkgActivityConsumeGift(Packet pk)
		{
			PacketActivityConsumeGift resp = pk as PacketActivityConsumeGift;
			ActivityConsumeGift.current = resp.activity;
			return (int)ErrCode.OK;
		}
		int OnPkgActivityExchange(Packet pk)
		{
			PacketActivityExchange resp = pk as PacketActivityExchange;
			ActivityExchange.current = resp.activity;
			return (int)ErrCode.OK;
		}
		int OnPkgActivityGrowPlan(Packet pk)
		{
			PacketIntList resp = pk as PacketIntList;
			// The list holds flat pairs of level and gems. Count / 2 rounds down, so an odd
			// trailing value is ignored; for example, [10,100,20,200,30] gives two entries.
			GrowPlanInfo.table = new List<GrowPlanInfo>();
			for (int i = 0; i < resp.listInt.Count / 2; i++)
			{
				GrowPlanInfo gi = new GrowPlanInfo();
				gi.level = resp.listInt[i * 2];
				gi.gems = resp.listInt[i * 2 + 1];
				GrowPlanInfo.table.Add(gi);
			}
			return (int)ErrCode.OK;
		}

		int OnPkgActivityVipGift(Packet pk)
		{
			PacketActivityVipGift resp = pk as PacketActivityVipGift;
			ActivityVipGift.current = resp.activity;
			// The stored value is written through LogError even though no error occurred.
			Packet.LogError("ActivityVipGift.current={0}", ActivityVipGift.current);
			return (int)ErrCode.OK;
		}
		int OnPkgActivityOnlineGift(Packet pk)
		{
			PacketActivityOnlineGift resp = pk as PacketActivityOnlineGift;
			ActivityOnlineGift.current = resp.activity;
			Packet.LogError("ActivityOnlineGift.current={0}", ActivityOnlineGift.current);
			owner.NotifyView("OnActivityOnlineGift", ActivityOnlineGift.current);
			return (int)ErrCode.OK;
		}
		public void GetActivityConsumeGift(int idx, int score)
		{
			Packet2Int req = Packet.CreateById((int)PIDC2S.GetActivityConsumeGift) as Packet2Int;
			req.num1 = idx;
			req.num2 = score;
			owner.netConn.SendPacket(req);
		}
		public void GetActivityExchangeGift(int idx, int giftId)
		{
			Packet2Int req = Packet.CreateById((int)PIDC2S.GetActivityExchangeGift) as Packet2Int;
			req.num1 = idx;
			req.num2 = giftId;
			owner.netConn.SendPacket(req);
		}
		public UserActivityData activityData = null;
		int OnPkgActivityData(Packet pk)
		{
			PacketActivityData data = pk as PacketActivityData;
			// Replaced as a whole by each ActivityData packet, without checking playerData.
			activityData = data.data;
			owner.NotifyView("OnActivityData", activityData);
			return (int)ErrCode.OK;
		}
		#endregion


		int OnPkgWorldBoss(Packet pk)
		{
			PacketWorldBoss data = pk as PacketWorldBoss;
			WorldBoss.current = data.wb;
			// The player's own rank and damage figures come from separate packet fields and are
			// written onto the stored boss object after it replaces the old one.
			WorldBoss.current.myRankMax = data.myRankMax;
			WorldBoss.current.myRankTotal = data.myRankTotal;
			WorldBoss.current.myDmgMax = data.myDmgMax;
			WorldBoss.current.myDmgTotal = data.myDmgTotal;
			owner.NotifyView("OnWorldBossData", null);
			return (int)ErrCode.OK;
		}

		int OnPkgFightResultWorldBoss(Packet pk)
		{
			PacketFightResultWorldBoss data = pk as PacketFightResultWorldBoss;
			owner.NotifyView("OnFightResultWorldBoss", data);
			return (int)ErrCode.OK;
		}

		int OnPkgNewMission(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketMission resp = pk as PacketMission;
			// New missions are appended; mission updates go through UpdateMission and results
			// remove by mission id in num1.
			playerData.missions.Add(resp.md);
			owner.NotifyView("OnNewMission", resp.md);
			return (int)ErrCode.OK;
		}

		int OnPkgMissionUpdate(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketMission resp = pk as PacketMission;
			playerData.UpdateMission(resp.md);
			owner.NotifyView("OnMissionUpdate", resp.md);
			return (int)ErrCode.OK;
		}
		public void AcceptMission(MissionData md)
		{
			PacketMission req = Packet.CreateById((int)PIDC2S.AcceptMission) as PacketMission;
			req.md = md;
			owner.netConn.SendPacket(req);
		}

		int OnPkgMissionResult(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			Packet2Int resp = pk as Packet2Int;
			playerData.RemoveMission(resp.num1);
			owner.NotifyView("OnMissionRes", resp);
			return (int)ErrCode.OK;
		}

		int OnPkgCommonValue(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			Packet2Int resp = pk as Packet2Int;
			// Inserts or updates the value in num2 under the key in num1; the view receives only
			// the key.
			if (playerData.commonValues.ContainsKey(resp.num1))
			{
				playerData.commonValues[resp.num1] = resp.num2;
			}
			else
			{
				playerData.commonValues.Add(resp.num1, resp.num2);
			}
			owner.NotifyView("OnCommonValueChanged", resp.num1);
			return (int)ErrCode.OK;
		}

		public void ReportAct(string actType1, string actType2)
		{
			PacketClientAct req = Packet.CreateById((int)PIDC2S.ReportClientAct) as PacketClientAct;
			req.act = new ClientAct();
			req.act.type1 = actType1;
			req.act.type2 = actType2;
			// Uses UserData.instance, which is set once player data has arrived.
			req.act.user_serial = UserData.instance.serial;
			owner.netConn.SendPacket(req);
		}
		int OnPkgTreasureDiscData(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketTreasureDiscData resp = pk as PacketTreasureDiscData;
			playerData.treasure = resp.treasure;
			owner.NotifyView("OnTreasureDiscData", resp.notifyType);
			return (int)ErrCode.OK;
		}
		int OnPkgTreasureResult(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			PacketSimple resp = pk as PacketSimple;
			int idx = resp.num;
			// Records the result index plus one; for example, index 0 is stored as 1.
			playerData.treasure.indexGot.Add(idx + 1);
			owner.NotifyView("OnTreasureResult", idx);
			return (int)ErrCode.OK;
		}
		public List<TreasureLog> lstTreasureLogs = new List<TreasureLog>();
		int OnPkgTreasureLogList(Packet pk)
		{
			if (playerData == null) return (int)ErrCode.OK;
			bool hasOwnLog = false;
			PacketTreasureLogList resp = pk as PacketTreasureLogList;
			// The first batch is taken as the stored list itself. Later batches insert each log at
			// the front, so within a batch the order is reversed: a batch [a, b] puts b in front
			// of a.
			if (lstTreasureLogs.Count == 0)
			{
				lstTreasureLogs = resp.loglist;
				foreach (TreasureLog log in resp.loglist)
				{
					if (log.userSerial == playerData.serial)
					{
						hasOwnLog = true;
					}
				}
			}
			else
			{
				foreach (TreasureLog log in resp.loglist)
				{
					if (log.userSerial == playerData.serial)
					{
						hasOwnLog = true;
					}
					lstTreasureLogs.Insert(0, log);
				}
			}
			// Entries are then removed from the end until the count is at most the
			// treasure_log_count constant.
			while (lstTreasureLogs.Count > StaticData.GetConstVal("treasure_log_count"))
			{
				lstTreasureLogs.RemoveAt(lstTreasureLogs.Count - 1);
			}
			// The flag is true when any log in this batch belongs to the current player.
			owner.NotifyView("OnTreasureLogList", hasOwnLog);
			return (int)ErrCode.OK;
		}
		int OnPkgGetOnlineGift(Packet pk)
		{
			Packet2Int resp = pk as Packet2Int;
			owner.NotifyView("OnPkgGetOnlineGift", resp);
			return (int)ErrCode.OK;
		}
		int OnPkgNotifyItems(Packet pk)
		{
			PacketNotifyItems resp = pk as PacketNotifyItems;
			// The item list is passed to the view without changing playerData.
			owner.NotifyView("NotifyItemsPanel", resp.lstItems);
			return (int)ErrCode.OK;
		}
	}
}

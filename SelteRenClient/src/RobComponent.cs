/*
 * Runs the client side of raiding another player's home, and of duels and replays. OnPkgOtherHome
 * loads the defender and spawns roaming defender heroes in state 0, and OnSecond counts
 * observeTime down to StartFight. A fight packet, or SimulateFight from a stored record, builds
 * the FightData and one ClientRobFightHero per hero on each side. StartMarch moves those heroes,
 * and CheckCanFight, their callback, moves to state 3 once none is marching. OnUpdate advances the
 * roaming heroes in state 0 and the fight heroes otherwise, but only while clientReady is true and
 * bClear false.
 */
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;
using mmo.Client;

namespace SelteRenClient
{
	public class RobComponent : ClientComponent
	{
		/// <summary>
		/// Starting countdown for OnSecond: with 25, StartFight runs on the 26th call after
		/// OnPkgOtherHome.
		/// </summary>
		public static int observeTime = 25;

		public Dictionary<int, ClientRobHero> atkHeroTable = new Dictionary<int,ClientRobHero>();
		public Dictionary<int, ClientRobHero> defHeroTable = new Dictionary<int,ClientRobHero>();

		/// <summary>
		/// Countdown decremented once per OnSecond call while state is 0.
		/// </summary>
		private int delaySecond;
		public Dictionary<int, ClientRobFightHero> atkFightHeroTable = new Dictionary<int, ClientRobFightHero>();
		public Dictionary<int, ClientRobFightHero> defFightHeroTable = new Dictionary<int, ClientRobFightHero>();

		public UserData otherData;

		/// <summary>
		/// Set to -1 when idle or waiting, 0 while observing, 1 after StartFight and 3 once all
		/// fight heroes have stopped marching.
		/// </summary>
		public int state = -1;
		/// <summary>
		/// While true, OnSecond does nothing and OnUpdate skips the fight heroes.
		/// </summary>
		public bool bClear = false;
		public FightData curFightData;
		public bool bRevenge = false;
		public GameData gameData;

		public List<UserRobTopData> robTopList;

		public bool clientReady = false;

		public UserData atkUserData;
		public UserData defUserData;

		public bool isDuel = false;

		/// <summary>
		/// 战斗详细数据
		/// </summary>
		public UserRobTopData curTargetDetail;

		public override void OnAttach()
		{
			gameData = owner.dataComponent as GameData;
			owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
			owner.netConn.AddPacketHandler((int)PIDS2C.OtherHomeData, OnPkgOtherHome);
			owner.netConn.AddPacketHandler((int)PIDS2C.RobComplete, OnPkgRobComplete);
			owner.netConn.AddPacketHandler((int)PIDS2C.RobFightList, OnPkgRobList);
			owner.netConn.AddPacketHandler((int)PIDS2C.RobFightNodes, OnPkgRobFightNodes);
			owner.netConn.AddPacketHandler((int)PIDS2C.RobToplistHeader, OnPkgRobTopListHeader);
			owner.netConn.AddPacketHandler((int)PIDS2C.RobToplistDetail, OnPkgRobTopListDetail);
			owner.netConn.AddPacketHandler((int)PIDS2C.DuelUserData, OnPkgDuelPlayer);
			owner.netConn.AddPacketHandler((int)PIDS2C.DuelFightNodes, OnPkgDuelFightNodes);
			// OnSecond is registered with a 1000 interval and drives the observation countdown.
			owner.timerMgr.AddTimer(1000, OnSecond);
		}
		private void OnDisconnect(int eventId)
		{
			// A full reset so that no hero tables or fight data survive a reconnect.
			ClearAllFlag();
		}
		public void LeaveOtherHome()
		{
			atkHeroTable.Clear();
			defHeroTable.Clear();
			// Unlike ClearAllFlag, this sets bClear, which stops the countdown and fight updates,
			// and leaves the fight tables as they are.
			bClear = true;
			otherData = null;
			state = -1;
			clientReady = false;
		}
		public void ClearAllFlag()
		{
			atkHeroTable.Clear();
			defHeroTable.Clear();
			atkFightHeroTable.Clear();
			defFightHeroTable.Clear();
			state = -1;
			bClear = false;
			clientReady = false;
			curFightData = null;
			atkUserData = null;
			defUserData = null;
		}
		private void CreateClientHeroes()
		{
			atkHeroTable.Clear();
			defHeroTable.Clear();

			int leftPeopleCount = 0;
			int rightPeopleCount = 0;
			// Seeded with the excluded points and extended with each chosen point, so no two
			// heroes share a spawn point.
			List<int> ps = new List<int>(StaticData.notRobDefPoint);

			//---------------------防守方战斗顺序-------------------------
			HeroData[] oArr = FightData.CalFightOrder(defUserData, StaticData.robDefTeamIndex, false);

			int count = 0;
			// First pass: counts how many defenders sit on the left (fightPosIndex 0) and on the
			// right, over the 15 fight-order slots.
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = oArr[i];
				if (hd == null)
					continue;
				if (hd.info.fightPosIndex == 0) //left
				{
					leftPeopleCount++;
				}
				else
				{
					rightPeopleCount++;
				}
			}

			count = 0;
			// Second pass: spawns at most five heroes, passing side 1 for left and side 2 for
			// right together with that side's count.
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = oArr[i];
				if (hd == null)
					continue;
				else
				{
					ClientRobHero cHero = new ClientRobHero();
					cHero.timerMgr = owner.timerMgr;
					int point = StaticData.homeRoad.GetRandomPointNotIn(ps);
					// Slot i is zero-based, while the position lookup takes a one-based value.
					int indexInSubTeam = UserData.GetIndexInSubTeamByPosition(i + 1);
					if (hd.info.fightPosIndex == 0) //left
					{
						cHero.CreateRobHero(hd, false, point, indexInSubTeam, 1, leftPeopleCount);
					}
					else
					{
						cHero.CreateRobHero(hd, false, point, indexInSubTeam, 2, rightPeopleCount);
					}
					// Only defenders are spawned here; the table is keyed by heroId.
					defHeroTable[hd.heroId] = cHero;
					count++;
					ps.Add(point);
				}
			}
		}



		private void CreateClientFightHeroes()
		{
			atkFightHeroTable.Clear();
			defFightHeroTable.Clear();

			int leftPeopleCount = 0;
			int rightPeopleCount = 0;

			int leftPeopleCount2 = 0;
			int rightPeopleCount2 = 0;

			int atkIndex = 1;
			//---------------------进攻方战斗顺序-------------------------
			HeroData[] atkArr = FightData.CalFightOrder(atkUserData, atkIndex, false);

			//---------------------防守方战斗顺序-------------------------
			HeroData[] defArr = FightData.CalFightOrder(defUserData, StaticData.robDefTeamIndex, false);

			#region count
			int count = 0;
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = atkArr[i];
				if (hd == null)
					continue;
				if (hd.info.fightPosIndex == 0) //left
				{
					leftPeopleCount++;
				}
				else
				{
					rightPeopleCount++;
				}
			}
			count = 0;
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = defArr[i];
				if (hd == null)
					continue;
				if (hd.info.fightPosIndex == 0) //left
				{
					leftPeopleCount2++;
				}
				else
				{
					rightPeopleCount2++;
				}
			}
			#endregion

			count = 0;
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = atkArr[i];
				if (hd == null)
					continue;
				ClientRobFightHero cHero = new ClientRobFightHero();
				cHero.timerMgr = owner.timerMgr;
				int indexInSubTeam = UserData.GetIndexInSubTeamByPosition(i + 1);

				if (hd.info.fightPosIndex == 0) //left
				{
					// The second argument is true for attackers and false for defenders, and
					// CheckCanFight is passed as each hero's callback.
					cHero.CreateRobFightHero(hd, true, indexInSubTeam, 1, leftPeopleCount, CheckCanFight, null);
				}
				else
				{
					cHero.CreateRobFightHero(hd, true, indexInSubTeam, 2, rightPeopleCount, CheckCanFight, null);
				}

				// Every hero is placed standing before StartMarch is called.
				cHero.Stand();

				atkFightHeroTable[hd.heroId] = cHero;
				count++;
			}

			count = 0;
			for (int i = 0; i < 15 && count < 5; i++)
			{
				HeroData hd = defArr[i];
				if (hd == null)
					continue;
				ClientRobFightHero cHero = new ClientRobFightHero();
				cHero.timerMgr = owner.timerMgr;
				int indexInSubTeam = UserData.GetIndexInSubTeamByPosition(i + 1);

				if (hd.info.fightPosIndex == 0) //left
				{
					cHero.CreateRobFightHero(hd, false, indexInSubTeam, 1, leftPeopleCount2, CheckCanFight, null);
				}
				else
				{
					cHero.CreateRobFightHero(hd, false, indexInSubTeam, 2, rightPeopleCount2, CheckCanFight, null);
				}

				cHero.Stand();

				defFightHeroTable[hd.heroId] = cHero;
				count++;
			}
		}

		private int OnPkgOtherHome(Packet pk)
		{
			curFightData = null;
			otherData = (pk as PacketPlayerData).ud;
			atkUserData = gameData.playerData;
			defUserData = otherData;
			CreateClientHeroes();
			owner.NotifyView("OnOtherHome", null);
			// Enters observation: the countdown restarts and bClear is cleared so that OnSecond
			// runs.
			state = 0;
			delaySecond = observeTime;
			bClear = false;
			return -1;
		}
		private int OnPkgDuelPlayer(Packet pk)
		{
			curFightData = null;
			// Only the two sides are recorded here; the duel's heroes and fight come with
			// OnPkgDuelFightNodes.
			otherData = (pk as PacketPlayerData).ud;
			atkUserData = gameData.playerData;
			defUserData = otherData;
			return -1;
		}
		private int OnPkgRobComplete(Packet pk)
		{
			PacketRobComplete pkg = pk as PacketRobComplete;
			owner.NotifyView("OnRevRobComplete", pkg);
			return -1;
		}

		public override void  OnUpdate(int deltaTime)
		{
			if (state == 0)
			{
				foreach (var v in atkHeroTable.Values)
				{
					v.Update(deltaTime);
				}
				foreach (var v in defHeroTable.Values)
				{
					v.Update(deltaTime);
				}
			}
			else
			{
				if (bClear)
					return;
				if (!clientReady)
				{
					return;
				}
				foreach (var v in atkFightHeroTable.Values)
				{
					v.Update(deltaTime);
				}
				foreach (var v in defFightHeroTable.Values)
				{
					v.Update(deltaTime);
				}
				if (bClear)
				{
					foreach (var v in atkFightHeroTable.Values)
					{
						v.Delete(0.2f);
					}
					foreach (var v in defFightHeroTable.Values)
					{
						v.Delete(0.2f);
					}
					atkFightHeroTable.Clear();
					defFightHeroTable.Clear();
				}
			}
		}

		private void OnSecond(int timerId)
		{
			if (bClear)
				return;
			if (state == 0)
			{
				if (delaySecond >= 0)
				{
					// StartFight sets state to 1, which ends this branch on later calls.
					if (delaySecond == 0)
					{
						StartFight();
					}
					delaySecond--;
				}
			}
		}

		public void CheckCanGoFightPos()
		{
		}
		/// <summary>
		/// 走到移动目的点
		/// </summary>
		/// <param name="param"></param>
		public void CheckCanFight(object param)
		{
			// Returns while any hero on either side is still marching, so only the last hero to
			// arrive triggers the state change.
			foreach (ClientRobFightHero temp in atkFightHeroTable.Values)
			{
				if (temp.bMarching)
					return;
			}
			foreach (ClientRobFightHero fight in defFightHeroTable.Values)
			{
				if (fight.bMarching)
					return;
			}
			state = 3;
			bClear = true;
			owner.NotifyView("FightEnable", null);
		}
		/// <summary>
		/// 观察状态
		/// </summary>
		public void StartFight()
		{
			state = 1;
			delaySecond = 0;
			owner.NotifyView("StartFight", null);
		}

		private int OnPkgRobList(Packet pk)
		{
			PacketRobFightList pkg = pk as PacketRobFightList;
			gameData.playerData.robFightRecords.Add(pkg.record.frSerial, pkg.record);
			// Trims entries from the front of the collection's enumeration order until the count
			// is at the configured maximum. Example: with a maximum of 20, a 21st record removes
			// one entry.
			while (gameData.playerData.robFightRecords.Count > StaticData.robFightRecordMaxCount)
			{
				long serial = gameData.playerData.robFightRecords.First().Key;
				gameData.playerData.robFightRecords.Remove(serial);
			}
			owner.NotifyView("OnRobList", null);
			return -1;
		}
		/// <summary>
		/// 获得随机攻击对象
		/// </summary>
		public void GetRandomRobTarget()
		{
			bRevenge = false;
			// A serial of 0 asks for a random target, while Revege passes a real serial; bRevenge
			// records which request was made.
			gameData.Request1Int(PIDC2S.RequestRob, 0);
		}
		public void Revege(int serial)
		{
			bRevenge = true;
			gameData.Request1Int(PIDC2S.RequestRob, serial);
		}	

		//客户端自动加上信息之后，如下数据应该全面
		//atkUserData  defUserData
		//curFightData 
		private int OnPkgRobFightNodes(Packet pk)
		{
			PacketFightData pkg = pk as PacketFightData;
			curFightData = pkg.fightData;
			// Uses atkUserData and defUserData from the earlier OnPkgOtherHome.
			// CalcFightProgress(0, false) then precomputes the fight before the view is told.
			CreateClientFightHeroes();
			gameData.playerData.CalcHeroTeam();
			curFightData.InitRobFight(atkUserData, defUserData);

			curFightData.CreateAtkAndDef();
			curFightData.CalcFightProgress(0, false);
			owner.NotifyView("RobFightBegin", null);
			return -1;
		}

		private int OnPkgDuelFightNodes(Packet pk)
		{
			PacketFightData pkg = pk as PacketFightData;
			curFightData = pkg.fightData;
			CreateClientFightHeroes();
			gameData.playerData.CalcHeroTeam();
			curFightData.InitRobFight(atkUserData, defUserData);

			curFightData.CreateAtkAndDef();
			curFightData.CalcFightProgress(0, false);
			// Unlike a rob, a duel stays in the waiting state and marks isDuel.
			state = -1;// wait
			isDuel = true;			
			bClear = false;
			owner.NotifyView("DuelFightBegin", null);
			return -1;
		}
		public void GetRobTopListDetail(int serial)
		{
			SimpleRequest((int)ReqId.GetRobTopListDetail, serial, 0);
		}
		private int OnPkgRobTopListHeader(Packet pk)
		{
			PacketRobTopList pkg = pk as PacketRobTopList;
			robTopList = pkg.listUser;
			owner.NotifyView("OnRobTopList", null);
			return -1;
		}
		private int OnPkgRobTopListDetail(Packet pk)
		{
			PacketRobTopListDetail pkgDetail = pk as PacketRobTopListDetail;
			curTargetDetail = pkgDetail.target;
			owner.NotifyView("OnRevRolTopListDetail", null);
			return -1;
		}

		/// <summary>
		/// 模拟战斗
		/// </summary>
		/// <param name="recordSerial"></param>
		public void SimulateFight(long recordSerial)
		{
			// An unknown serial leaves curFightData null, which the caller can check.
			if (!gameData.playerData.robFightRecords.ContainsKey(recordSerial))
			{
				curFightData = null;
				return;
			}
			FightRecord fightRecord = gameData.playerData.robFightRecords[recordSerial];
			// A fresh FightData is rebuilt from the record's seed and guild skills, so the replay
			// recomputes the fight; any earlier fd on the record is replaced.
			fightRecord.fd = new FightData();
			fightRecord.fd.randomSeed = fightRecord.randSeed;
			fightRecord.fd.atkGuildSkillId = fightRecord.atkGuildSkill;
			fightRecord.fd.defGuildSkillId = fightRecord.defGuildSkill;
			fightRecord.fd.InitRobFight(fightRecord.atkUD, fightRecord.defUD);
			fightRecord.fd.CreateAtkAndDef();
			fightRecord.fd.CalcFightProgress(0, false);
			// The user data must be set before CreateClientFightHeroes, which reads both sides'
			// fight order.
			atkUserData = fightRecord.atkUD;
			defUserData = fightRecord.defUD;
			bClear = false;
			curFightData = fightRecord.fd;
			CreateClientFightHeroes();
			owner.NotifyView("OnFightData", fightRecord.fd);
		}

		public void StartMarch()
		{
			// Each hero's march ends through CheckCanFight, which waits for every hero on both
			// sides.
			foreach (ClientRobFightHero temp in atkFightHeroTable.Values)
			{
				temp.StartMarch();
			}
			foreach (ClientRobFightHero fight in defFightHeroTable.Values)
			{
				fight.StartMarch();
			}
		}
	}
}

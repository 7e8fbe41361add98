/*
 * Handles the client side of ladder ranking challenges. Requests go out through
 * gameData.SimpleRequest, and answers arrive in packet handlers registered in OnAttach. These
 * handlers store lists, player data, fight records and hero exp, then notify the view. A live
 * fight needs the opponent data from ToplistChallenge before LadderFightNodes computes the fight
 * locally and creates the heroes; SimulateFight rebuilds a stored record the same way as a replay.
 * StartMarch walks every hero into place, and CheckCanFight reports FightEnable once none is still
 * marching.
 */
using System.Collections.Generic;
using System.Linq;
using mmo;
using mmo.Client;
using FenvaLia;
using UnityEngine;

namespace SelteRenClient
{
    public partial class LadderFightComponent : ClientComponent
    {
        public List<UserLadderBriefData> listTopUser;
        public List<UserLadderBriefData> listTarget;
        public UserLadderShowData curUserShowData;
        /// <summary>
        /// One hero table per side. OnUpdate drives both, and they are emptied on leave, on
        /// disconnect or once the march ends.
        /// </summary>
        public Dictionary<int, ClientLadderHero> atkHeroTable = new Dictionary<int, ClientLadderHero>();
        public Dictionary<int, ClientLadderHero> defHeroTable = new Dictionary<int, ClientLadderHero>();
        public GameData gameData;
        public UserData ladderOtherData;
        public FightData curFightData;
        public UserData atkData;
        public UserData defData;
        public bool bIsReplay;
        private long lastRecordId = 0;
        /// <summary>
        /// When set, OnUpdate stops driving heroes. LeaveLadderFight and CheckCanFight set it.
        /// </summary>
        private bool bClear = false;
        public int expValue;
        /// <summary>
        /// OnUpdate does nothing until this is true.
        /// </summary>
        public bool clientReady = false;
        public List<HeroLevelExp> heroLevelExp;


        public override void OnAttach()
        {
            gameData = owner.dataComponent as GameData;
            owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
            owner.netConn.AddPacketHandler((int)PIDS2C.ToplistChallenge, OnPkgToplistChallengeUserData);
            owner.netConn.AddPacketHandler((int)PIDS2C.ToplistHeader, OnPkgToplistHeader);
            owner.netConn.AddPacketHandler((int)PIDS2C.ToplistTarget, OnPkgToplistTarget);
            owner.netConn.AddPacketHandler((int)PIDS2C.ToplistTargetShowData, OnPkgToplistTargetShowData);
            owner.netConn.AddPacketHandler((int)PIDS2C.LadderFightList, OnPkgLadderFightRecordList);
            owner.netConn.AddPacketHandler((int)PIDS2C.LadderFightNodes, OnPkgLadderFightNodes);
            owner.netConn.AddPacketHandler((int)PIDS2C.LadderFightHeroExp, OnPkgLadderFightHeroExp);
        }

        /// <summary>
        /// Drops the cached ladder state and heroes, so later views start empty. bClear, expValue
        /// and heroLevelExp are left unchanged.
        /// </summary>
        private void OnDisconnect(int eventId)
        {            
            atkHeroTable.Clear();
            defHeroTable.Clear();
            listTopUser = null;
            listTarget = null;
            ladderOtherData = null;
            curUserShowData = null;
            curFightData = null;
            atkData = null;
            defData = null;
            bIsReplay = false;
            lastRecordId = 0;
            clientReady = false;
        }

        public void LeaveLadderFight()
        {
            ladderOtherData = null;
            atkHeroTable.Clear();
            defHeroTable.Clear();
            // Unlike the end of a march in OnUpdate, this empties the tables without sending
            // Delete to the heroes' views.
            bClear = true;
        }

        public void CheckCanFight()
        {
            // Returns early while any hero on either side is still marching, so only the last
            // arrival reaches FightEnable.
            foreach (ClientLadderHero h in atkHeroTable.Values)
            {
                if (h.bMarching)
                    return;
            }
            foreach (ClientLadderHero h in defHeroTable.Values)
            {
                if (h.bMarching)
                    return;
            }
            // Only sets the flag; the tables are cleared after OnUpdate finishes enumerating them.
            bClear = true;
            owner.NotifyView("FightEnable", null);
        }


        public override void OnUpdate(int deltaTime)
        {
            // Checked before the loops, so a cleared or left fight is not updated.
            if (bClear)
            {
                return;
            }
            if (!clientReady)
                return;

            foreach (ClientLadderHero h in atkHeroTable.Values)
            {
                h.Update(deltaTime);
            }
            foreach (ClientLadderHero h in defHeroTable.Values)
            {
                h.Update(deltaTime);
            }

            // A hero's Update can reach MarchEnd and CheckCanFight, which sets bClear mid-loop.
            // Views are deleted and the tables cleared only here, after both foreach loops, so
            // neither dictionary changes while it is being enumerated.
            if (bClear)
            {
                foreach (ClientLadderHero h in atkHeroTable.Values)
                {
                    h.Delete(0.2f);
                }
                foreach (ClientLadderHero h in defHeroTable.Values)
                {
                    h.Delete(0.2f);
                }
                atkHeroTable.Clear();
                defHeroTable.Clear();
            }
        }

        /// <summary>
        /// 请求擂台赛目标玩家列表及自己所在的奖励榜
        /// </summary>
        public void GetLadderTarget()
        {
            gameData.SimpleRequest((int)ReqId.ToplistTarget, 0, 0);
        }

        /// <summary>
        /// 去擂台赛排行榜
        /// </summary>
        public void GetTopList()
        {
            gameData.SimpleRequest((int)ReqId.ToplistHeader, 0, 0);
        }

        /// <summary>
        /// 获取单个擂台赛玩家详细信息
        /// </summary>
        public void GetTargetShowData(int serial)
        {
            gameData.SimpleRequest((int)ReqId.ToplistUserData, serial, 0);
        }

        public void ChallengeTarget(int serial)
        {
            // Clears the fight data held by gameData, not this component's curFightData.
            gameData.curFightData = null;
            gameData.SimpleRequest((int)ReqId.ToplistChallenge, serial, 0);
        }

        public void SimulateFight(long recordSerial)
        {
            // -1 stands for the record received last, as stored in lastRecordId.
            if (recordSerial == -1)
            {
                recordSerial = lastRecordId;
            }
            if (!gameData.playerData.ladderFightRecords.ContainsKey(recordSerial))
            {
                // An unknown serial returns without notifying the view.
                return;            
            }            
            FightRecord rec = gameData.playerData.ladderFightRecords[recordSerial];
            FightData fd = new FightData();

            // The stored random seed and guild skills let the fight be recomputed locally for the
            // replay.
            fd.randomSeed = rec.randSeed;
            fd.atkGuildSkillId = rec.atkGuildSkill;
            fd.defGuildSkillId = rec.defGuildSkill;
            fd.InitLadderFight(rec.atkUD, rec.defUD);
            fd.CreateAtkAndDef();
            fd.CalcFightProgress(0,false);
            // The rebuilt FightData is kept on the record, replacing any earlier one.
            rec.fd = fd;
            atkData = rec.atkUD;
            defData = rec.defUD;
            bIsReplay = true;
            curFightData = rec.fd;
            this.CreateClientHeroes();
            owner.NotifyView("OnFightData", fd);
        }

        public void GetFightData()
        {
            PrintLog("GetFightData " + this.curFightData);
            owner.NotifyView("OnFightData", curFightData);
        }

        private int OnPkgToplistTarget(Packet pk)
        {
            PacketUserList pkg = pk as PacketUserList;

            listTarget = pkg.listUser;
            owner.NotifyView("OnRevTopListTarget", null);
            return -1;
        }

        private int OnPkgToplistHeader(Packet pk)
        {
            PacketUserList pkg = pk as PacketUserList;
            listTopUser = pkg.listUser;
            owner.NotifyView("OnRevTopListHeader", null);
            return -1;
        }

        private int OnPkgToplistTargetShowData(Packet pk)
        {
            PacketUserShowData pkg = pk as PacketUserShowData;
            this.curUserShowData = pkg.showData;
            owner.NotifyView("OnRevTopListTargetShowData", null);
            return -1;
        }

        private int OnPkgLadderFightRecordList(Packet pk)
        {
            PacketRobFightList pkg = (pk as PacketRobFightList);
            gameData.playerData.ladderFightRecords.Add(pkg.record.frSerial, pkg.record);
            // Removes whichever key the collection enumerates first, one at a time, until at most
            // ladderFightRecordMaxCount remain. For example, with a limit of 10, an eleventh
            // record removes one entry.
            while (gameData.playerData.ladderFightRecords.Count > StaticData.ladderFightRecordMaxCount)
            {
                long firstKey = gameData.playerData.ladderFightRecords.First().Key;
                gameData.playerData.ladderFightRecords.Remove(firstKey);
            }
            // Remembered so SimulateFight(-1) can replay this record.
            lastRecordId = pkg.record.frSerial;

            owner.NotifyView("OnRevFightRecord", null);            
            return -1;
        }

        /// <summary>
        /// 收到具体的战斗流程包
        /// </summary>
        private int OnPkgLadderFightNodes(Packet pk)
        {
            PacketFightData pkg = pk as PacketFightData;
            curFightData = pkg.fightData;
            gameData.playerData.CalcHeroTeam();            
            // InitLadderFight pairs the player's data with ladderOtherData, which only
            // OnPkgToplistChallengeUserData fills, so that packet has to arrive first.
            curFightData.InitLadderFight(gameData.playerData, this.ladderOtherData);
            curFightData.CreateAtkAndDef();
            curFightData.CalcFightProgress(0, false);
            StartLadderFight();
            owner.NotifyView("OnFightData",curFightData);
            return -1;
        }

        private int OnPkgLadderFightHeroExp(Packet pk)
        {
            PacketLadderHeroExp pkg = pk as PacketLadderHeroExp;
            // Stored only; no view notification is sent.
            heroLevelExp = pkg.heroExp;
            expValue = pkg.expValue;
            return -1;
        }

        private int OnPkgToplistChallengeUserData(Packet pk)
        {
            PacketPlayerData pkg = pk as PacketPlayerData;
            // Only stored; the fight starts when LadderFightNodes arrives.
            ladderOtherData = pkg.ud;
            return -1;
        }

        private void StartLadderFight()
        {
            // In a live challenge the local player is the attacker; replays take both sides from
            // the record.
            atkData = gameData.playerData;
            defData = this.ladderOtherData;
            bIsReplay = false;
            CreateClientHeroes();
            owner.NotifyView("OnStartLadderFight", null);
        }

        /// <summary>
        /// Each hero's march end calls CheckCanFight, which waits for the last one.
        /// </summary>
        public void StartMarch()
        {
            foreach (ClientLadderHero h in atkHeroTable.Values)
            {
                h.StartMarch();
            }
            foreach (ClientLadderHero h in defHeroTable.Values)
            {
                h.StartMarch();
            }
        }
    }
}

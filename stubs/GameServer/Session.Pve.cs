// Stand-in for the game server: stage fights and sweep, map star awards, world boss and far expedition (see Program.cs).
using System;
using System.Linq;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        /// Today's world boss and its damage records, shared by every player.
        static WorldBoss worldBoss;
        /// Far fights are fought on this stage's road; the monsters come from the player's far data.
        const int farStage = 1001;

        /// The fight sent last: its seed and type, and its stage.
        FightData fight;
        int fightStage;

        partial void InitPve()
        {
            conn.AddPacketHandler((int)PIDC2S.RequestPveFight, OnRequestPveFight);
            conn.AddPacketHandler((int)PIDC2S.PveDone, OnPveDone);
            conn.AddPacketHandler((int)PIDC2S.Sweep, OnSweep);
            conn.AddPacketHandler((int)PIDC2S.GetMapAward, OnGetMapAward);
            requests[(int)ReqId.FarFight] = OnFarFight;
        }

        int OnRequestPveFight(Packet pk)
        {
            int stageId = ((PacketReqPVEFight)pk).mapId;
            if (!StageInfo.table.ContainsKey(stageId))
                SendResult((int)ProtocolId.ErrorResult, (int)ErrCode.StageNotOpen, "no stage " + stageId);
            else
                StartFight(stageId, WorldBoss.bossTable.ContainsValue(stageId) ? FightType.WORLDBOSS : FightType.PVE);
            return 0;
        }

        void StartFight(int stageId, FightType type)
        {
            fight = new FightData();
            fight.type = type;
            fightStage = stageId;
            // A stage's interaction events are drawn for the fight, as the server does.
            if (type == FightType.PVE) fight.RandomInterActSkill(stageId, ud);
            PacketFightBegin fb = Create<PacketFightBegin>((int)PIDS2C.PveFightBegin);
            fb.stageId = stageId;
            Send(fb);
            PacketFightData fd = Create<PacketFightData>((int)PIDS2C.PveFightNodes);
            fd.fightData = fight;
            Send(fd);
        }

        /// The fight sent last, set up as the client sets it up and calculated to its result with
        /// the client's casts.
        FightData CalcFight(PacketPVEDone casts)
        {
            FightData fd = new FightData();
            fd.randomSeed = fight.randomSeed;
            fd.interactSkillID = fight.interactSkillID;
            ud.CalcHeroTeam();
            if (fight.type == FightType.FAR)
                fd.InitFarFight(fightStage, ud);
            else
                fd.InitPVEFight(fightStage, ud);
            fd.type = fight.type;
            fd.CreateAtkAndDef();
            PlayWithCasts(fd, casts);
            return fd;
        }

        /// Steps a fight to its end with the client's casts in its queues, each taken at the
        /// heartbeat the client cast it for.
        static void PlayWithCasts(FightData fd, PacketPVEDone casts)
        {
            fd.queueLegionSkill = casts.skillList;
            fd.queueGemSkill = casts.gemSkillList;
            fd.queueHeroSkill = casts.heroSkillList;
            while (!fd.fc.bResult)
                fd.DynamicHeartBeat();
        }

        int OnPveDone(Packet pk)
        {
            if (fight == null) return 0;
            PacketPVEDone req = (PacketPVEDone)pk;
            FightData fd = CalcFight(req);
            fight = null;
            if (fd.type == FightType.WORLDBOSS)
            {
                if (worldBoss == null)
                {
                    worldBoss = new WorldBoss();
                    worldBoss.Init(DateTime.Now.DayOfYear, DateTime.Now);
                }
                WBChallengerData wb = new WBChallengerData { usd = new UserShortData(), team = new TeamSnapshot(), damage = fd.atkTotalDmg };
                wb.usd.Copy(ud);
                worldBoss.AddNewData(wb, true);
                PacketFightResultWorldBoss fr = Create<PacketFightResultWorldBoss>((int)PIDS2C.FightResultWorldBoss);
                fr.currentDmg = fd.atkTotalDmg;
                fr.myRankMax = worldBoss.GetRankPercentMax(ud.serial);
                fr.myRankTotal = worldBoss.GetRankPercentTotal(ud.serial);
                fr.myDmgMax = worldBoss.GetDmgMax(ud.serial);
                fr.myDmgTotal = worldBoss.GetDmgTotal(ud.serial);
                Send(fr);
                return 0;
            }
            if (fd.type == FightType.FAR)
            {
                if (fd.finalWin)
                {
                    ud.farData.curStageId++;
                    for (int i = 0; i < ud.farData.monsterHp.Length; i++) ud.farData.monsterHp[i] = CONST.TEN_THOUSAND;
                    PacketFarAward fa = Create<PacketFarAward>((int)PIDS2C.FarAwardData);
                    fa.award = FarAwardInfo.GetFarAward(ud.farData.curStageId, ud.level);
                    Send(fa);
                }
                SendFarData(false);
                return 0;
            }
            StageInfo si = StageInfo.table[fightStage];
            PacketStageComplete sc = Create<PacketStageComplete>((int)PIDS2C.StageComplete);
            sc.stageId = fightStage;
            sc.win = fd.finalWin;
            if (fd.finalWin)
            {
                sc.star = req.nClientStars;
                sc.award.gold = si.rewardGold;
                sc.award.exp = si.rewardExp;
            }
            Send(sc);
            if (!fd.finalWin) return 0;
            StageData sd;
            if (!ud.stages.TryGetValue(fightStage, out sd))
                ud.stages[fightStage] = sd = new StageData { stageId = fightStage };
            sd.stars = Math.Max(sd.stars, req.nClientStars);
            sd.times++;
            PacketStageData ps = Create<PacketStageData>((int)PIDS2C.RefreshDungeonTimes);
            ps.stage = sd;
            Send(ps);
            return 0;
        }

        /// Sweep: num1 the stage, num2 how many times; each time gives the stage's reward.
        int OnSweep(Packet pk)
        {
            Packet2Int req = (Packet2Int)pk;
            if (!StageInfo.table.ContainsKey(req.num1))
            {
                SendResult((int)ProtocolId.ErrorResult, (int)ErrCode.StageNotOpen, "no stage " + req.num1);
                return 0;
            }
            StageInfo si = StageInfo.table[req.num1];
            PacketSweepResult sr = Create<PacketSweepResult>((int)PIDS2C.SweepResult);
            sr.stageId = req.num1;
            for (int i = 0; i < req.num2; i++)
                sr.results.Add(new PVEAwards { gold = si.rewardGold, exp = si.rewardExp });
            Send(sr);
            return 0;
        }

        /// Opens box num2 (0..2) of map num1 when the player's stars on that map reach it.
        int OnGetMapAward(Packet pk)
        {
            Packet2Int req = (Packet2Int)pk;
            if (ud.GetMapAwardBoxShowState(req.num1, req.num2) != 1)
            {
                SendResult((int)ProtocolId.ErrorResult, (int)ErrCode.InvalidReq, "map award not ready");
                return 0;
            }
            MapAwardState mas;
            if (!ud.mapAwardState.TryGetValue(req.num1, out mas))
                ud.mapAwardState[req.num1] = mas = new MapAwardState { mapId = req.num1 };
            mas.boxState[req.num2] = 1;
            Send2Int((int)PIDS2C.MapAwardState, req.num1, req.num2);
            PacketItemList il = Create<PacketItemList>((int)PIDS2C.MapAwardBoxRes);
            il.items = ItemBoxInfo.table[MapInfo.table[req.num1].starAward[req.num2]].items;
            Send(il);
            return 0;
        }

        /// A far fight: the far data with its monsters (a new expedition the first time), then the fight.
        void OnFarFight(SimpleRequest sr)
        {
            if (ud.farData.monsterHp.All(hp => hp == 0))
                ud.farData.Init(true);
            ud.farData.InitMonsters();
            SendFarData(true);
            StartFight(farStage, FightType.FAR);
        }

        void SendFarData(bool calMonster)
        {
            PacketFarData fd = Create<PacketFarData>((int)PIDS2C.FarData);
            fd.ufd = ud.farData;
            fd.bCalMonster = calMonster;
            Send(fd);
        }
    }
}

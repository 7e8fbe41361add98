/*
 * Runs the client side of real-time PvP. Server packets for this mode are stored in public fields
 * and announced to the view by NotifyView names. A live fight starts when RTPVPFightStart builds
 * curFightData; each later RTPVPFightNode is appended to it and, for refresh and buff nodes,
 * applied to the matching entity. SimulateFight instead rebuilds a stored record into curFightData
 * and sets bIsReplay. The heartbeat timer advances curFightData only while both bIsReplay and
 * clientReady are true. Outgoing requests are sent through GameClient.instance.netConn.
 */
using System.Collections.Generic;
using mmo;
using mmo.Client;
using FenvaLia;
using System.Linq;

namespace SelteRenClient
{
    // 客户端与战斗相关的管理组件
    public class ClientRealTimePvpFight : ClientComponent
    {
        public GameData gameData;

        public FightData curFightData;

        public UserShortData atkData = null;
        public UserShortData defData = null;
        public List<int> freeHeroId = null;
        public List<HeroData> atkHeroes = null;
        public List<HeroData> defHeroes = null;

        /// <summary>
        /// Set to false only in OnLeave here; together with bIsReplay it gates the heartbeat.
        /// </summary>
        public bool clientReady = false; // 客户端播放状况
        public bool bIsReplay = false; // 是否回放
        /// <summary>
        /// True when the local user's generated unique ID equals the attacker's; decided at fight
        /// start or when a replay is prepared.
        /// </summary>
        public bool bIsAttacker = false;
        /// <summary>
        /// Taken from valueOfList of the match-target packet.
        /// </summary>
        private int matchLimitTime = 0;

        // 反馈情况
        public int result;
        /// <summary>
        /// Filled only by SimulateFight, from the record's rankchange; result above is also set
        /// only there.
        /// </summary>
        public int winReason = 0;

        public override void OnAttach()
        {
            gameData = owner.dataComponent as GameData;

            owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPFightStart, OnPkgRTPVPFightStart);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPFightNode, OnPkgRTPVPFightNode);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPFightAbort, OnPkgRTPVPFightAbort);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPFightResult, OnPkgRTPVPFightResult);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPMatchTarget, OnPkgRTPVPMatchTarget);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPMatchSignUpResponse, OnPkgSignUpResponse);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPMatchFreeHero, OnPkgFreeHeroes);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPMatchHeroes, OnPkgMatchHeroes);
            owner.netConn.AddPacketHandler((int)PIDS2C.RTPVPFightList, OnPkgRTPvPFightRecordList);
            // Registered with period 100, a tenth of the 1000 that HomeComponent uses for its
            // once-a-second timer.
            owner.timerMgr.AddTimer(100, OnHeartBeat);
        }

        private void OnDisconnect(int eventId)
        {
        }

        /// <summary>
        /// Clearing both flags stops OnHeartBeat from stepping a replay; curFightData itself is
        /// kept.
        /// </summary>
        public void OnLeave()
        {
            bIsReplay = false;
            clientReady = false;
        }

        private void OnHeartBeat(int timerId)
        {
            // Both flags are needed: live fights advance through incoming nodes, while replays
            // advance only through this heartbeat once clientReady is set.
            if (clientReady && bIsReplay)
            {
                curFightData.DynamicHeartBeatPVP();
            }
        }

        private int OnPkgSignUpResponse(Packet pk)
        {
            PacketSimple aor = (PacketSimple)pk;
            // Only num 0 raises RTPVPSignUpOK; any other value is accepted silently and still
            // returns ErrCode.OK.
            if (aor.num == 0)
            {
                owner.NotifyView("RTPVPSignUpOK", null);
            }
            return (int)ErrCode.OK;
        }

        private int OnPkgFreeHeroes(Packet pk)
        {
            PacketRTPvPFreeHero fer = (PacketRTPvPFreeHero)pk;
            // The packet's list replaces the previous one rather than being merged with it.
            freeHeroId = fer.heroid;
            owner.NotifyView("ShowRTPvPPanel", null);
            return (int)ErrCode.OK;
        }

        private int OnPkgMatchHeroes(Packet pk)
        {
            PacketRTPvPHeroes fer = (PacketRTPvPHeroes)pk;
            atkData = fer.atk;
            defData = fer.def;

            atkHeroes = fer.atkHeroes;
            defHeroes = fer.defHeroes;

            owner.NotifyView("ShowMatchHeroes", null);
            return (int)ErrCode.OK;
        }

        private int OnPkgRTPVPFightStart(Packet pk)
        {
            PacketRTPVPFightStart prf = (PacketRTPVPFightStart)pk;

            // A fresh FightData is made for each start; the order Init, CreateAtkAndDef, then
            // CalcFightProgress(0, false) matches SimulateFight and ShowBattleComponent.
            curFightData = new FightData();
            curFightData.InitRTPVPFight(prf.atkUser, prf.defUser);
            curFightData.CreateAtkAndDef();
            curFightData.CalcFightProgress(0, false);

            // Comparing generated unique IDs, not object references, decides which side the local
            // player is on.
            if (prf.atkUser.GenerateUniqueID() == UserData.instance.GenerateUniqueID())
            {
                bIsAttacker = true;
            }
            else
            {
                bIsAttacker = false;
            }

            owner.NotifyView("RTPVPFightStart", null);
            return (int)ErrCode.OK;
        }

        /// <summary>
        /// 客户端自主战斗，推动节点到另一个节点
        /// </summary>
        /// <returns></returns>
        private int OnPkgRTPVPFightNode(Packet pk)
        {
            // curFightData must already exist from RTPVPFightStart before any node packet arrives.
            PacketRTPVPFightNode fn = (PacketRTPVPFightNode)pk;

            if (fn.node.nodeId != (int)FightNodeType.CreateRole) // 战斗准备节点单独添加，不处理这里，这里尤其排斥战斗准备节点，因为FightData的构造函数处理这个节点
            {
                curFightData.AddNode(fn.node);
            }

            // 节点10刷新角色血蓝
            if (fn.node.nodeId == (int)FightNodeType.RefreshProperty)
            {
                FightNodeRefresh nd = fn.node as FightNodeRefresh;

                FightEntity fe = null;
                // Defenders are checked after attackers, so a runtimeId present on both sides
                // resolves to the defender; an ID on neither side leaves the node stored but no
                // entity changed.
                if (curFightData.fc.attackers.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.attackers[nd.runtimeId];
                }
                if (curFightData.fc.defenders.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.defenders[nd.runtimeId];
                }

                if (fe != null)
                {
                    fe.hp = nd.hp;
                    fe.mp = nd.mp;
                    // The node's tick becomes the entity's action interval.
                    fe.actInterval = nd.tick;
                }
            }

            // 节点8给角色添加BUFF
            if (fn.node.nodeId == (int)FightNodeType.AddBuff)
            {
                FightNodeAddBuff nd = fn.node as FightNodeAddBuff;

                FightEntity fe = null;
                // The same two-step lookup as above, where the defender wins when both sides hold
                // the ID.
                if (curFightData.fc.attackers.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.attackers[nd.runtimeId];
                }
                if (curFightData.fc.defenders.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.defenders[nd.runtimeId];
                }

                if (fe != null)
                {
                    // The entity itself is passed as the third argument, along with false and 0.
                    fe.AddBuff(nd.buffId, nd.buffType, fe, false, 0);
                }
            }

            // 节点9给角色移除BUFF
            if (fn.node.nodeId == (int)FightNodeType.DelBuff)
            {
                FightNodeDelBuff nd = fn.node as FightNodeDelBuff;

                FightEntity fe = null;
                if (curFightData.fc.attackers.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.attackers[nd.runtimeId];
                }
                if (curFightData.fc.defenders.ContainsKey(nd.runtimeId))
                {
                    fe = curFightData.fc.defenders[nd.runtimeId];
                }

                if (fe != null)
                {
                    // Removal is by buff ID alone.
                    fe.DeleteBuff(nd.buffId);
                }
            }
            return (int)ErrCode.OK;
        }

        private int OnPkgRTPVPFightAbort(Packet pk)
        {
            PrintLog("OnPkgRTPVPFightAbort");
            owner.NotifyView("RTPVPFightAbort", null);
            return (int)ErrCode.OK;
        }

        private int OnPkgRTPVPFightResult(Packet pk)
        {
            // The two-int packet goes to the view unchanged; the result and winReason fields are
            // not touched here.
            Packet2Int fr = (Packet2Int)pk;
            owner.NotifyView("RTPVPFightResult", fr);
            return (int)ErrCode.OK;
        }

        private int OnPkgRTPVPMatchTarget(Packet pk)
        {
            PacketUserShortData fr = (PacketUserShortData)pk;
            // The limit time is read from valueOfList, and the whole short data is then passed on
            // to the view.
            matchLimitTime = fr.shortdata.valueOfList;
            owner.NotifyView("OnPkgRTPVPMatchTarget", fr.shortdata);
            return (int)ErrCode.OK;
        }

        private int OnPkgRTPvPFightRecordList(Packet pk)
        {
            PacketRobFightList pr = (PacketRobFightList)pk;
            // Records are keyed by frSerial, the same key that SimulateFight looks up.
            gameData.playerData.rtpvpFightRecords.Add(pr.record.frSerial, pr.record);

            // Trims from the front: the first key in the collection's enumeration order is dropped
            // until Count is at most StaticData.rtpvpFightRecordMaxCount; with a limit of 20 and
            // 21 stored, one pass removes one record.
            while (gameData.playerData.rtpvpFightRecords.Count > StaticData.rtpvpFightRecordMaxCount)
            {
                long serial = gameData.playerData.rtpvpFightRecords.First().Key;
                gameData.playerData.rtpvpFightRecords.Remove(serial);
            }

            owner.NotifyView("OnRevFightRecord", null);

            return (int)ErrCode.OK;
        }

        // 请求获取空闲武将信息
        public void GetFreeHero()
        {
            // The request senders build packets by ID and send them through the GameClient
            // singleton's connection rather than owner; none waits for a reply, which arrives
            // through the handlers registered in OnAttach.
            PacketSimple fr = Packet.CreateById((int)PIDC2S.RTPvPGetFreeHero) as PacketSimple;
            GameClient.instance.netConn.SendPacket(fr);
        }

        // 请求释放技能
        public void CastHeroSkill(int runtimeId)
        {
            PacketSimple fr = Packet.CreateById((int)PIDC2S.CastHeroSkill) as PacketSimple;
            // The runtime ID is carried in num.
            fr.num = runtimeId;
            GameClient.instance.netConn.SendPacket(fr);
        }

        // 报名
        public void SignUp()
        {
            PacketSimple fr = Packet.CreateById((int)PIDC2S.RTPvPSignUp) as PacketSimple;
            GameClient.instance.netConn.SendPacket(fr);
        }

        // 取消报名
        public void Cancel()
        {
            PacketSimple fr = Packet.CreateById((int)PIDC2S.RTPvPCancel) as PacketSimple;
            GameClient.instance.netConn.SendPacket(fr);
        }

        // 准备
        public void Ready()
        {
            PacketSimple fr = Packet.CreateById((int)PIDC2S.RTPvPReady) as PacketSimple;
            GameClient.instance.netConn.SendPacket(fr);
        }

        // 回放战报
        public void SimulateFight(long recordSerial)
        {
            // An unknown serial is ignored and leaves all replay state unchanged.
            if (!gameData.playerData.rtpvpFightRecords.ContainsKey(recordSerial))
            {
                return;
            }

            FightRecord record = gameData.playerData.rtpvpFightRecords[recordSerial];
            // Each replay builds a new FightData onto the record, replacing any FightData from an
            // earlier replay.
            record.fd = new FightData();

            // The record's seed and guild skill IDs are set before the fight is built and
            // progressed, so the recomputation runs on the recorded inputs.
            record.fd.randomSeed = record.randSeed;
            record.fd.atkGuildSkillId = record.atkGuildSkill;
            record.fd.defGuildSkillId = record.defGuildSkill;

            record.fd.InitRTPVPFight(record.atkUD, record.defUD);
            record.fd.CreateAtkAndDef();
            record.fd.CalcFightProgress(0, false);
            // The recorded hero-skill queue is attached only after CalcFightProgress(0, false).
            record.fd.queueHeroSkill = record.heroskill;

            // Flips the stored result: 0 gives 1 and 1 gives 0.
            result = 1 - record.result;
            winReason = record.rankchange;

            if (UserData.instance.GenerateUniqueID() == record.atkUD.GenerateUniqueID())
            {
                bIsAttacker = true;
            }
            else
            {
                bIsAttacker = false;
            }

            // Copies go into new UserShortData objects instead of sharing the record's objects.
            atkData = new UserShortData();
            atkData.Copy(record.atkUD);
            defData = new UserShortData();
            defData.Copy(record.defUD);

            // Team index 0 of each recorded user supplies the displayed heroes.
            atkHeroes = record.atkUD.GetTeam(0);
            defHeroes = record.defUD.GetTeam(0);

            // curFightData is set last, so the heartbeat starts stepping this fight once
            // clientReady is also true.
            bIsReplay = true;
            curFightData = record.fd;
        }
    }
}

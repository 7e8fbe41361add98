// Stand-in for the game server: fights against players - rob and duel, ladder, real-time PvP (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        /// Serial of the player made from the player file when no other player is connected
        /// (below 1000000, the serials UserData.IsRobotSerial calls robots).
        const int robotSerial = 100;
        static Dictionary<int, UserData> filePlayers = new Dictionary<int, UserData>();
        static Random rand = new Random();
        static long nextRecord;

        UserData robTarget;   // the other side of the last rob or duel
        int robSeed;
        UserData rtTarget;    // the matched real-time PvP opponent
        FightData rtFight;
        System.Threading.Timer rtTimer;

        partial void InitPvp()
        {
            conn.AddPacketHandler((int)PIDC2S.RequestRob, pk => { RobOrDuel(((PacketSimple)pk).num, PIDS2C.OtherHomeData, PIDS2C.RobFightNodes); return 0; });
            conn.AddPacketHandler((int)PIDC2S.RobDone, OnRobDone);
            // GM command "duel [serial]": the server pushes a duel, which no client request starts.
            conn.AddPacketHandler((int)PIDC2S.GMCommand, pk =>
            {
                string[] w = ((PacketResult)pk).resMsg.Split(' ');
                if (w[0] == "duel") RobOrDuel(w.Length > 1 ? int.Parse(w[1]) : 0, PIDS2C.DuelUserData, PIDS2C.DuelFightNodes);
                return 0;
            });
            requests[(int)ReqId.GetRobTopListHeader] = sr =>
            {
                PacketRobTopList tl = Create<PacketRobTopList>((int)PIDS2C.RobToplistHeader);
                tl.listUser = Everyone().Select((u, i) => u.GetRobShowData(i + 1)).ToList();
                Send(tl);
            };
            requests[(int)ReqId.GetRobTopListDetail] = sr =>
            {
                PacketRobTopListDetail td = Create<PacketRobTopListDetail>((int)PIDS2C.RobToplistDetail);
                td.target = Team(FindPlayer(sr.requestParam)).GetRobShowData(0);
                Send(td);
            };
            requests[(int)ReqId.ToplistTarget] = sr => SendLadderList(PIDS2C.ToplistTarget, Others());
            requests[(int)ReqId.ToplistHeader] = sr => SendLadderList(PIDS2C.ToplistHeader, Everyone());
            requests[(int)ReqId.ToplistUserData] = sr =>
            {
                PacketUserShowData sd = Create<PacketUserShowData>((int)PIDS2C.ToplistTargetShowData);
                sd.showData = Team(FindPlayer(sr.requestParam)).GetLadderShowData();
                Send(sd);
            };
            requests[(int)ReqId.ToplistChallenge] = OnLadderChallenge;
            conn.AddPacketHandler((int)PIDC2S.RTPvPGetFreeHero, pk =>
            {
                PacketRTPvPFreeHero fh = Create<PacketRTPvPFreeHero>((int)PIDS2C.RTPVPMatchFreeHero);
                fh.heroid = RTPvPMatchFreeHeroConfig.GetFreeHeroInfo();
                Send(fh);
                return 0;
            });
            conn.AddPacketHandler((int)PIDC2S.RTPvPSignUp, OnRTPvPSignUp);
            conn.AddPacketHandler((int)PIDC2S.RTPvPCancel, pk =>
            {
                if (rtTarget != null && rtFight == null) SendSimple((int)PIDS2C.RTPVPFightAbort, 0);
                rtTarget = null;
                return 0;
            });
            conn.AddPacketHandler((int)PIDC2S.RTPvPReady, OnRTPvPReady);
            conn.AddPacketHandler((int)PIDC2S.CastHeroSkill, pk =>
            {
                lock (this) if (rtFight != null) rtFight.UserCastHeroActiveSkill(((PacketSimple)pk).num);
                return 0;
            });
        }

        /// The player of that serial: a connected one, else one made from the player file.
        static UserData FindPlayer(int serial)
        {
            Session s = Find(serial);
            if (s != null) return s.ud;
            lock (filePlayers)
            {
                if (!filePlayers.ContainsKey(serial))
                    filePlayers[serial] = LoadPlayer(Program.playerFile, "robot" + serial, serial);
                return filePlayers[serial];
            }
        }

        /// The other connected players and the players made from the player file (at least one).
        List<UserData> Others()
        {
            List<UserData> list;
            lock (Program.sessions) list = Program.sessions.Where(s => s != this && s.ud != null).Select(s => s.ud).ToList();
            FindPlayer(robotSerial);
            lock (filePlayers) list.AddRange(filePlayers.Values);
            return list;
        }

        List<UserData> Everyone()
        {
            return new[] { ud }.Concat(Others()).Select(Team).ToList();
        }

        /// heroInTeam from the heroes' positions, which the show data reads.
        static UserData Team(UserData u)
        {
            u.CalcHeroTeam();
            return u;
        }

        /// A fight of the client's kind calculated to its result from the seed, as the client replays it.
        static FightData Fight(FightType type, int seed, UserData atk, UserData def)
        {
            FightData fd = new FightData();
            fd.randomSeed = seed;
            if (type == FightType.ROB) fd.InitRobFight(atk, def);
            else fd.InitLadderFight(atk, def);
            fd.CreateAtkAndDef();
            fd.CalcFightProgress(0, true);
            return fd;
        }

        void SendFightNodes(PIDS2C id, FightType type, int seed)
        {
            PacketFightData pf = Create<PacketFightData>((int)id);
            pf.fightData.randomSeed = seed;
            pf.fightData.type = type;
            Send(pf);
        }

        void SendRecord(PIDS2C id, FightData fd, UserData atk, UserData def, int fame)
        {
            PacketRobFightList rl = Create<PacketRobFightList>((int)id);
            rl.record = new FightRecord();
            rl.record.Init(Interlocked.Increment(ref nextRecord), fd, atk, def, fame, 0, 0);
            Send(rl);
        }

        /// A rob (target serial, 0 for a random one; a revenge names the attacker) or a duel: the
        /// other player, then the fight nodes.
        void RobOrDuel(int serial, PIDS2C playerDataId, PIDS2C nodesId)
        {
            List<UserData> others = Others();
            robTarget = serial != 0 ? FindPlayer(serial) : others[rand.Next(others.Count)];
            robSeed = rand.Next(1, int.MaxValue);
            PacketPlayerData pd = Create<PacketPlayerData>((int)playerDataId);
            pd.ud = robTarget;
            Send(pd);
            SendFightNodes(nodesId, FightType.ROB, robSeed);
        }

        /// The rob's result, calculated as the fight nodes sent; the record goes to both sides.
        int OnRobDone(Packet pk)
        {
            if (robTarget == null) return 0;
            FightData fd = Fight(FightType.ROB, robSeed, ud, robTarget);
            PacketRobComplete rc = Create<PacketRobComplete>((int)PIDS2C.RobComplete);
            rc.win = fd.finalWin;
            rc.star = fd.finalWin ? fd.star : 0;
            rc.fame = fd.finalWin ? FameFunction.CalRobFame(ud.fame, robTarget.fame, robTarget.level) : 0;
            rc.defName = robTarget.name;
            Send(rc);
            SendRecord(PIDS2C.RobFightList, fd, ud, robTarget, rc.fame);
            lock (Program.sessions)
                foreach (Session s in Program.sessions)
                    if (s != this && s.ud == robTarget) s.SendRecord(PIDS2C.RobFightList, fd, ud, robTarget, rc.fame);
            robTarget = null;
            return 0;
        }

        void SendLadderList(PIDS2C id, List<UserData> players)
        {
            PacketUserList ul = Create<PacketUserList>((int)id);
            ul.listUser = players.Select(u => (UserLadderBriefData)Team(u).GetLadderShowData()).ToList();
            Send(ul);
        }

        /// The challenged player and the fight nodes, then the fight's record.
        void OnLadderChallenge(SimpleRequest sr)
        {
            UserData target = FindPlayer(sr.requestParam);
            PacketPlayerData pd = Create<PacketPlayerData>((int)PIDS2C.ToplistChallenge);
            pd.ud = target;
            Send(pd);
            int seed = rand.Next(1, int.MaxValue);
            SendFightNodes(PIDS2C.LadderFightNodes, FightType.LADDER, seed);
            SendRecord(PIDS2C.LadderFightList, Fight(FightType.LADDER, seed, ud, target), ud, target, 0);
            // The team that fought, its levels and exp: the shared rules give the ladder no exp.
            PacketLadderHeroExp he = Create<PacketLadderHeroExp>((int)PIDS2C.LadderFightHeroExp);
            foreach (HeroData hd in ud.GetTeam((int)TeamIdx.Attack))
                he.heroExp.Add(new HeroLevelExp { heroId = hd.heroId, oldLevel = hd.level, oldExp = hd.exp, newLevel = hd.level, newExp = hd.exp });
            Send(he);
        }

        /// Signed up: matched at once with another player (the one made from the player file).
        int OnRTPvPSignUp(Packet pk)
        {
            SendSimple((int)PIDS2C.RTPVPMatchSignUpResponse, 0);
            rtTarget = Team(FindPlayer(robotSerial));
            Team(ud);
            PacketUserShortData mt = Create<PacketUserShortData>((int)PIDS2C.RTPVPMatchTarget);
            mt.shortdata.Copy(rtTarget);
            Send(mt);
            PacketRTPvPHeroes mh = Create<PacketRTPvPHeroes>((int)PIDS2C.RTPVPMatchHeroes);
            mh.atk.Copy(ud);
            mh.def.Copy(rtTarget);
            mh.atkHeroes = ud.GetTeam((int)TeamIdx.Attack);
            mh.defHeroes = rtTarget.GetTeam((int)TeamIdx.Attack);
            Send(mh);
            return 0;
        }

        /// Ready (the other side always is): the fight starts and runs on the server, which sends
        /// its nodes as they are made and the result at the end.
        int OnRTPvPReady(Packet pk)
        {
            if (rtTarget == null || rtFight != null) return 0;
            PacketRTPVPFightStart fs = Create<PacketRTPVPFightStart>((int)PIDS2C.RTPVPFightStart);
            fs.atkUser = ud;
            fs.defUser = rtTarget;
            Send(fs);
            lock (this)
            {
                rtFight = new FightData();
                rtFight.randomSeed = rand.Next(1, int.MaxValue);
                rtFight.InitRTPVPFight(ud, rtTarget);
                rtFight.CreateAtkAndDef();
                rtFight.CalcFightProgress(0, false);
                // The client makes these opening nodes itself on FightStart.
                rtFight.nodeQueue.Clear();
                rtTimer = new System.Threading.Timer(OnRTPvPBeat, null, 20, 20);
            }
            return 0;
        }

        void OnRTPvPBeat(object state)
        {
            lock (this)
            {
                if (rtFight == null) return;
                for (int i = 0; i < 2 && !rtFight.fc.bResult; i++) rtFight.DynamicHeartBeatPVP();
                foreach (FightNode node in rtFight.nodeQueue)
                {
                    PacketRTPVPFightNode fn = Create<PacketRTPVPFightNode>((int)PIDS2C.RTPVPFightNode);
                    fn.node = node;
                    Send(fn);
                }
                rtFight.nodeQueue.Clear();
                if (!rtFight.fc.bResult) return;
                rtTimer.Dispose();
                Send2Int((int)PIDS2C.RTPVPFightResult, rtFight.finalWin ? 1 : 0, 0);
                SendRecord(PIDS2C.RTPVPFightList, rtFight, ud, rtTarget, 0);
                rtFight = null;
                rtTarget = null;
            }
        }
    }
}

// The console host's part of the engine's fight scene: it plays a fight that reaches the view.
using System.Collections.Generic;
using System.Linq;
using FenvaLia;
using SelteRenClient;

namespace ConsoleHost
{
    public static class FightScene
    {
        public static void OnView(string method, object param)
        {
            PvpView(method, param);
            if (method != "OnFightData") return;
            FightData fd = (FightData)param;
            // Each kind of fight is played and its end reported the way its component expects.
            switch (fd.type)
            {
                case FightType.PVE:
                case FightType.FAR:
                case FightType.WORLDBOSS:
                case FightType.GUILD:
                    Play(fd);
                    GameData.instance.PveDone(GameData.instance.curStageId, fd);
                    break;
            }
        }

        /// Casts typed as "cast hero <runtimeId>", "cast legion <skillId>", "cast gem <id>" or
        /// "cast interact": the scene's skill buttons, pressed in the next PvE, far, world boss or
        /// guild fight.
        static readonly List<string[]> casts = new List<string[]>();

        public static void Keep(string line)
        {
            string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (words[1] != "interact") int.Parse(words[2]);
            lock (casts) casts.Add(words);
        }

        static bool Cast(FightData fd, string[] c)
        {
            switch (c[1])
            {
                case "hero": return fd.UserCastHeroActiveSkill(int.Parse(c[2]));
                case "legion": return fd.UserCastLegionSkill(int.Parse(c[2]));
                case "gem": return fd.UserCastGemSkill(true, int.Parse(c[2]));
                case "interact": return fd.UserCastInterActSkill();
            }
            return false;
        }

        /// Steps the fight with DynamicHeartBeat to its end, as the engine's scene does once a
        /// frame, and prints its result. A kept cast is tried at each fight beat until the fight
        /// takes it.
        public static void Play(FightData fd)
        {
            List<string[]> pending;
            lock (casts) { pending = new List<string[]>(casts); casts.Clear(); }
            while (!fd.fc.bResult)
            {
                if (fd.fc.dynamicStepType == HEARTBEATTYPE.HBFight)
                    foreach (string[] c in pending.ToArray())
                        if (Cast(fd, c))
                        {
                            Program.Print("Cast", string.Join(" ", c.Skip(1)) + " beat=" + fd.FetchHeartBeat());
                            pending.Remove(c);
                        }
                fd.DynamicHeartBeat();
            }
            foreach (string[] c in pending)
                Program.Print("Cast", string.Join(" ", c.Skip(1)) + " refused");
            Program.Print("FightResult", (fd.finalWin ? "win" : "lose") + " stars=" + (fd.finalWin ? fd.star : 0));
        }

        static int frameTimer;
        static FightData pvpFight;   // the rob, duel, ladder or show fight whose heroes march in
        static bool robDone;         // a live rob reports its end with GameData.RobDone

        /// Rob, duel, ladder and show fights: once the scene is up the fight heroes march in (the
        /// component's StartMarch, then clientReady), and "FightEnable" plays the fight.
        static void PvpView(string method, object param)
        {
            GameClient c = GameClient.instance;
            RobComponent rob = (RobComponent)c.FindComponent("RobComponent");
            LadderFightComponent ladder = (LadderFightComponent)c.FindComponent("LadderFightComponent");
            FightData fd = param as FightData;
            if (method == "OnUserDataOK" && frameTimer == 0)
                frameTimer = c.timerMgr.AddTimer(50, id => Frame());
            else if (method == "RobFightBegin" || method == "DuelFightBegin" || fd != null && fd.type == FightType.ROB)
            {
                rob.StartMarch();
                rob.clientReady = true;
                pvpFight = rob.curFightData;
                robDone = method == "RobFightBegin";
            }
            else if (fd != null && fd.type == FightType.LADDER)
            {
                ladder.StartMarch();
                ladder.clientReady = true;
                pvpFight = fd;
                robDone = false;
            }
            else if (method == "FightEnable" && pvpFight != null)
            {
                fd = pvpFight;
                pvpFight = null;
                PlayPvp(fd);
                if (robDone)
                    GameData.instance.RobDone(fd.finalWin ? 1 : 0);
            }
        }

        /// What the scene looks at each frame: a show battle and a real-time PvP replay send no
        /// view call, so the scene watches the component's fight.
        public static void Frame()
        {
            GameClient c = GameClient.instance;
            ShowBattleComponent show = (ShowBattleComponent)c.FindComponent("ShowBattleComponent");
            ClientRealTimePvpFight rt = (ClientRealTimePvpFight)c.FindComponent("ClientRealTimePvpFight");
            if (show.curFightData != null && !show.clientReady)
            {
                show.StartMarch();
                show.clientReady = true;
                pvpFight = show.curFightData;
                robDone = false;
            }
            // The replay is stepped by the component's own timer once clientReady is set.
            if (rt.bIsReplay && !rt.clientReady)
                rt.clientReady = true;
            else if (rt.bIsReplay && rt.curFightData.fc.bResult)
            {
                Program.Print("FightResult", rt.curFightData.finalWin ? "win" : "lose");
                rt.OnLeave();
            }
        }

        /// Rob, ladder and show fights stand in place from the start: the scene steps fight beats
        /// only, as the server's CalcFightProgress(0, true) does, and prints the result.
        public static void PlayPvp(FightData fd)
        {
            while (!fd.fc.bResult)
                fd.ShowBattleDynamicHeartBeat();
            Program.Print("FightResult", (fd.finalWin ? "win" : "lose") + " stars=" + (fd.finalWin ? fd.star : 0));
        }
    }
}

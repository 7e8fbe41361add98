/*
 * Plays player-versus-player fights through the client's components against the server and checks
 * their reports, records and replays. A fight starts by waiting for a component's view after a
 * mark, then handing that view to the console host's FightScene, which plays it; Play covers the
 * final FightEnable step. Records are read back with Last, and the ladder test starts a second
 * host logged in as another player so there is a defence to attack. The last two tests build
 * fights and reward values directly from loaded player files and static tables, with no request
 * sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConsoleHost;
using FenvaLia;
using mmo;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Fights against players (rob, duel, ladder, real-time PvP, show battle),
    // played as the console host's fight scene plays them, and the fight rules they rest on.
    [Collection("Game")]
    public class PvpTests
    {
        Game g = Game.Get();
        GameData gd = GameData.instance;
        /// <summary>
        /// Components are looked up by name; the cast throws if the found component is of another
        /// type.
        /// </summary>
        RobComponent rob = (RobComponent)GameClient.instance.FindComponent("RobComponent");
        LadderFightComponent ladder = (LadderFightComponent)GameClient.instance.FindComponent("LadderFightComponent");

        /// Waits for the component's "FightEnable" after mark and lets the host's scene play the fight.
        void Play(int mark)
        {
            // FightEnable must have been raised after mark before the scene is told to play.
            g.WaitFor("FightEnable", mark);
            FightScene.OnView("FightEnable", null);
        }

        static FightRecord Last(IDictionary<long, FightRecord> records)
        {
            // Takes the record under the largest key, which the tests read as the fight just
            // reported; an empty dictionary makes Max throw InvalidOperationException.
            return records[records.Keys.Max()];
        }

        [Fact]
        public void RobMarchesPlaysReportsRecordsAndReplaysTheFight()
        {
            // Set to 0 for this test and put back to 25 in the finally block, so other tests see
            // 25.
            RobComponent.observeTime = 0;
            try
            {
                // The rob team (1): hero 1 in front, hero 3 behind.
                gd.SetHeroPos(1, 1, 1);
                gd.SetHeroPos(3, 1, 6);
                int mark = g.Mark();
                rob.GetRandomRobTarget();
                g.WaitFor("OnOtherHome", mark);
                g.WaitFor("RobFightBegin", mark);
                FightData fd = rob.curFightData;
                // The attacking heroes are exactly the two placed in team 1 above.
                Assert.Equal(new[] { 1, 3 }, rob.atkFightHeroTable.Keys.OrderBy(k => k));
                Assert.Equal(rob.otherData.GetTeam(StaticData.robDefTeamIndex).Count, rob.defFightHeroTable.Count);
                // The scene is told the fight has begun; it then raises StartFight, which is
                // awaited before playing.
                FightScene.OnView("RobFightBegin", null);
                g.WaitFor("StartFight", mark);
                Play(mark);
                // The server calculates the fight from its seed to the result the host played.
                var rc = (PacketRobComplete)g.WaitFor("OnRevRobComplete", mark);
                g.WaitFor("OnRobList", mark);
                Assert.Equal(fd.finalWin, rc.win);
                Assert.Equal(rob.otherData.name, rc.defName);
                FightRecord rec = Last(gd.playerData.robFightRecords);
                // A win is recorded as result 0, a loss as 1, against the robbed player's serial.
                Assert.Equal(new[] { rc.win ? 0 : 1, rob.otherData.serial }, new[] { rec.result, rec.defUD.serial });

                mark = g.Mark();
                // Replays the stored record by its serial; the replay's outcome must match the
                // reported win.
                rob.SimulateFight(rec.frSerial);
                FightData replay = (FightData)g.WaitFor("OnFightData", mark);
                FightScene.OnView("OnFightData", replay);
                Play(mark);
                Assert.Equal(rc.win, replay.finalWin);

                int target = rob.otherData.serial;
                mark = g.Mark();
                // Header and detail are requested together; each wait below matches its own view.
                rob.SimpleRequest((int)ReqId.GetRobTopListHeader, 0, 0);
                rob.GetRobTopListDetail(target);
                g.WaitFor("OnRobTopList", mark);
                g.WaitFor("OnRevRolTopListDetail", mark);
                Assert.Contains(gd.playerData.serial, rob.robTopList.Select(u => u.usd.serial));
                Assert.Equal(target, rob.curTargetDetail.usd.serial);
                // The detail lists hero slots with nulls for empty ones; the non-null count
                // matches the defence team.
                Assert.Equal(rec.defUD.GetTeam(StaticData.robDefTeamIndex).Count, rob.curTargetDetail.heros.Count(h => h != null));

                // A revenge names the player to rob.
                mark = g.Mark();
                rob.Revege(target);
                g.WaitFor("RobFightBegin", mark);
                Assert.Equal(target, rob.otherData.serial);
                // Leaving before the fight is played means no completion is reported.
                rob.LeaveOtherHome();
                Assert.DoesNotContain("OnRevRobComplete", g.Since(mark));
            }
            finally { RobComponent.observeTime = 25; }
        }

        [Fact]
        public void ServerPushedDuelMarchesAndPlaysWithoutReport()
        {
            int mark = g.Mark();
            gd.GMSendCommand("duel");
            g.WaitFor("DuelFightBegin", mark);
            FightScene.OnView("DuelFightBegin", null);
            Play(mark);
            // The pushed fight is a duel and has ended, yet no rob report follows.
            Assert.True(rob.isDuel && rob.curFightData.fc.bResult);
            Assert.DoesNotContain("OnRevRobComplete", g.Since(mark));
        }

        [Fact]
        public void LadderChallengesAnotherPlayersDefenceTwiceAndReplaysTheRecord()
        {
            // Disposing the host at the end of the block ends the second player's session.
            using (Host host = g.StartHost())
            {
                host.Send("LoginComponent.Login laddered pw");
                host.WaitFor("OnUserDataOK");
                int hmark = host.Mark();
                // The other player's ladder defence (team 4), then an echo: the server has both moves.
                host.Send("GameData.SetHeroPos 1 4 1");
                host.Send("GameData.SetHeroPos 3 4 6");
                // Waiting for the echo reply after the two moves means the server has both moves
                // before the ladder is queried.
                host.Send("LoginComponent.EchoServer");
                host.WaitFor("OnServerEcho", hmark);

                int mark = g.Mark();
                ladder.GetLadderTarget();
                ladder.GetTopList();
                g.WaitFor("OnRevTopListTarget", mark);
                g.WaitFor("OnRevTopListHeader", mark);
                int other = ladder.listTarget.First(u => u.usd.name == "laddered").usd.serial;
                // The player is never offered as their own target but is in the top list.
                Assert.DoesNotContain(gd.playerData.serial, ladder.listTarget.Select(u => u.usd.serial));
                Assert.Contains(gd.playerData.serial, ladder.listTopUser.Select(u => u.usd.serial));
                ladder.GetTargetShowData(other);
                g.WaitFor("OnRevTopListTargetShowData", mark);
                Assert.Equal(new[] { 1, 3 }, ladder.curUserShowData.heros.Where(h => h != null).Select(h => h.heroId).OrderBy(h => h));

                FightRecord rec = null;
                // Cleared so the wait below only ends on a value set by these challenges.
                ladder.heroLevelExp = null;
                // The same defence is challenged twice in a row; rec ends as the second fight's
                // record.
                for (int i = 0; i < 2; i++)
                {
                    mark = g.Mark();
                    ladder.ChallengeTarget(other);
                    g.WaitFor("OnStartLadderFight", mark);
                    FightData fd = (FightData)g.WaitFor("OnFightData", mark);
                    Assert.Equal(new[] { 1, 3 }, ladder.defHeroTable.Keys.OrderBy(k => k));
                    Assert.Equal(gd.playerData.GetTeam((int)TeamIdx.Attack).Count, ladder.atkHeroTable.Count);
                    FightScene.OnView("OnFightData", fd);
                    Play(mark);
                    g.WaitFor("OnRevFightRecord", mark);
                    rec = Last(gd.playerData.ladderFightRecords);
                    // Result 0 in the record means the fight data ended in a win.
                    Assert.Equal(rec.result == 0, fd.finalWin);
                }
                // The team that fought, its levels and exp unchanged: the ladder gives no exp.
                TestPeer.WaitUntil(() => ladder.heroLevelExp != null, () => System.Threading.Thread.Sleep(10), "ladder hero exp");
                Assert.Equal(0, ladder.expValue);
                // Each attack-team hero appears with old and new level and exp equal to its
                // current ones.
                Assert.Equal(gd.playerData.GetTeam((int)TeamIdx.Attack).Select(h => new[] { h.heroId, h.level, h.exp, h.level, h.exp }),
                    ladder.heroLevelExp.Select(e => new[] { e.heroId, e.oldLevel, e.oldExp, e.newLevel, e.newExp }));

                mark = g.Mark();
                // The replay's outcome is compared with the last record fought.
                ladder.SimulateFight(-1);
                FightData replay = (FightData)g.WaitFor("OnFightData", mark);
                FightScene.OnView("OnFightData", replay);
                Play(mark);
                Assert.Equal(rec.result == 0, replay.finalWin);
            }
        }

        [Fact]
        public void RealTimePvpMatchesFightsOnTheServersNodesAndReplaysTheRecord()
        {
            var rt = (ClientRealTimePvpFight)GameClient.instance.FindComponent("ClientRealTimePvpFight");
            int mark = g.Mark();
            rt.GetFreeHero();
            g.WaitFor("ShowRTPvPPanel", mark);
            // The free hero offered matches the one the static config gives.
            Assert.Equal(RTPvPMatchFreeHeroConfig.GetFreeHeroInfo(), rt.freeHeroId);
            rt.SignUp();
            g.WaitFor("RTPVPSignUpOK", mark);
            var target = (UserShortData)g.WaitFor("OnPkgRTPVPMatchTarget", mark);
            g.WaitFor("ShowMatchHeroes", mark);
            // The matched opponent is another player, and the component keeps them as the
            // defender.
            Assert.NotEqual(gd.playerData.serial, target.serial);
            Assert.Equal(target.serial, rt.defData.serial);
            Assert.Equal(gd.playerData.GetTeam((int)TeamIdx.Attack).Count, rt.atkHeroes.Count);
            // Cancelling aborts this match, and the second sign-up starts again from a fresh mark.
            rt.Cancel();
            g.WaitFor("RTPVPFightAbort", mark);

            mark = g.Mark();
            rt.SignUp();
            g.WaitFor("ShowMatchHeroes", mark);
            rt.Ready();
            g.WaitFor("RTPVPFightStart", mark);
            // The player who readied is the attacker.
            Assert.True(rt.bIsAttacker);
            // The skill button, pressed until the hero's mana is full and the server's fight takes it.
            while (!g.Since(mark).Contains("RTPVPFightResult"))
            {
                rt.CastHeroSkill(2);
                System.Threading.Thread.Sleep(20);
            }
            // The longer wait allows for the server's whole fight.
            var res = (Packet2Int)g.WaitFor("RTPVPFightResult", mark, 30000);
            g.WaitFor("OnRevFightRecord", mark);
            FightRecord rec = Last(gd.playerData.rtpvpFightRecords);
            // num1 of 1 matches a record result of 0, a win.
            Assert.Equal(res.num1 == 1, rec.result == 0);
            // The record holds the skill casts made by hand, including skill 2.
            Assert.Contains(rec.heroskill, c => c.skillID == 2);
            // The server's refresh nodes carried the fighters' hp to the client's fight.
            FightData live = rt.curFightData;
            Assert.Contains(live.attackers.Values.Concat(live.stepDefenders[0].Values), e => e.hp < e.GetMaxHp());

            rt.SimulateFight(rec.frSerial);
            FightData replay = rt.curFightData;
            Assert.Equal(res.num1, rt.result);
            // What the component's 100 ms timer does once the scene sets clientReady, all at once;
            // the hero's skill burns a defender.
            bool burnt = false;
            while (!replay.fc.bResult)
            {
                // Each heartbeat advances the replay one step; burnt stays true once any defender
                // has carried the burn buff.
                replay.DynamicHeartBeatPVP();
                burnt = burnt || replay.stepDefenders[0].Values.Any(e => e.buffs.Any(b => b.buffBase.buffId == (int)BuffIndex.BuffIndex_Dot));
            }
            Assert.Equal(rec.result == 0, replay.finalWin);
            Assert.True(burnt);
            // Leaves the real-time PvP component after the replay.
            rt.OnLeave();
        }

        [Fact]
        public void ShowBattleBuildsItsHeroRowsMarchesThemAndPlaysToTheEnd()
        {
            var show = (ShowBattleComponent)GameClient.instance.FindComponent("ShowBattleComponent");
            int mark = g.Mark();
            // The show fight is built locally, then one scene frame is run before its tables are
            // read.
            show.CreateShowBattle();
            FightData fd = show.curFightData;
            FightScene.Frame();
            Assert.Equal(new[] { 2, 12, 17, 28, 29 }, show.atkFightHeroTable.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 11, 18, 31, 41, 44 }, show.defFightHeroTable.Keys.OrderBy(k => k));
            // The runtime ids the component names are those of the fight's Lili (17) and Jaina (12).
            Assert.Equal(new[] { 17, 12 }, new[] { show.runtimeIdLili, show.runtimeIdJaina }.Select(id => fd.attackers[id].herodata.heroId));
            // No request is sent; the mark only limits Play's wait to this fight's FightEnable.
            Play(mark);
            Assert.True(fd.fc.bResult);
            Assert.Equal(FightType.SHOW, fd.type);
        }

        /// A player of the player file with heroes moved: team, hero and position, for each move.
        static UserData Player(params int[] moves)
        {
            // Each call loads a fresh copy of the player file.
            UserData u = GameServer.Session.LoadPlayer(Path.Combine(Game.root, "stubs/GameServer/player.txt"), "rules", 1);
            for (int i = 0; i < moves.Length; i += 3)
                u.roles[moves[i + 1]].pos[moves[i]] = moves[i + 2];
            return u;
        }

        [Fact]
        public void EachKindFightsItsOwnTeamsOnOppositeSidesFromTheirSlots()
        {
            // Rob: the rob team (1) against the home defence (3); ladder: the attack team (0)
            // against the ladder defence (4); real-time PvP: both attack teams, cast by hand.
            UserData atk = Player(1, 1, 1, 1, 5, 2, 1, 3, 6);
            UserData def = Player(3, 2, 6, 4, 2, 6, 4, 4, 7);
            // Each tuple is the fight kind, the attacker's team and the defender's team.
            foreach (var k in new[] { Tuple.Create(FightType.ROB, 1, StaticData.robDefTeamIndex), Tuple.Create(FightType.LADDER, (int)TeamIdx.Attack, StaticData.ladderDefTeamIndex), Tuple.Create(FightType.RTPVP, (int)TeamIdx.Attack, (int)TeamIdx.Attack) })
            {
                FightData fd = new FightData();
                if (k.Item1 == FightType.ROB) fd.InitRobFight(atk, def);
                else if (k.Item1 == FightType.LADDER) fd.InitLadderFight(atk, def);
                else fd.InitRTPVPFight(atk, def);
                // Fighters are created only after the kind's init has chosen the teams.
                fd.CreateAtkAndDef();
                Assert.Equal(atk.GetTeam(k.Item2).Select(h => h.heroId).OrderBy(h => h), fd.attackers.Values.Where(e => e.bIsAttacker).Select(e => e.herodata.heroId).OrderBy(h => h));
                Assert.Equal(def.GetTeam(k.Item3).Select(h => h.heroId).OrderBy(h => h), fd.stepDefenders[0].Values.Where(e => !e.bIsAttacker).Select(e => e.herodata.heroId).OrderBy(h => h));
                // Every kind has one step, and only real-time PvP leaves skills to be cast by
                // hand.
                Assert.Equal(new[] { 1, k.Item1 == FightType.RTPVP ? 0 : 1 }, new[] { (int)fd.totalStep, fd.bAutoCast ? 1 : 0 });
                foreach (FightEntity e in fd.attackers.Values.Concat(fd.stepDefenders[0].Values))
                {
                    // Slots are laid out by the count of the side's front-row (fightPosIndex 0) or back-row heroes.
                    int total = (e.bIsAttacker ? fd.attackers : fd.stepDefenders[0]).Values.Count(o => (o.herodata.info.fightPosIndex == 0) == (e.teamindex == 1));
                    if (k.Item1 == FightType.ROB)
                    {
                        // A rob fighter starts where the client's marching hero enters, the two
                        // sides from opposite ends, and the hero marches to the fighter's slot.
                        ClientRobFightHero h = new ClientRobFightHero();
                        h.CreateRobFightHero(e.herodata, e.bIsAttacker, e.idxInTeam, e.teamindex, total, null, null);
                        Assert.Equal(h.posCur, e.pos);
                        Assert.Equal(FightData.CalRobFightPos(e.bIsAttacker, e.teamindex, e.idxInTeam, total, StaticData.robFightPixel), h.posTarget);
                        // The entry offset points one way for attackers and the other for
                        // defenders.
                        Assert.Equal(StaticData.robEnterDelta * StaticData.robEnterPixel * (e.bIsAttacker ? 1 : -1), h.posCur - h.posTarget);
                    }
                    else
                        Assert.Equal(FightData.CalLadderFightPos(e.bIsAttacker, e.teamindex, e.idxInTeam, total) + StaticData.ladderFightDelta * (e.bIsAttacker ? -1 : 1), e.pos);
                }
            }
        }

        [Fact]
        public void RobRewardsDrawAnAwardRowAndWeighFameAndRank()
        {
            // Twenty draws, each count between the row's minimum and one below its maximum.
            for (int i = 0; i < 20; i++)
            {
                RobAwardInfo a = RobAwardInfo.GetRandomAward(new List<int>());
                Assert.InRange(a.awardItem.count, a.minCount, a.maxCount - 1);
            }
            // With every row excluded no award can be drawn.
            Assert.Null(RobAwardInfo.GetRandomAward(RobAwardInfo.table.Keys.ToList()));

            // Fame falls for a far stronger attacker and rises for a far weaker one.
            Assert.Equal(new[] { 0, 1, 8, 9, 13, 18 }, new[] { 0, 1, 4000, 4001, 12000, 30000 }.Select(FameFunction.GetFameWeight));
            int baseFame = LegionInfo.table[5].baseFame;
            // Equal strength gives the legion's base fame, but never under 16.
            Assert.Equal(Math.Max(baseFame, 16), FameFunction.CalRobFame(1000, 1000, 5));
            // Weights 8 and 2: a gap of 6 moves the fame by 2 * 3 * 4.
            Assert.Equal(Math.Max(baseFame - 24, 16), FameFunction.CalRobFame(4000, 1000, 5));
            Assert.Equal(baseFame + 24, FameFunction.CalRobFame(1000, 4000, 5));
            // One weight apart changes nothing; never below 16; an unknown level gives none.
            Assert.Equal(FameFunction.CalRobFame(1000, 1000, 5), FameFunction.CalRobFame(1500, 1000, 5));
            // A far stronger level-1 attacker gets the floor of 16.
            Assert.Equal(16, FameFunction.CalRobFame(30000, 0, 1));
            // An unknown legion level gives 0.
            Assert.Equal(0, FameFunction.CalRobFame(0, 0, 9999));
            // Season medals fall by rank: 3500 for 1st, 2500 for 6th, 2400 for 7th, 800 for 1000th
            // and none at 2001.
            Assert.Equal(new[] { 3500, 2500, 2400, 800, 0 }, new[] { 1, 6, 7, 1000, 2001 }.Select(FameFunction.CalRobSeasonMedalCount));
        }
    }
}

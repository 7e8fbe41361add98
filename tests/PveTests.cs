/*
 * Plays PvE fights through the shared Game, which records view calls: a test takes a Mark, makes a
 * request and uses WaitFor for the named view calls after that mark. Play hands each fight to the
 * console host's FightScene as the host's view call would. Other tests load the stub player and
 * build FightData and FightCalc directly with a fixed seed. They step DynamicHeartBeat to check
 * casts and replays, and drive the smaller pieces alone: node order, star counting, buff damage
 * and immunity.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ConsoleHost;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Fights against the game's stages and the casts in them, played as the console host's fight scene
    // plays them, and the fight rules they rest on.
    [Collection("Game")]
    public class PveTests
    {
        /// <summary>
        /// Both come from static accessors, so every test here acts on one shared game and player.
        /// </summary>
        Game g = Game.Get();
        GameData gd = GameData.instance;

        /// Waits for the fight the server sent after mark and plays it as the host's fight scene does.
        FightData Play(int mark)
        {
            // The mark keeps fight data from earlier requests from being taken. The fight is then
            // passed to FightScene.OnView, the same call the host makes.
            FightData fd = (FightData)g.WaitFor("OnFightData", mark);
            FightScene.OnView("OnFightData", fd);
            return fd;
        }

        /// <summary>
        /// Four requests in turn: a weak stage is won, a strong one lost, an unknown one refused,
        /// and the weak one swept.
        /// </summary>
        [Fact]
        public void StageFightWinsWeakStageLosesStrongOneRefusesUnknownAndSweeps()
        {
            int mark = g.Mark();
            gd.RequestPveFight(1001);
            FightData fd = Play(mark);
            var sc = (PacketStageComplete)g.WaitFor("OnRevStageComplete", mark);
            var sd = (StageData)g.WaitFor("OnStageData", mark);
            Assert.True(fd.finalWin && sc.win);
            Assert.Equal(1001, sd.stageId);
            Assert.InRange(sc.star, 1, 3);
            // The stored stars for the stage must be at least what this fight earned.
            Assert.True(gd.playerData.GetStageStars(1001) >= sc.star);

            mark = g.Mark();
            gd.RequestPveFight(1003);
            fd = Play(mark);
            sc = (PacketStageComplete)g.WaitFor("OnRevStageComplete", mark);
            // Stage 1003 beats this team, and a loss earns 0 stars.
            Assert.False(fd.finalWin || sc.win);
            Assert.Equal(0, sc.star);

            mark = g.Mark();
            gd.RequestPveFight(99999);
            // An unknown stage is answered with StageNotOpen, and no fight begins after the mark.
            Assert.Equal((int)ErrCode.StageNotOpen, ((mmo.PacketResult)g.WaitFor("ShowErrorResult", mark)).resCode);
            Assert.DoesNotContain("OnFightBegin", g.Since(mark));

            mark = g.Mark();
            // Sweeps stage 1001 with 2 as the second argument; the result holds two entries, each
            // paying the stage's rewardGold.
            gd.Request2Int(PIDC2S.Sweep, 1001, 2);
            var sr = (PacketSweepResult)g.WaitFor("OnRevSweepResult", mark);
            Assert.Equal(1001, sr.stageId);
            Assert.Equal(new[] { StageInfo.table[1001].rewardGold, StageInfo.table[1001].rewardGold }, sr.results.Select(a => a.gold));
        }

        [Fact]
        public void MapStarBoxOpensOnceWithItsItems()
        {
            int mark = g.Mark();
            gd.RequestPveFight(1001);
            Play(mark);
            g.WaitFor("OnStageData", mark);
            // After the win, picks the first of the map's three boxes whose show state is 1;
            // opening it moves the state to 2.
            int box = Enumerable.Range(0, 3).First(b => gd.playerData.GetMapAwardBoxShowState(1, b) == 1);

            mark = g.Mark();
            gd.GetMapAward(1, box);
            var state = (mmo.Packet2Int)g.WaitFor("OnMapAwardState", mark);
            var items = (List<ItemData>)g.WaitFor("OnMapAwardBoxRes", mark);
            // num2 of the state packet is the opened box's index.
            Assert.Equal(box, state.num2);
            // The received items are those of the box that the map's starAward entry names for
            // this index, in the same order.
            Assert.Equal(ItemBoxInfo.table[MapInfo.table[1].starAward[box]].items.Select(i => i.itemId), items.Select(i => i.itemId));
            Assert.Equal(2, gd.playerData.GetMapAwardBoxShowState(1, box));

            mark = g.Mark();
            // Opening the same box again gives an error and no items.
            gd.GetMapAward(1, box);
            g.WaitFor("ShowErrorResult", mark);
            Assert.DoesNotContain("OnMapAwardBoxRes", g.Since(mark));
        }

        [Fact]
        public void WorldBossFightReportsTheDamageThePlayedFightDealt()
        {
            // World boss data must have arrived before the boss stage is read from
            // WorldBoss.bossTable.
            g.WaitFor("OnWorldBossData");
            int mark = g.Mark();
            gd.RequestPveFight(WorldBoss.bossTable[1]);
            FightData fd = Play(mark);
            var r = (PacketFightResultWorldBoss)g.WaitFor("OnFightResultWorldBoss", mark);
            Assert.Equal(FightType.WORLDBOSS, fd.type);
            Assert.True(r.currentDmg > 0);
            // The server calculates the same fight from its seed to the same damage.
            Assert.Equal(fd.atkTotalDmg, r.currentDmg);
            Assert.True(r.myRankMax >= 1 && r.myDmgTotal >= r.currentDmg);
            // A boss fight reports through its own result and sends no stage completion.
            Assert.DoesNotContain("OnRevStageComplete", g.Since(mark));
        }

        [Fact]
        public void CastsPressedInAFightAreTakenAndTheServerReplaysThem()
        {
            g.WaitFor("OnWorldBossData");
            int mark = g.Mark();
            // Gives 500 gems so the gem cast can be paid.
            gd.GMSendCommand("prop gem 500");
            g.WaitFor("OnMainPropertyChanged", mark);
            // Keep queues four casts for the fight scene to press. "hero 99" names no hero and is
            // dropped, so each list ends with one entry.
            foreach (string cast in new[] { "cast hero 2", "cast legion 1202", "cast gem 0", "cast hero 99" })
                FightScene.Keep(cast);
            gd.RequestPveFight(WorldBoss.bossTable[1]);
            FightData fd = Play(mark);
            var r = (PacketFightResultWorldBoss)g.WaitFor("OnFightResultWorldBoss", mark);
            Assert.Equal(new[] { 2 }, fd.listHeroSkill.Select(c => c.skillID));
            Assert.Equal(new[] { 1202 }, fd.listLegionSkill.Select(c => c.skillID));
            Assert.Single(fd.listGemSkill);
            // The server plays the fight again with the casts the client sent, to the same damage.
            Assert.Equal(fd.atkTotalDmg, r.currentDmg);
        }

        [Fact]
        public void CastsReplayFromTheirListsRefusedOnesAreNotRecordedAndTheBurnEnds()
        {
            // Loads the same stub player file that StageFight uses.
            UserData ud = GameServer.Session.LoadPlayer(Path.Combine(Game.root, "stubs/GameServer/player.txt"), "rules", 1);
            FightData events = new FightData();
            // The interact skill is drawn once on a separate FightData, so the played fight and
            // its replay share it.
            events.RandomInterActSkill(1003, ud);
            // Builds a fresh fight with seed 7 and that interact skill; two calls give two fights
            // that start alike.
            System.Func<FightData> make = () =>
            {
                FightData f = new FightData();
                f.randomSeed = 7;
                f.interactSkillID = events.interactSkillID;
                f.InitPVEFight(1003, ud);
                f.CreateAtkAndDef();
                return f;
            };
            FightData fd = make();
            // Steps until the fighting phase, where the casts below are tried.
            while (fd.fc.dynamicStepType != HEARTBEATTYPE.HBFight)
                fd.DynamicHeartBeat();
            // Gems are set to 0 only for the refused gem cast and restored to 500 afterwards.
            ud.props.SetProp("gem", 0, "");
            Assert.False(fd.UserCastHeroActiveSkill(2));      // no mana yet
            Assert.False(fd.UserCastHeroActiveSkill(99));     // no such hero
            Assert.False(fd.UserCastLegionSkill(1204));       // not the player's
            Assert.False(fd.UserCastGemSkill(true, 0));       // no gems
            // A refused cast records nothing in any of the three lists.
            Assert.Empty(fd.listHeroSkill.Concat(fd.listLegionSkill).Concat(fd.listGemSkill));
            ud.props.SetProp("gem", 500, "");

            bool hero = false, legion = false, gem = false, interact = false, burnt = false, burnEnded = false;
            while (!fd.fc.bResult)
            {
                if (fd.fc.dynamicStepType == HEARTBEATTYPE.HBFight)
                {
                    // Each cast is retried on every fighting step until it succeeds once; after
                    // that, || skips the call.
                    hero = hero || fd.UserCastHeroActiveSkill(2);
                    legion = legion || fd.UserCastLegionSkill(1202);
                    gem = gem || fd.UserCastGemSkill(true, 0);
                    interact = interact || fd.UserCastInterActSkill();
                }
                fd.DynamicHeartBeat();
                // The burn counts as present when any defender of the first step carries the Dot
                // buff after this step.
                bool burning = fd.stepDefenders[0].Values.Any(e => e.buffs.Any(b => b.buffBase.buffId == (int)BuffIndex.BuffIndex_Dot));
                // This uses burnt from before the step, so it needs one step with the burn
                // followed by a later step without it. For example, burning at step k sets burnt,
                // and not burning at step k+1 sets burnEnded.
                burnEnded = burnEnded || burnt && !burning;
                burnt = burnt || burning;
            }
            Assert.True(hero && legion && gem && interact);
            Assert.True(burnt && burnEnded);

            FightData replay = make();
            // The replay receives the recorded casts as queues instead of live calls. Equal
            // damage, interact gold and heartbeat output show the queues reproduce the fight.
            replay.queueHeroSkill = new List<CastLegionSkill>(fd.listHeroSkill);
            replay.queueLegionSkill = new List<CastLegionSkill>(fd.listLegionSkill);
            replay.queueGemSkill = new List<CastLegionSkill>(fd.listGemSkill);
            while (!replay.fc.bResult)
                replay.DynamicHeartBeat();
            Assert.Equal(fd.atkTotalDmg, replay.atkTotalDmg);
            Assert.Equal(fd.interActGold, replay.interActGold);
            Assert.Equal(fd.FetchHeartBeat(), replay.FetchHeartBeat());
        }

        [Fact]
        public void FarFightTakesItsMonstersFromTheFarTablesAndAwardsTheStage()
        {
            int mark = g.Mark();
            gd.SimpleRequest((int)ReqId.FarFight, 0, 0);
            // The row in the far monster table is the start index for the player's fight score
            // plus the current stage.
            var far = (UserFarData)g.WaitFor("FarDataChanged", mark);
            int stage = far.curStageId;
            int[] row = FarMonsterInfo.table[FarMonsterInfo.GetStartIndex(far.fightScore) + stage].monsterIds;
            // Slot j takes one of the pair row[2j] and row[2j+1]; for example, slot 1 comes from
            // row[2] or row[3].
            Assert.All(Enumerable.Range(0, 3), j => Assert.Contains(far.monsterIds[stage, j], new[] { row[j * 2], row[j * 2 + 1] }));

            FightData fd = Play(mark);
            Assert.Equal(FightType.FAR, fd.type);
            Assert.True(fd.finalWin);
            var award = (PacketFarAward)g.WaitFor("OnFarAwardData", mark);
            Assert.Equal(50001, award.award.itemId);
            // Moves the mark to the award's position so the wait takes the FarDataChanged sent
            // after the award, not the one before the fight.
            g.WaitFor("FarDataChanged", mark + g.Since(mark).IndexOf("OnFarAwardData"));
            Assert.Equal(stage + 1, gd.playerData.farData.curStageId);
        }

        /// One stage fight of the shared rules with each side's hp scaled (10000 = full), stepped
        /// as the host's fight scene steps it.
        static FightData StageFight(int stageId, int atkHpRate, int defHpRate)
        {
            UserData ud = GameServer.Session.LoadPlayer(Path.Combine(Game.root, "stubs/GameServer/player.txt"), "rules", 1);
            FightData fd = new FightData();
            fd.randomSeed = 7;
            fd.InitPVEFight(stageId, ud);
            fd.CreateAtkAndDef();
            // Covers the attackers and every step's defenders. Each entity is reset after its rate
            // is set, so the scaled values are in place before FightScene.Play.
            foreach (FightEntity e in fd.attackers.Values.Concat(fd.stepDefenders.SelectMany(d => d.Values)))
            {
                e.hpMaxRate = e.bIsAttacker ? atkHpRate : defHpRate;
                e.ResetFightData(true, true);
            }
            FightScene.Play(fd);
            return fd;
        }

        [Fact]
        public void SwappingTheSidesStrengthSwapsTheWinner()
        {
            // The team at full hp against the stage's dragon at a thousandth wins; swapped, it loses.
            Assert.True(StageFight(1003, 10000, 10).finalWin);
            Assert.False(StageFight(1003, 10, 10000).finalWin);
        }

        [Fact]
        public void NodesAddedOutOfOrderRunByTime()
        {
            FightData fd = new FightData();
            // The times are added out of order, with 20 twice. GetNodeToExecute(100) is called
            // until it returns null, and the nodes come out earliest first.
            foreach (int t in new[] { 10, 20, 30, 5, 20 })
                fd.AddNode(FightNode.Create((int)FightNodeType.Damage, t));
            var times = new List<int>();
            for (FightNode n; (n = fd.GetNodeToExecute(100)) != null;)
                times.Add(n.execTime);
            Assert.Equal(new[] { 5, 10, 20, 20, 30 }, times);
        }

        [Fact]
        public void StarsFallAsAttackersDie()
        {
            // CheckResultBeforeTime is non-public, so it is called through reflection.
            MethodInfo check = typeof(FightCalc).GetMethod("CheckResultBeforeTime", BindingFlags.NonPublic | BindingFlags.Instance);
            var stars = new List<int>();
            for (int dead = 0; dead < 5; dead++)
            {
                FightData fd = new FightData();
                fd.totalStep = 1;
                FightCalc fc = new FightCalc(fd);
                fc.attackers = new Dictionary<int, FightEntity>();
                fc.defenders = new Dictionary<int, FightEntity>();
                // Ids 1 to dead go to corpses and the rest stay as attackers; dead runs from 0 to
                // 4.
                for (int id = 1; id <= 5; id++)
                {
                    FightEntity e = new FightEntity(fc);
                    e.bIsAttacker = true;
                    (id <= dead ? fc.corpses : fc.attackers)[id] = e;
                }
                // The last step's defenders are all dead: the attackers win.
                Assert.True((bool)check.Invoke(fc, null));
                Assert.True(fd.finalWin);
                stars.Add(fd.star);
            }
            // Stars by dead attackers: 0 or 1 dead gives 3, 2 or 3 gives 2, and 4 gives 1.
            Assert.Equal(new[] { 3, 3, 2, 2, 1 }, stars);
        }

        [Fact]
        public void BuffDamageAfterDefenceAddsTheBonusOfItsOwnKind()
        {
            FightCalc fc = new FightCalc(new FightData());
            FightEntity attacker = new FightEntity(fc), enemy = new FightEntity(fc);
            attacker.prop.mgdmgAdd = 10000;     // +100% magic damage
            attacker.prop.phdmgAdd = 5000;      // +50% physical damage
            Buff buff = new Buff { buffBase = new BuffInfo { bIsMagic = true } };
            // no defence: 100 / (100 + 8 * 0) * (1 + 1) * 100
            Assert.Equal(200, buff.CalDamageAfterDefence(100, attacker, enemy));
            buff.buffBase.bIsMagic = false;
            // Non-magic damage uses phdmgAdd instead: 100 × (1 + 0.5) = 150.
            Assert.Equal(150, buff.CalDamageAfterDefence(100, attacker, enemy));
        }

        [Fact]
        public void LavaChecksTheImmunityOfTheEnemyItHits()
        {
            FightData fd = new FightData();
            FightCalc fc = new FightCalc(fd);
            fc.attackers = new Dictionary<int, FightEntity>();
            fc.defenders = new Dictionary<int, FightEntity>();
            FightEntity owner = new FightEntity(fc) { bIsAttacker = true, hp = 100 };
            FightEntity enemy = new FightEntity(fc) { teamindex = 1, hp = 100 };
            fc.attackers[1] = owner;
            fc.defenders[2] = enemy;
            // The enemy carries a magic-immunity buff, and the lava buff is magic, with the
            // attacker as both owner and caster.
            enemy.buffs.Add(new BuffImmuneMagic { buffBase = new BuffInfo { buffId = 3506 } });
            Buff lava = new BuffRongYanFuShi { buffBase = new BuffInfo { bIsMagic = true, triggerTick = 1 }, totalTick = 10, owner = owner, caster = owner };
            // With triggerTick 1, one Update queues exactly one damage node, and its single entry
            // must be marked immune.
            lava.Update();
            FightNodeDamage hit = fd.nodeQueue.OfType<FightNodeDamage>().Single();
            Assert.True(hit.dmgList.Single().bImmune);
        }
    }
}

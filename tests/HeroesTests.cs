/*
 * Drives the client's hero, item, quest and reward requests against the server and checks the
 * views they raise and the player data they leave. Each check takes a mark from the shared Game,
 * makes the request, then waits for named views raised after that mark, so events from earlier
 * tests never satisfy it. Tests that change the player's heroes log in again in a finally block.
 * The last five tests build a UserData in memory with Player and call its rules directly, with no
 * request sent. The xUnit "Game" collection keeps these tests from running in parallel with others
 * sharing the same Game and GameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Heroes, items, quests and daily rewards through GameClient and the
    // stand-in server, and the UserData rules they rest on.
    [Collection("Game")]
    public class HeroesTests
    {
        /// <summary>
        /// Both are process-wide instances, so changes made by one test are seen by the next unless
        /// Relogin restores them.
        /// </summary>
        Game g = Game.Get();
        GameData gd = GameData.instance;

        /// Enters the game again, so the player is the player file's again (heroes 1-5 at home).
        void Relogin()
        {
            // The mark is taken before the login request, so views from an earlier login cannot
            // end the two waits below.
            int mark = g.Mark();
            GameClient.instance.loginComponent.LoginWithToken("tester", "token", "device");
            g.WaitFor("OnUserDataOK", mark);
            // Waiting for the item table as well means later Bag snapshots start from a loaded
            // bag.
            g.WaitFor("ItemsReceived", mark);
        }

        /// The first view call of that name after act.
        T After<T>(string view, Action act)
        {
            // Marking before act limits the wait to views that act caused; the view's payload is
            // cast to T, so a payload of another type throws InvalidCastException.
            int mark = g.Mark();
            act();
            return (T)g.WaitFor(view, mark);
        }

        /// <summary>
        /// A new dictionary of plain counts, so later changes to the player's items leave the
        /// snapshot as it was.
        /// </summary>
        Dictionary<int, int> Bag() => gd.playerData.items.ToDictionary(kv => kv.Key, kv => kv.Value.count);

        [Fact]
        public void SummonAddsTheNewHeroesRefreshesHomeAndOpensTheSoulBox()
        {
            try
            {
                // ToList copies the keys before the summon, so heroes added by it do not appear
                // here.
                List<int> owned = gd.playerData.roles.Keys.ToList();
                g.Sync(); // a login's home refresh is done
                int mark = g.Mark();
                // Box 2, ten draws, which is the ten results checked below.
                gd.RequestSummon(2, 10);
                var res = (PacketSummonResult)g.WaitFor("OnSummonResult", mark);
                g.WaitFor("RefreshHomeHeroes", mark);
                // Box 2 draws hero 16 most: it joins once, every other draw comes as an item.
                Assert.Equal(10, res.heroList.Count);
                // Counts distinct drawn heroes the player lacked; for example, ten draws all of
                // hero 16 with 16 not owned give added = 1, so one AddHero and nine OnAddItem
                // views.
                int added = res.heroList.Select(b => b.heroId).Distinct().Count(h => !owned.Contains(h));
                Assert.Equal(added, g.Since(mark).Count(v => v == "AddHero"));
                // Each draw raises either AddHero or OnAddItem, so the two counts sum to 10.
                Assert.Equal(10 - added, g.Since(mark).Count(v => v == "OnAddItem"));
                Assert.Contains(16, gd.playerData.roles.Keys);
                Assert.Contains(16, HomeComponent.instance.heroTable.Keys);
                // Hero 16 unlocks the legion skill that needs it.
                g.WaitFor("OnLegionSkillList", mark);
                Assert.Equal(1, gd.playerData.legionTechDic[(int)LegionSkillType.HEAL]);

                // Snapshot before opening, so each gain is measured against the count the item
                // had.
                var bag = Bag();
                mark = g.Mark();
                gd.SimpleRequest((int)ReqId.OpenSoulBox, 0, 0);
                Assert.Equal(new[] { 1, 2, 3 }, (List<int>)g.WaitFor("OnSoulBoxInfo", mark));
                var items = (List<ItemData>)g.WaitFor("OnSoulBoxRes", mark);
                Assert.Equal(2, items.Count);
                // One item id can appear in both entries, so its counts are summed before
                // comparing with the bag's gain.
                foreach (var id in items.Select(i => i.itemId).Distinct())
                    Assert.Equal(items.Where(i => i.itemId == id).Sum(i => i.count), gd.playerData.GetItemCount(id) - bag.GetValueOrDefault(id));

                // The RemoveHero view carries the dismissed hero's id.
                Assert.Equal(16, After<int>("RemoveHero", () => gd.Request1Int(PIDC2S.HeroDismiss, 16)));
                Assert.DoesNotContain(16, gd.playerData.roles.Keys);
            }
            finally { Relogin(); }
        }

        [Fact]
        public void TeamPositionsLeaderAndGrowthChangeTheHeroes()
        {
            try
            {
                // Hero 3 stands in the back row (6 to 15): position 2 is refused by the client and
                // nothing is sent, so the first change the server reports is the move to 6.
                HeroData hd = After<HeroData>("HeroChanged", () => { gd.SetHeroPos(3, 1, 2); gd.SetHeroPos(3, 1, 6); });
                Assert.Equal(new[] { 3, 6 }, new[] { hd.heroId, hd.pos[1] });
                Assert.Equal(6, gd.playerData.roles[3].pos[1]);
                // The leader goes first in its row of that team.
                hd = After<HeroData>("HeroChanged", () => gd.SetLeader(5, 1));
                Assert.Equal(new[] { 5, 1 }, new[] { hd.heroId, hd.pos[1] });
                // The refusal arrives as a ShowErrorResult view whose PacketResult holds the error
                // code.
                Assert.Equal((int)ErrCode.NoEnoughGem, After<PacketResult>("ShowErrorResult", () => gd.ExpandHeroLimit()).resCode);

                // Stone count of item 50402 before hero 2's star-up; the drop is the table's cost
                // at index 1.
                int stones = gd.playerData.GetItemCount(50402);
                hd = After<HeroData>("HeroChanged", () => gd.Request1Int(PIDC2S.StarUpHero, 2));
                Assert.Equal(2, hd.star);
                Assert.Equal(stones - HeroInfo.StarUpNeedStone[1], gd.playerData.GetItemCount(50402));
                Assert.Equal(1, After<HeroData>("HeroChanged", () => gd.Request1Int(PIDC2S.ColorUpHero, 1)).quality);
                // The first colour-up used the materials, so the same request a second time is
                // refused.
                Assert.Equal((int)ErrCode.NeedMoreMaterial, After<PacketResult>("ShowErrorResult", () => gd.Request1Int(PIDC2S.ColorUpHero, 1)).resCode);
                Assert.Equal(2, After<HeroData>("HeroChanged", () => gd.SendPkg3Int((int)PIDC2S.SkillUpHero, 1, 1, 0)).skillLevel[0]);

                // HeroEquipmentChanged comes before the HeroChanged of the same packet: wait for both.
                int mark = g.Mark();
                gd.SimpleRequest((int)ReqId.SetHeroEquipment, 1, 0);
                g.WaitFor("HeroChanged", mark);
                var eq = (EquipmentData)g.WaitFor("HeroEquipmentChanged", mark);
                // Slot 0 gets hero 1's first initial equipment from its table row.
                Assert.Equal(HeroInfo.table[1].initEquipmentId[0], eq.itemId);
                hd = After<HeroData>("HeroChanged", () => gd.RequestStarUpEquipment(1, 0, StaticData.starUpMatItemId[0], 0));
                // The star experience equals the single material's listed exp, so slot 0 held no
                // star exp before.
                Assert.Equal(StaticData.starUpMatItemExp[0], hd.equips[0].starExp);
            }
            finally { Relogin(); }
        }

        [Fact]
        public void ItemTableArrivesAndTheHomeBoxGivesItsItems()
        {
            // The snapshot below is only meaningful once the item table has arrived.
            g.WaitFor("ItemsReceived");
            var bag = Bag();
            int gold = gd.playerData.gold;
            int mark = g.Mark();
            gd.OpenHomeRandBox();
            var items = ((PacketItemList)g.WaitFor("OnBoxResult", mark)).items;
            // The small box: 100 gold always, and one of its weighted items.
            Assert.Equal(bag[50501] - 1, gd.playerData.GetItemCount(50501));
            Assert.Equal(gold + 100, gd.playerData.gold);
            // Item 50001 is gold, shown by GetItemCount returning the gold property for it; Single
            // fails unless exactly one other item came out.
            ItemData got = items.Single(i => i.itemId != 50001);
            Assert.Equal(bag.GetValueOrDefault(got.itemId) + got.count, gd.playerData.GetItemCount(got.itemId));
            Assert.Equal(got.itemId, ((PacketItemData)g.WaitFor("OnAddItem", mark)).item.itemId);
        }

        [Fact]
        public void QuestRewardsAndAMissionChangeThePlayer()
        {
            int gold = gd.playerData.gold;
            Assert.Equal(101, After<int>("OnQuestDone", () => gd.GetQuestReward(101)));
            // Gold is only checked after the quest list change has been reported.
            g.WaitFor("OnQuestChanged");
            Assert.Equal(gold + QuestInfo.table[101].awardItem.count, gd.playerData.gold);
            // Turning in 101 lists its follower 102 in the first quest thread.
            Assert.Contains(102, gd.playerData.questList[0]);
            After<object>("OnMainQuest", () => gd.GetQuestReward(301));
            Assert.Equal(301, gd.playerData.cur_quest);
            // A quest done already, and one not finished, are refused.
            Assert.Equal((int)ErrCode.InvalidQuestState, After<PacketResult>("ShowErrorResult", () => gd.GetQuestReward(101)).resCode);
            Assert.Equal((int)ErrCode.InvalidQuestState, After<PacketResult>("ShowErrorResult", () => gd.GetQuestReward(201)).resCode);

            // The server offers missions after login; the test waits until three are listed.
            TestPeer.WaitUntil(() => gd.playerData.missions.Count == 3, null, "missions offered");
            MissionData md = gd.playerData.missions[0];
            md.AddHero(gd.playerData.roles[3]);
            int mark = g.Mark();
            gd.AcceptMission(md);
            var running = (MissionData)g.WaitFor("OnMissionUpdate", mark);
            // State 1 with hero 3 in the first hero slot shows the mission is running.
            Assert.Equal(new[] { 1, 3 }, new[] { running.state, running.heroId[0] });
            // The OnMissionRes packet names the accepted mission by its serial in num1.
            Assert.Equal(md.missionSerial, ((Packet2Int)g.WaitFor("OnMissionRes", mark)).num1);
            g.WaitFor("OnNewMission", mark);
            Assert.Equal(3, gd.playerData.missions.Count);
            Assert.DoesNotContain(gd.playerData.missions, m => m.missionSerial == md.missionSerial);
            // Once the mission's result is in, the hero is free again (missionId 0) and a new
            // offer replaces the accepted one.
            Assert.Equal(0, gd.playerData.roles[3].missionId);
        }

        [Fact]
        public void LoginRewardOnceCheckInAndTheMonthsTable()
        {
            int gold = gd.playerData.gold;
            After<string>("OnMainPropertyChanged", () => gd.RequestGetLoginReward());
            // The property view can come before the counter update, so the count is polled rather
            // than read at once.
            TestPeer.WaitUntil(() => gd.playerData.total_login_reward == 1, null, "login reward");
            Assert.Equal(gold + LoginRewardInfo.table[1].rewards[0].count, gd.playerData.gold);
            // The reward is once only: a second request is refused with NoMoreTimes.
            Assert.Equal((int)ErrCode.NoMoreTimes, After<PacketResult>("ShowErrorResult", () => gd.RequestGetLoginReward()).resCode);

            int times = gd.playerData.check_in_times;
            int mark = g.Mark();
            gd.RequestCheckIn(0);
            // A check-in changes three main properties; waiting for all three views makes the
            // counters below final.
            TestPeer.WaitUntil(() => g.Since(mark).Count(v => v == "OnMainPropertyChanged") == 3, null, "check-in");
            Assert.Equal(times + 1, gd.playerData.check_in_times);
            Assert.Equal(Timer.GameNowDay(), gd.playerData.last_check_in_date);

            // A new month reloads the check-in table; its first day starts the count again.
            int rows = CheckInInfo.table.Count;
            // Clearing the table means the restored row count can only come from the month-change
            // reload.
            CheckInInfo.table.Clear();
            After<object>("OnMonthChanged", () => gd.OnMonthChanged());
            Assert.Equal(rows, CheckInInfo.table.Count);
            // The GM command moves the game to day 1 and the DayChanged view reports that day.
            Assert.Equal(1, After<int>("DayChanged", () => gd.GMSendCommand("day 1")));
            Assert.Equal(0, gd.playerData.check_in_times);
        }

        /// <summary>
        /// Builds a level 5 player with 1000 gold and the given heroes, kept in memory with no
        /// server involved.
        /// </summary>
        static UserData Player(params int[] heroIds)
        {
            var u = new UserData();
            u.props.InitProp("level", 5);
            u.props.InitProp("gold", 1000);
            foreach (int id in heroIds) u.AddHero(HeroData.CreateHero(id, 0, 1, 5));
            return u;
        }

        [Fact]
        public void TeamPositionsKeepToRowsAndLimits()
        {
            // Hero 4 is the sixth hero, used to hit the team limit after five are placed.
            UserData u = Player(1, 5, 16, 2, 3, 4);
            int pos;
            // Front-row heroes (fightPosIndex 0) take 1 to 3, the others 6 and up.
            foreach (int id in new[] { 1, 5, 16, 2, 3 })
            {
                Assert.Equal(ErrCode.OK, u.GetFightPosForHero(u.roles[id], 0, out pos));
                u.SetHeroPos(id, 0, pos);
            }
            // Front-row heroes 1, 5 and 16 fill places 1 to 3 in order; back-row heroes 2 and 3
            // take 6 and 7.
            Assert.Equal(new[] { 1, 2, 3, 6, 7 }, new[] { 1, 5, 16, 2, 3 }.Select(id => u.roles[id].pos[0]));
            // With five heroes placed, the team has no room for a sixth.
            Assert.Equal(ErrCode.TeamFull, u.GetFightPosForHero(u.roles[4], 0, out pos));
            u.SetHeroPos(3, 0, 0);
            // Hero 3 left a back-row place free, but hero 1's front row is full at three, so it is
            // refused with SubTeamFull rather than TeamFull.
            Assert.Equal(ErrCode.SubTeamFull, u.GetFightPosForHero(u.roles[1], 0, out pos));
            Assert.Equal(ErrCode.OK, u.GetFightPosForHero(u.roles[4], 0, out pos));
            // Hero 4 is given place 7, the one hero 3 left.
            Assert.Equal(7, pos);

            // Moving onto a taken place swaps; place 0 only takes the hero out.
            u.SetHeroPos(2, 0, 1);
            Assert.Equal(new[] { 1, 6 }, new[] { u.roles[2].pos[0], u.roles[1].pos[0] });
            u.SetHeroPos(2, 0, 0);
            Assert.Equal(new[] { 0, 6 }, new[] { u.roles[2].pos[0], u.roles[1].pos[0] });
            // Heroes 1 at 6, 5 at 2 and 16 at 3 are placed; 2 and 3 are at 0, and hero 4 was only
            // asked a place, never set, so the count is 3.
            Assert.Equal(3, u.CountHeroInTeam(0));
        }

        [Fact]
        public void QuestProgressFollowsThePlayer()
        {
            UserData u = Player(1, 2, 3);
            // Builds the quest lists and finished set from the player's state.
            u.CalcQuestThreadDone();
            // Level 5 finishes quest 101; today's summon count of 0 leaves daily quest 201 open.
            Assert.Equal(new[] { 101 }, u.questList[0]);
            Assert.Equal(new[] { 201 }, u.questList[1]);
            Assert.Equal(new[] { 101 }, u.questFinished);
            // One summon today meets the daily quest's condition.
            u.today.props.InitProp("summon_times", 1);
            Assert.True(u.CalcQuestListFinished());
            Assert.Contains(201, u.questFinished);

            // Turning 101 in lists its follower, finished once its stage is cleared.
            u.questDone[101] = DateTime.Now;
            u.OnQuestDone(101);
            Assert.Equal(new[] { 102 }, u.questList[0]);
            Assert.False(u.TestQuestFinished(QuestInfo.table[102]));
            // A cleared stage 1001 with one star is what quest 102 checks.
            u.stages[1001] = new StageData { stageId = 1001, stars = 1 };
            Assert.True(u.CalcQuestListFinished());
            Assert.Contains(102, u.questFinished);

            // A new game day lists the daily quest again.
            u.questDone[201] = DateTime.Now;
            // Done today: the daily thread is empty; done yesterday, it is listed again.
            u.CalcQuestThreadDone();
            Assert.Empty(u.questList[1]);
            u.questDone[201] = DateTime.Now.AddDays(-1);
            u.CalcQuestThreadDone();
            Assert.Equal(new[] { 201 }, u.questList[1]);

            // A daily quest done on another day is open again; an achievement stays done.
            u.questDone[201] = DateTime.Now.AddDays(-1);
            u.questDone[101] = DateTime.Now.AddDays(-1);
            Assert.False(u.TestQuestDone(201));
            Assert.True(u.TestQuestDone(101));
            // At level 0 quest 101 is no longer shown.
            u.level = 0;
            Assert.False(u.QuestVisible(QuestInfo.table[101]));
        }

        [Fact]
        public void ItemCountsAddUpToTheLimit()
        {
            UserData u = Player();
            // A gem property of 7 is what item 50003 reads as, below.
            u.props.InitProp("gem", 7);
            Assert.Equal(3, u.AddItem(50201, 3).count);
            // Adding accumulates: 3 then 2 give 5.
            Assert.Equal(5, u.AddItem(50201, 2).count);
            // 5 + the limit is capped at the limit, as is a single add above it on a new item.
            Assert.Equal(StaticData.itemCountLimit, u.AddItem(50201, StaticData.itemCountLimit).count);
            Assert.Equal(StaticData.itemCountLimit, u.AddItem(50202, StaticData.itemCountLimit + 1).count);
            // Gold and gem count as their properties until the bag holds them.
            Assert.Equal(new[] { 1000, 7, 0 }, new[] { 50001, 50003, 50203 }.Select(u.GetItemCount));
            // Once gold is in the bag, the bag's count (4) replaces the property's 1000.
            u.ItemChanged(new ItemData { itemId = 50001, count = 4 });
            Assert.Equal(4, u.GetItemCount(50001));
        }

        [Fact]
        public void HeroGrowthNeedsStonesMaterialsLevelsAndPoints()
        {
            UserData u = Player(1);
            HeroData hd = u.roles[1];
            u.AddItem(50401, 19);
            // Nineteen soul stones are short; the twentieth makes the star-up possible.
            Assert.Equal(ErrCode.NeedMoreSoulStone, u.TestHeroStarUp(hd));
            u.AddItem(50401, 1);
            Assert.Equal(ErrCode.OK, u.TestHeroStarUp(hd));
            // Star 5 is the top star.
            hd.star = 5;
            Assert.Equal(ErrCode.HeroStarMax, u.TestHeroStarUp(hd));

            // A null need list is accepted when only the check is wanted.
            Assert.Equal(ErrCode.NeedMoreMaterial, u.TestHeroColorUp(hd, null));
            u.AddItem(50319, 1);
            u.AddItem(50322, 1);
            var need = new List<ItemData>();
            Assert.Equal(ErrCode.OK, u.TestHeroColorUp(hd, need));
            // The need list names the soul stone first, then the two materials in this order.
            Assert.Equal(new[] { 50401, 50322, 50319 }, need.Select(i => i.itemId));
            hd.level = 1;
            // Level 1 is too low for the colour-up that level 5 allowed.
            Assert.Equal(ErrCode.HeroLevel, u.TestHeroColorUp(hd, null));
            hd.quality = HeroQualityInfo.MaxQuality;
            Assert.Equal(ErrCode.HeroQualityMax, u.TestHeroColorUp(hd, null));

            // With no skill points the check fails before the level limit is looked at.
            Assert.Equal(ErrCode.NeedMoreSkillPoint, u.TestHeroSkillUp(hd, 1, 0));
            u.props.InitProp("skillpoint", 5);
            // With points, a hero at level 1 cannot raise the skill further.
            Assert.Equal(ErrCode.SkillLevelLimit, u.TestHeroSkillUp(hd, 1, 0));
            hd.level = 5;
            // Five levels asked, four bought (up to the hero's level): 100+200+300+400 gold, all it has.
            Assert.Equal(ErrCode.OK, u.TestHeroSkillUp(hd, 5, 0));
            // With gold set to 0, even one skill level is refused.
            u.props.SetProp("gold", 0, "");
            Assert.Equal(ErrCode.NoEnoughGold, u.TestHeroSkillUp(hd, 1, 0));
        }
    }
}

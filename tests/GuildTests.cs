/*
 * Tests the guild features end to end against the shared Game and ClientGuildComponent.instance,
 * then the GuildData rules on local objects. Most cases take a Mark, call a component method, and
 * WaitFor the view call that the reply produces. Some tests run a second player through Host,
 * sending text commands and waiting on its view lines. Because guild state stays with the
 * logged-in player between tests, Mine reuses the current guild and creates one only when there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ConsoleHost;
using FenvaLia;
using mmo;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // The guild: create and load, members and requests, settings, shop and skills, guild
    // stages with their fights and loot; then the GuildData rules they rest on.
    [Collection("Game")]
    public class GuildTests
    {
        Game g = Game.Get();
        /// <summary>
        /// Game is fetched before the component so that the server, login and Init are done before
        /// instance is read.
        /// </summary>
        ClientGuildComponent gc = ClientGuildComponent.instance;

        /// The tester's guild; a new one if it has none.
        GuildData Mine()
        {
            if (gc.myGuild == null) Create();
            return gc.myGuild;
        }

        /// <summary>
        /// The random eight-hex suffix keeps repeated creations from hitting the name-used error;
        /// the wait for the second shop matters because shop data arrives after the guild data.
        /// </summary>
        GuildData Create()
        {
            int mark = g.Mark();
            gc.RequestCreateGuild(3, "guild" + Guid.NewGuid().ToString("N").Substring(0, 8));
            GuildData guild = (GuildData)g.WaitFor("OnGuildData", mark);
            Until(() => guild.shops[1] != null);
            return guild;
        }

        static void Until(Func<bool> done)
        {
            // SpinUntil gives up after 5 s, and the assertion turns that into a test failure.
            Assert.True(SpinWait.SpinUntil(done, 5000));
        }

        [Fact]
        public void CreateGuildLoadsItAndRefusesEmptyOrTakenName()
        {
            GuildData guild = Create();
            Assert.Equal(UserData.instance.guild_id, guild.guildId);
            Assert.Equal((int)GuildRank.Master, UserData.instance.guild_rank);
            Assert.Equal(GuildRank.Master, (GuildRank)guild.members[UserData.instance.serial].guildRank);
            // A new guild has the master rank for its creator and two shops, of type 0 and type 1.
            Assert.Equal(new[] { 0, 1 }, guild.shops.Select(s => s.shopType));

            // An empty name and the name just taken are each expected to come back through
            // ShowErrorResult with their own result code.
            foreach (var bad in new[] { Tuple.Create("", ErrCode.InvalidName), Tuple.Create(guild.guildName, ErrCode.NameUsed) })
            {
                int mark = g.Mark();
                gc.RequestCreateGuild(1, bad.Item1);
                Assert.Equal((int)bad.Item2, ((PacketResult)g.WaitFor("ShowErrorResult", mark)).resCode);
            }

            int m = g.Mark();
            gc.RequestGuildData();
            GuildData again = (GuildData)g.WaitFor("OnGuildData", m);
            Assert.Equal(guild.guildId, again.guildId);
            // The reload keeps the icon value 3 that was passed at creation.
            Assert.Equal(3, again.guildIcon);
        }

        [Fact]
        public void SecondPlayerAppliesIsRefusedAcceptedRankedKickedAndQuits()
        {
            GuildData guild = Mine();
            int me = UserData.instance.serial;
            using (Host host = g.StartHost())
            {
                host.Send("LoginComponent.Login member pw");
                host.WaitFor("OnUserDataOK");
                // The host sends the raw request packet with the guild id; waiting on both sides
                // makes sure the tester's requester list is filled before it is read. Single fails
                // if more than one request is pending.
                Func<int> apply = () =>
                {
                    int mark = g.Mark(), hm0 = host.Mark();
                    host.Send("GuildComponent.SendSimplePkg " + (int)PIDGuild.c2sRequest + " " + guild.guildId);
                    host.WaitFor("OnGuildInRequest", hm0);
                    g.WaitFor("RecvRequester", mark);
                    return gc.myGuild.requester.Keys.Single();
                };
                int other = apply();
                int hm = host.Mark();
                gc.RefuseRequester(other);
                host.WaitFor("OnGuildInRequest", hm);
                Assert.Empty(gc.myGuild.requester);

                apply();
                hm = host.Mark();
                int m = g.Mark();
                // Accepting is expected to add the requester as a member and to send the host the
                // guild's data.
                gc.AcceptRequester(0);
                Assert.Equal(other, ((GuildMember)g.WaitFor("NewMember", m)).serial);
                host.WaitFor("OnGuildData GuildData guildId=" + guild.guildId, hm);

                // Not the master: the client sends nothing.
                hm = host.Mark();
                // The host is not master, so no packet leaves the host. The data request after it
                // gives a reply to wait on, which proves the command was processed before the rank
                // is checked.
                host.Send("GuildComponent.ChangeMaster " + other);
                host.Send("GuildComponent.RequestGuildData");
                host.WaitFor("OnGuildData", hm);
                Assert.Equal((int)GuildRank.Master, gc.myGuild.members[me].guildRank);

                m = g.Mark();
                gc.RankMember(other);
                // RankMember raises a normal member to Official.
                Assert.Equal((int)GuildRank.Official, ((GuildMember)g.WaitFor("NewRank", m)).guildRank);
                hm = host.Mark();
                gc.ChangeMaster(other);
                host.WaitFor("NewRank GuildMember guildRank=" + (int)GuildRank.Master, hm);
                // Handing over mastership drops the old master to Normal, and the host then hands
                // it back so that later tests still find the player as master.
                Assert.Equal((int)GuildRank.Normal, UserData.instance.guild_rank);
                host.Send("GuildComponent.ChangeMaster " + me);
                Until(() => UserData.instance.guild_rank == (int)GuildRank.Master);

                hm = host.Mark();
                m = g.Mark();
                gc.KickMember(other);
                Assert.Equal(other, (int)g.WaitFor("KickMember", m));
                // A kick shows as KickMember on the master's side and as QuitGuild on the host's
                // side.
                host.WaitFor("QuitGuild", hm);

                apply();
                hm = host.Mark();
                gc.AcceptRequester(other);
                host.WaitFor("OnGuildData", hm);
                m = g.Mark();
                host.Send("GuildComponent.QuitGuild");
                // A voluntary quit reaches the master as the same KickMember view as a kick.
                Assert.Equal(other, (int)g.WaitFor("KickMember", m));
                Assert.Equal(new[] { me }, gc.myGuild.members.Keys);
                g.Sync(); // the quit's log is in, before the next test reads the log
            }
        }

        [Fact]
        public void SettingsTextsAndBuildsChangeTheGuildAndItsLog()
        {
            GuildData guild = Mine();
            int mark = g.Mark();
            gc.ModifyDesc("we fight");
            gc.ModifyNotice("noon");
            // WaitFor returns the first NewGuildLog after the mark, and the test expects it to be
            // the notice change.
            GuildLog log = (GuildLog)g.WaitFor("NewGuildLog", mark);
            Assert.Equal((int)GuildLogType.Notice, log.log_type);
            Assert.Equal("noon", log.content);
            // Each option change is local until its Do call sends it: four steps give a saved join
            // option of 2, and thirty steps either way stop at the level limits from the constants
            // table.
            for (int i = 0; i < 4; i++) gc.ChangeJoinOpt(true);
            gc.ChangeJoinOptDo();
            for (int i = 0; i < 30; i++) gc.ChangeLvLimit(false);
            Assert.Equal(StaticData.GetConstVal("guild_member_lvmin"), guild.requesterLevelMin);
            for (int i = 0; i < 30; i++) gc.ChangeLvLimit(true);
            gc.ChangeLvLimitDo();
            gc.ChangeIcon(7);

            // A build of type t adds 100 * (t + 1); enough experience raises the level.
            int level = guild.guildLevel, exp = guild.guildExp, type = (GuildData.expLevelUp[level] - exp) / 100;
            long gold = guild.gold;
            mark = g.Mark();
            gc.RequestBuild(type);
            g.WaitFor("OnGuildGold", mark);
            // Gold arrives before the build log, so the check waits until the first log entry is a
            // build entry before looking at level and exp.
            Until(() => guild.logs[0].log_type == (int)GuildLogType.Build);
            Assert.Equal(level + 1, guild.guildLevel);
            Assert.Equal(exp + 100 * (type + 1) - GuildData.expLevelUp[level], guild.guildExp);
            Assert.Equal(gold + 100 * (type + 1), guild.gold);

            mark = g.Mark();
            gc.RequestGuildData();
            GuildData saved = (GuildData)g.WaitFor("OnGuildData", mark);
            // After the reload, every setting made above must come from the server, not just from
            // local state.
            Assert.Equal(new object[] { "we fight", "noon", 2, StaticData.GetConstVal("guild_member_lvmax"), 7, level + 1 },
                new object[] { saved.desc, saved.notice, saved.requesterJoinOpt, saved.requesterLevelMin, saved.guildIcon, saved.guildLevel });
        }

        [Fact]
        public void ShopBuyTakesThatShopsRowCountAndSkillUpgrades()
        {
            GuildData guild = Mine();
            foreach (GuildShopInfo info in new[] { GuildShopInfo.normal, GuildShopInfo.good })
            {
                // The normal shop sits at index 0 and the good shop at index 1, and each buy takes
                // the shop's last row.
                GuildShopData shop = guild.shops[info == GuildShopInfo.normal ? 0 : 1];
                int idx = shop.goodsId.Count - 1, before = shop.goodsRemain[idx];
                int mark = g.Mark();
                gc.GuildShopBuy(shop.shopType, idx);
                Assert.Equal(idx, (int)g.WaitFor("GuildShopRemainChanged", mark));
                // The remaining count drops by the item count of that row in the shop table, not
                // by one.
                Assert.Equal(before - info.shopItems[shop.goodsId[idx]].item.count, shop.goodsRemain[idx]);
                g.WaitFor("OnAddItem", mark);
            }
            int m = g.Mark();
            gc.RequestGuildData();
            GuildData saved = (GuildData)g.WaitFor("OnGuildData", m);
            Until(() => saved.shops[1] != null);
            // The last remaining count of each shop must survive a reload.
            Assert.Equal(guild.shops.Select(s => s.goodsRemain.Last()), saved.shops.Select(s => s.goodsRemain.Last()));

            m = g.Mark();
            gc.UpgradeGuildSkill(2, GuildSkill.table.Keys.First());
            Assert.Equal(2, (int)g.WaitFor("OnGuildSkill", m));
            // The check is made on the object loaded by the reload, which the skill reply is
            // expected to update in place.
            Assert.Equal(GuildSkill.table.Keys.First(), saved.skills[2]);
        }

        [Fact]
        public void GuildStageFightsStepByStepToItsLootAndDamageList()
        {
            GuildData guild = Mine();
            int mark = g.Mark();
            gc.GuildOpenMap(2001);
            Assert.Equal(2001, (int)g.WaitFor("GuildStageData", mark));
            int times = GameData.instance.playerData.GetGuildMapTimes(2001), damage = 0, fights = 0;
            // The loop stops once the stage state leaves 0. The cap of three fights keeps a stage
            // that never completes from looping forever, and the assertion below then fails.
            while (guild.GetGuildStageData(2001).state == 0 && fights++ < 3)
            {
                mark = g.Mark();
                gc.PrepareGuildPVE(2001);
                g.WaitFor("GuildMapTimes", mark);
                FightData fd = (FightData)g.WaitFor("OnFightData", mark);
                Assert.Equal(FightType.GUILD, fd.type);
                // The fight is played through the fight scene, which leads to the stage-complete
                // reply awaited next.
                FightScene.OnView("OnFightData", fd);
                var done = (PacketGuildStageComplete)g.WaitFor("OnRevGuildStageComplete", mark);
                Assert.True(fd.finalWin && done.totalDamage > 0);
                damage += done.totalDamage;
            }
            // Stage 2101 has two steps: one fight each.
            Assert.Equal(2, fights);
            // Each fight adds one to the player's count of runs on this map.
            Assert.Equal(times + 2, GameData.instance.playerData.GetGuildMapTimes(2001));

            mark = g.Mark();
            gc.RequestDamageList(2001);
            g.WaitFor("GuildDamageList", mark);
            // The damage list entry for the player must equal the sum of the totals reported for
            // each fight.
            Assert.Equal(damage, gc.dmgList.Single(d => d.user_serial == UserData.instance.serial).totalDamage);

            mark = g.Mark();
            gc.RequestLootList(2001);
            g.WaitFor("GuildLootList", mark);
            // Loot rows come in the same order as the map's guildDrop list.
            Assert.Equal(MapInfo.table[2001].guildDrop, gc.pkgLoot.lootList.Select(l => l.itemId));
            int item = MapInfo.table[2001].guildDrop[0];
            mark = g.Mark();
            gc.RequestWaitLoot(item, 2001);
            g.WaitFor("GuildLootList", mark);
            // After asking to wait for an item, the player is listed among that item's waiting
            // users.
            Assert.Contains(UserData.instance.serial, gc.pkgLoot.lootList.First(l => l.itemId == item).waitingUser.Select(w => w.user_serial));

            mark = g.Mark();
            gc.RequestLootLog();
            Assert.NotNull(((PacketGuildLootLog)g.WaitFor("GuildLootLog", mark)).lst);
            mark = g.Mark();
            gc.RequestOrz(UserData.instance.serial, 0);
            Assert.Equal("orz_times", g.WaitFor("OnTodayPropertyChanged", mark));
        }

        [Fact]
        public void GuildListIsSearchedByIdOrNamePart()
        {
            GuildData guild = Mine();
            int mark = g.Mark();
            gc.SendSimplePkg((int)PIDGuild.c2sGuildList, 0);
            g.WaitFor("RecvGuildList", mark);
            Assert.Contains(guild.guildId, gc.SearchGuild(guild.guildId.ToString()).Keys);
            Assert.Contains(guild.guildId, gc.SearchGuild(guild.guildName.Substring(2, 4)).Keys);
            Assert.Empty(gc.SearchGuild("no such guild"));
        }

        [Fact]
        public void OnlyTheMasterDismissesAndEveryMemberLeaves()
        {
            // This test uses a fresh guild instead of Mine, because it dismisses the guild.
            GuildData guild = Create();
            using (Host host = g.StartHost())
            {
                host.Send("LoginComponent.Login dismissed pw");
                host.WaitFor("OnUserDataOK");
                int mark = g.Mark();
                host.Send("GuildComponent.SendSimplePkg " + (int)PIDGuild.c2sRequest + " " + guild.guildId);
                g.WaitFor("RecvRequester", mark);
                int hm = host.Mark();
                gc.AcceptRequester(0);
                host.WaitFor("OnGuildData", hm);
                hm = host.Mark();
                // The dismiss request from a non-master is refused, and the data request after it
                // shows that the host is still in the guild.
                host.Send("GuildComponent.SendSimplePkg " + (int)PIDGuild.c2sDismiss + " 0");
                host.Send("GuildComponent.RequestGuildData");
                host.WaitFor("OnGuildData GuildData guildId=" + guild.guildId, hm);

                mark = g.Mark();
                gc.SendSimplePkg((int)PIDGuild.c2sDismiss, 0);
                g.WaitFor("GuildDismiss", mark);
                host.WaitFor("GuildDismiss", hm);
                // The host also sees its own guild_id change once the master dismisses the guild.
                host.WaitFor("OnMainPropertyChanged guild_id", hm);
                Assert.Null(gc.myGuild);
                Until(() => UserData.instance.guild_id == 0);
                gc.SendSimplePkg((int)PIDGuild.c2sGuildList, 0);
                // The first guild list received after the mark must no longer contain the
                // dismissed guild.
                Assert.DoesNotContain(guild.guildId, ((Dictionary<int, GuildData>)g.WaitFor("RecvGuildList", mark)).Keys);
            }
        }

        [Fact]
        public void GuildStagesComeWithTheGuildData()
        {
            Mine();
            int mark = g.Mark();
            gc.GuildOpenMap(2001);
            g.WaitFor("GuildStageData", mark);
            gc.RequestGuildData();
            GuildData again = (GuildData)g.WaitFor("OnGuildData", mark);
            // Opening a stage is expected to make it part of the guild data from the next load on.
            Until(() => again.guildStages.ContainsKey(2001));
        }

        static GuildMember Member(int serial, GuildRank rank, int level, int login)
        {
            return new GuildMember { serial = serial, guildRank = (int)rank, level = level, last_login_time = login };
        }

        [Fact]
        public void MembersSortByRankLevelLoginSerialAndTheFirstViceMasterIsAnOfficialElseAMember()
        {
            GuildData guild = new GuildData { guildName = "a", desc = "", notice = "" };
            foreach (GuildMember m in new[] { Member(5, GuildRank.Normal, 9, 0), Member(4, GuildRank.Normal, 9, 0), Member(3, GuildRank.Normal, 9, 7),
                Member(2, GuildRank.Official, 1, 0), Member(1, GuildRank.Master, 1, 0) })
                guild.members.Add(m.serial, m);
            // The master comes first, then the official. Among the normals, the later login puts 3
            // first, and with everything else equal, 4 comes before 5 by serial.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, guild.GetMemberSort().Select(m => m.serial));
            Assert.Equal(1, guild.GetOfficialCount());
            // GetFirstVp picks the official if there is one, otherwise some other member, and 0
            // when the guild is empty.
            Assert.Equal(2, guild.GetFirstVp());
            guild.members.Remove(2);
            Assert.Contains(guild.GetFirstVp(), new[] { 3, 4, 5 });
            guild.members.Clear();
            Assert.Equal(0, guild.GetFirstVp());

            // The short data carries only the member count.
            guild.members.Add(1, Member(1, GuildRank.Master, 1, 0));
            guild.members.Add(2, Member(2, GuildRank.Normal, 1, 0));
            var ms = new MemoryStream();
            guild.PackShortData(new BinaryWriter(ms));
            GuildData shortData = new GuildData();
            shortData.RestoreShortData(new BinaryReader(new MemoryStream(ms.ToArray())));
            // The short form carries no member entries, only their count, which GetMemCount
            // returns.
            Assert.Empty(shortData.members);
            Assert.Equal(2, shortData.GetMemCount());
        }

        [Fact]
        public void DamageListKeepsOneEntryAUserOrderedByItsBestTotal()
        {
            GuildData guild = new GuildData();
            Func<int, int, bool> add = (user, dmg) => guild.UpdateMemberDamage(new GuildMemberDamageData { user_serial = user, mapId = 1, totalDamage = dmg });
            // Null is rejected, and a lower total for a user already listed returns false and
            // changes nothing.
            Assert.False(guild.UpdateMemberDamage(null));
            Assert.True(add(1, 900) && add(2, 500) && add(3, 300));
            Assert.False(add(2, 400));
            Assert.True(add(3, 600) && add(4, 700));
            // One entry per user, sorted by total from highest down; user 3's later, higher total
            // moves it up.
            Assert.Equal(new[] { 1, 4, 3, 2 }, guild.dmgList[1].Select(d => d.user_serial));
            Assert.Equal(new[] { 900, 700, 600, 500 }, guild.dmgList[1].Select(d => d.totalDamage));
        }

        [Fact]
        public void BossMonstersFollowTheStageStepAndAStaleFightClaimIsFreed()
        {
            GuildData guild = new GuildData();
            GuildStageData st = new GuildStageData { mapId = 2001, stageId = 2101 };
            guild.guildStages[2001] = st;
            StageInfo si = StageInfo.table[2101];
            for (int step = 0; step < 2; step++)
            {
                st.fightStep = step;
                guild.CalMonsterID(2001);
                // monsterID is filled from the StageInfo row of the current fight step, one entry
                // per monster slot.
                Assert.Equal(Enumerable.Range(0, StaticData.GuildStageMonsterMaxCount).Select(i => si.monsterId[step, i]), st.monsterID);
            }
            // An id with no stage data is expected to pass without an exception.
            guild.CalMonsterID(9999);

            int now = mmo.Timer.TimestampNow();
            st.curFightUser = 7;
            // The claim started 5 s short of the prepare time, so it is still valid and the user
            // stays.
            st.curFightStartTime = now - StaticData.GuildStagePrepareTime + 5;
            st.CheckFightState();
            Assert.Equal(7, st.curFightUser);
            st.curFightState = 1;
            // With fight state 1 and 5 s past the fight time, the claim is stale, and the user,
            // state and start time are all reset to 0.
            st.curFightStartTime = now - StaticData.GuildStageFightTime - 5;
            st.CheckFightState();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { st.curFightUser, st.curFightState, st.curFightStartTime });
        }
    }
}

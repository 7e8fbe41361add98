using System.Collections.Generic;
using System.Linq;
using mmo;
using mmo.Client;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // The start jobs, run through GameClient and the stand-in server as the program joins them.
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void HandshakePingEchoAndServerGoingAway()
        {
            Game g = Game.Get();
            int mark = g.Mark();
            GameClient.instance.loginComponent.EchoServer();
            // An echo raises both the monitor callback and the view call.
            g.WaitFor("monitor.OnServerEcho", mark);
            g.WaitFor("OnServerEcho", mark);

            // A second connection of the framework's own to a server that stops.
            int port = TestPeer.FreePort();
            var server = Game.StartServer(port);
            var mon = new Monitor();
            var client = new ClientObject();
            client.monitor = mon;
            var views = new List<string>();
            // views is locked by both the writer and the reader. An entry gets the result code
            // appended when the parameter is a PacketResult, for example "OnVersionResult 0".
            client.objMonitor = (m, p) => { lock (views) views.Add(m + (p is PacketResult ? " " + ((PacketResult)p).resCode : "")); };
            client.SetServerConnectString("127.0.0.1:" + port);
            Assert.True(client.StartConnect());
            // The longer 15000 ms limit is for a server started by the test.
            TestPeer.WaitUntil(() => { lock (views) return views.Contains("OnVersionResult 0"); }, () => client.Update(10), "version result", 15000);
            server.Kill();
            TestPeer.WaitUntil(() => mon.calls.Contains("Disconnect"), () => client.Update(10), "disconnect", 15000);
            // Exactly Connect then Disconnect, with no failure callback in between.
            Assert.Equal(new[] { "Connect", "Disconnect" }, mon.calls);

            // Nothing listens there any more.
            var again = new ClientObject();
            var mon2 = new Monitor();
            again.monitor = mon2;
            again.SetServerConnectString("127.0.0.1:" + port);
            // The killed server's port now refuses, so only ConnectFail can follow.
            again.StartConnect();
            TestPeer.WaitUntil(() => mon2.calls.Contains("ConnectFail"), () => again.Update(10), "connect fail", 15000);
        }

        [Fact]
        public void AccountRequestsAreAnsweredAndABadNameRefused()
        {
            Game g = Game.Get();
            LoginComponent lc = GameClient.instance.loginComponent;
            int mark = g.Mark();
            lc.Register(new LoginInfo { loginName = "newuser", password = "pw" });
            g.WaitFor("monitor.OnRegisterOk", mark);
            // A two-letter name is refused with code 1, which reaches both the monitor and the
            // login result view.
            lc.Login(new LoginInfo { loginName = "ab", password = "pw" });
            Assert.Equal(1, g.WaitFor("monitor.OnLoginFail", mark));
            Assert.Equal(1, ((PacketResult)g.WaitFor("OnLoginRes", mark)).resCode);
            // Nothing is waited for after the update. The token login is answered 0, and the data
            // sync ends with OnDataOK.
            lc.UpdateAccount("renamed", "pw2");
            lc.LoginWithToken("tester", "token", "device");
            Assert.Equal(0, ((PacketResult)g.WaitFor("OnTokenLoginRes", mark)).resCode);
            g.WaitFor("OnDataOK", mark);
        }

        [Fact]
        public void ConsoleHostCallsComponentsAndPrintsTheViewCalls()
        {
            // The host takes text commands of the form Component.Method followed by arguments; its
            // output lines are what host.WaitFor matches.
            using (Host host = Game.Get().StartHost())
            {
                host.Send("LoginComponent.Login hostuser pw");
                host.WaitFor("OnUserDataOK");
                int mark = host.Mark();
                host.Send("GameData.GMSendCommand prop gold 77");
                host.WaitFor("OnMainPropertyChanged gold", mark);
                // a player with no guild
                host.Send("GameData.GMSendCommand prop guild_exp 5");
                host.WaitFor("OnMainPropertyChanged guild_exp", mark);
                host.Send("NoSuch.Method 1");
                // An unknown component and method comes back as an error line naming
                // ArgumentException.
                host.WaitFor("error ArgumentException", mark);
            }
        }

        [Fact]
        public void EnteringTheGameSyncsThePlayerAndItsProperties()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            // The shared client is already in the game as tester with five roles, and its props is
            // the same object as the client's "user" table.
            Assert.Equal("tester", gd.playerData.name);
            Assert.Equal(5, gd.playerData.roles.Count);
            Assert.Same(gd.playerData.props, GameClient.instance.propTable["user"]);

            int mark = g.Mark();
            gd.GMSendCommand("prop gold 1234");
            // OnMainPropertyChanged is given the changed property's name.
            Assert.Equal("gold", g.WaitFor("OnMainPropertyChanged", mark));
            Assert.Equal(1234, gd.playerData.gold);

            // A today property is set only on the client; "day 0" brings a day change with 0,
            // after which today's properties are empty.
            gd.playerData.today.props.SetProp("summon", 1, "");
            gd.GMSendCommand("day 0");
            Assert.Equal(0, g.WaitFor("DayChanged", mark));
            Assert.Empty(gd.playerData.today.props.properties);

            // Gold is zeroed only on the client; the "table" command brings the property table
            // again, and gold returns to 1234.
            gd.playerData.props.properties["gold"] = 0;
            gd.GMSendCommand("table");
            TestPeer.WaitUntil(() => gd.playerData.gold == 1234, null, "property table");
        }

        [Fact]
        public void EnteringAgainBringsTheStagesAndTheChatLists()
        {
            Game g = Game.Get();
            ClientChat chat = ClientChat.instance;
            using (Host host = g.StartHost())
            {
                host.Send("LoginComponent.Login listener pw");
                host.WaitFor("OnUserDataOK");
                int mark = g.Mark();
                chat.SendChatMsg((int)ChatChannel.ChatChannelWorld, 0, "before_entering", 0);
                g.WaitFor("ChatMsg", mark);
                // The host player whispers to the shared player by serial; the shared client
                // reports a new whisper target, whose serial is kept as other.
                host.Send("ClientChat.SendChatMsg " + (int)ChatChannel.ChatChannelWisper + " 0 psst " + GameData.instance.playerData.serial);
                int other = ((UserShortData)g.WaitFor("NewWisperTarget", mark)).serial;

                mark = g.Mark();
                // One stage fight, so stage 1001 shows played times after entering again.
                GameData.instance.RequestPveFight(1001);
                ConsoleHost.FightScene.OnView("OnFightData", g.WaitFor("OnFightData", mark));
                g.WaitFor("OnStageData", mark);

                // A client that has none of them gets them on entering again.
                chat.wipserMsgByUser.Clear();
                mark = g.Mark();
                GameClient.instance.loginComponent.Login(new LoginInfo { loginName = "tester", password = "pw" });
                // Logging in again must bring two ChatList view calls.
                TestPeer.WaitUntil(() => g.Since(mark).Count(v => v == "ChatList") == 2, null, "chat lists");
                Assert.Equal("before_entering", chat.chatMsg[0][0].chatMsg);
                Assert.Equal("psst", chat.wipserMsgByUser[other].Single().chatMsg);
                Assert.True(GameData.instance.playerData.stages[1001].times > 0);
            }
        }

        [Fact]
        public void GMValueAndNotifyPushTheirNotices()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            int mark = g.Mark();
            gd.GMSendCommand("value 3 7");
            // OnCommonValueChanged is given the value's index; the value itself is read from the
            // player data.
            Assert.Equal(3, g.WaitFor("OnCommonValueChanged", mark));
            Assert.Equal(7, gd.playerData.GetCommonValue(3));
            gd.GMSendCommand("notify 50201 2");
            // The notice holds a single item with the id and count from the command.
            ItemData item = ((List<ItemData>)g.WaitFor("NotifyItemsPanel", mark)).Single();
            Assert.Equal(new[] { 50201, 2 }, new[] { item.itemId, item.count });
        }

        [Fact]
        public void AnUnservedSimpleRequestIsAnsweredInvalid()
        {
            Game g = Game.Get();
            int mark = g.Mark();
            // An id the server does not serve is answered InvalidReq, echoing the request id and
            // parameter.
            GameData.instance.SimpleRequest(4999, 1, 0);
            SimpleResponse sr = (SimpleResponse)g.WaitFor("monitor.OnSimpleResponse", mark);
            Assert.Equal(new[] { 4999, 1, (int)ErrCode.InvalidReq }, new[] { sr.requestId, sr.requestParam, sr.responseCode });
        }

        [Fact]
        public void GMAddChangesThePropertyThenShowsTheDelta()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            int gold = gd.playerData.props.GetIntProp("gold");
            int mark = g.Mark();
            gd.GMSendCommand("add gold 5");
            // OnPropDelta carries the change, 5, while the stored gold rises by that amount.
            Assert.Equal(5, ((PacketProperty)g.WaitFor("OnPropDelta", mark)).propValue);
            Assert.Equal(gold + 5, gd.playerData.props.GetIntProp("gold"));
        }

        [Fact]
        public void GMMsgIsShownAsAServerMessage()
        {
            Game g = Game.Get();
            int mark = g.Mark();
            GameData.instance.GMSendCommand("msg going down soon");
            Assert.Equal("going down soon", ((PacketResult)g.WaitFor("ShowMsgFromServer", mark)).resMsg);
        }

        [Fact]
        public void GMTipReachesEveryPlayerOnline()
        {
            Game g = Game.Get();
            using (Host host = g.StartHost())
            {
                host.Send("LoginComponent.Login tipper pw");
                host.WaitFor("OnUserDataOK");
                host.Send("GameData.GMSendCommand tip double gold today");
                // The pump only sleeps: the tip sent by the host player must reach the shared
                // client's scroll list.
                TestPeer.WaitUntil(() => GameData.instance.listScrollTips.Contains("double gold today"), () => System.Threading.Thread.Sleep(10), "scroll tip");
            }
        }

        [Fact]
        public void HomeSceneBuildsTheHomeHeroesAndMovesThem()
        {
            Game g = Game.Get();
            HomeComponent home = HomeComponent.instance;
            // Waits until all five heroes are placed, split between defence and the walking table.
            TestPeer.WaitUntil(() => home.defenceHero.Count + home.heroTable.Count == 5, null, "home heroes");
            // Heroes 1 and 2 defend the home, the leader first; the others walk between buildings.
            Assert.Equal(new[] { 1, 2 }, home.defenceHero.Keys.OrderBy(k => k));
            Assert.Equal(1, home.defenceHeroLeader);
            Assert.Equal(new[] { 3, 4, 5 }, home.heroTable.Keys.OrderBy(k => k));
            // Waits from mark 0 for any hero.Move, allowing 15000 ms.
            Assert.NotNull(g.WaitFor("hero.Move", 0, 15000));
        }
    }
}

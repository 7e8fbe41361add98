/*
 * Drives the framework's client side over a real local socket. A LoginServer answers the login
 * protocol and records every request it handles, while Monitor records every client callback. Each
 * test pumps both ends by polling through TestPeer.WaitUntil: the client (or session) Update, then
 * server.conn.ProcessReceivedPacket so the server's handlers run. It then compares the ordered
 * lists of monitor calls, server entries and view method names. The tests that start a LoginServer
 * stop it in a finally block, so a failed assertion does not leave its listener bound.
 */
using System.Collections.Generic;
using mmo;
using mmo.Client;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Turns each client state callback into a short string in calls, in the order raised. The
    /// login failure entry keeps the code and the message; the register failure entry keeps only
    /// the code.
    /// </summary>
    class Monitor : IClientStateMonitor
    {
        /// <summary>
        /// Tests read this by index, so one extra or missing callback shifts every later position.
        /// </summary>
        public List<string> calls = new List<string>();
        public void OnConnect() { calls.Add("Connect"); }
        public void OnConnectFail() { calls.Add("ConnectFail"); }
        public void OnDisconnect() { calls.Add("Disconnect"); }
        public void OnLoginOk() { calls.Add("LoginOk"); }
        public void OnLoginFail(int code, string msg) { calls.Add("LoginFail " + code + " " + msg); }
        public void OnRegisterOk() { calls.Add("RegisterOk"); }
        public void OnRegisterFail(int code, string msg) { calls.Add("RegisterFail " + code); }
        public void OnServerEcho() { calls.Add("Echo"); }
        /// <summary>
        /// Response entries carry the request id, then the result code. For example, the first
        /// test's pushed packet with id 1001 and code 2 becomes "PkgResp 1001 2".
        /// </summary>
        public void OnPkgResp(PkgResponse pr) { calls.Add("PkgResp " + pr.reqPacketId + " " + pr.resCode); }
        public void OnSimpleResponse(SimpleResponse sr) { calls.Add("SimpleResp " + sr.requestId + " " + sr.responseCode); }
        public void OnDataOK() { calls.Add("DataOK"); }
    }

    // The server side of the framework's own login protocol.
    class LoginServer : TestPeer
    {
        /// <summary>
        /// Sent as the RandomSeed reply. The Version handler checks the client's sign against Seed
        /// % 10000, which is 4567 for this value.
        /// </summary>
        public const int Seed = 1234567;
        /// <summary>
        /// One entry per handled request, in arrival order; got[0] is the version check.
        /// </summary>
        public List<string> got = new List<string>();

        public LoginServer()
        {
            // The seed goes out as soon as the socket is ready, before any client request has
            // arrived.
            onReady = () => Reply(ProtocolId.RandomSeed, Seed, "");
            conn.AddPacketHandler((int)ProtocolId.Version, pk =>
            {
                var pr = (PacketResult)pk;
                // The version passes only if the sign in resCode checks out against the seed's
                // last four digits and resMsg equals Comm.verGame. Either mismatch is answered
                // with code 1.
                bool ok = Cryption.CheckVersionSign(pr.resCode, Seed % 10000) && pr.resMsg == Comm.verGame;
                got.Add("Version " + ok);
                Reply(ProtocolId.Version, ok ? 0 : 1, "");
                return 0;
            });
            conn.AddPacketHandler((int)ProtocolId.Login, pk =>
            {
                var info = ((PacketLogin)pk).info;
                got.Add("Login " + info.loginName + " " + info.password);
                // Any password except "secret" gets code 5. The "bad password" message is sent
                // with the success code too.
                Reply(ProtocolId.LoginResult, info.password == "secret" ? 0 : 5, "bad password");
                return 0;
            });
            conn.AddPacketHandler((int)ProtocolId.Register, pk =>
            {
                got.Add("Register " + ((PacketLogin)pk).info.loginName);
                Reply(ProtocolId.RegisterResult, 0, "");
                return 0;
            });
            conn.AddPacketHandler((int)ProtocolId.TokenLogin, pk =>
            {
                var t = (PacketToken)pk;
                got.Add("Token " + t.user_id + " " + t.user_token + " " + t.device_id);
                Reply(ProtocolId.TokenLoginResult, 0, "");
                return 0;
            });
            conn.AddPacketHandler((int)ProtocolId.UpdateAccount, pk =>
            {
                var info = ((PacketLogin)pk).info;
                got.Add("Update " + info.loginName + " " + info.password);
                Reply(ProtocolId.UpdateAccountResult, 0, "");
                return 0;
            });
            // ping and echo go straight back
            conn.AddPacketHandler((int)ProtocolId.Ping, pk => { got.Add("Ping"); conn.SendPacket(pk); return 0; });
            conn.AddPacketHandler((int)ProtocolId.Echo, pk => { got.Add("Echo"); conn.SendPacket(pk); return 0; });
        }

        /// <summary>
        /// The packet built for id is cast to PacketResult, so only ids whose packet type is a
        /// PacketResult can be passed here; any other type throws on the cast.
        /// </summary>
        public void Reply(ProtocolId id, int code, string msg)
        {
            var pr = (PacketResult)Packet.CreateById((int)id);
            pr.resCode = code;
            pr.resMsg = msg;
            conn.SendPacket(pr);
        }
    }

    public class ClientTests
    {
        static LoginInfo Account(string name, string password)
        {
            return new LoginInfo { loginName = name, password = password, curLocalDate = "" };
        }

        /// <summary>
        /// Walks one connection through the whole account flow in order. Several assertions index
        /// mon.calls and server.got, so the steps cannot be reordered without changing those
        /// indexes.
        /// </summary>
        [Fact]
        public void ClientObjectConnectsLogsInAndSyncsAccount()
        {
            var client = new ClientObject();
            var server = new LoginServer();
            var mon = new Monitor();
            var views = new List<string>();
            client.monitor = mon;
            // Records each view method name; the test compares the full list near the end, so any
            // extra view call fails it.
            client.objMonitor = (method, param) => views.Add(method);
            int loginOkEvents = 0;
            client.eventMgr.AddEventHandler((int)ClientEventId.LoginOK, e => loginOkEvents++);
            // One pump step gives the client an Update of 10 and lets the server handle whatever
            // has arrived.
            System.Action pump = () => { client.Update(10); server.conn.ProcessReceivedPacket(); };
            try
            {
                client.SetServerInfo("127.0.0.1", server.port);
                Assert.True(client.StartConnect());
                // Waiting for OnVersionResult rather than OnConnect means both the seed and the
                // version exchange are done before got[0] is read.
                TestPeer.WaitUntil(() => views.Contains("OnVersionResult"), pump, "version result");
                Assert.Equal(new[] { "Connect" }, mon.calls);
                Assert.Equal("Version True", server.got[0]);
                Assert.True(client.NetAvailable);

                // Login returns 0 here, while connected, and 1 after the disconnect at the end;
                // the server's answer arrives later through the pump.
                Assert.Equal(0, client.loginComponent.Login(Account("Hero", "secret")));
                TestPeer.WaitUntil(() => loginOkEvents == 1, pump, "login ok");
                // The server records "hero" although "Hero" was passed, so the name is lower-cased
                // before sending; UpdateAccount's "Renamed" is likewise checked as "renamed".
                Assert.Equal("Login hero secret", server.got[1]);
                Assert.Equal("LoginOk", mon.calls[1]);

                Assert.Equal(0, client.loginComponent.Login(Account("hero", "wrong")));
                // mon.calls already holds Connect and LoginOk, so a count of 3 means the failure
                // callback has arrived.
                TestPeer.WaitUntil(() => mon.calls.Count == 3, pump, "login fail");
                Assert.Equal("LoginFail 5 bad password", mon.calls[2]);

                Assert.Equal(0, client.loginComponent.Register(Account("newbie", "pw")));
                TestPeer.WaitUntil(() => mon.calls.Contains("RegisterOk"), pump, "register");

                // Token login and account update raise no Monitor callback, so these waits use the
                // view list and the server's record instead.
                client.loginComponent.LoginWithToken("u1", "tok", "dev");
                TestPeer.WaitUntil(() => views.Contains("OnTokenLoginRes"), pump, "token login");
                Assert.Contains("Token u1 tok dev", server.got);

                client.loginComponent.UpdateAccount("Renamed", "pw2");
                TestPeer.WaitUntil(() => server.got.Contains("Update renamed pw2"), pump, "update account");

                // curPing is static, so it is set to -1 first; any value of 0 or more then shows
                // this ping's answer was measured.
                LoginComponent.curPing = -1;
                client.loginComponent.PingServer();
                TestPeer.WaitUntil(() => LoginComponent.curPing >= 0, pump, "ping");

                client.loginComponent.EchoServer();
                TestPeer.WaitUntil(() => mon.calls.Contains("Echo"), pump, "echo");

                // Both packets are pushed by the server without a request, to check that the
                // client routes each one into its own monitor callback.
                var resp = (PacketResponse)Packet.CreateById((int)ProtocolId.PkgResp);
                resp.pr.reqPacketId = 1001;
                resp.pr.resCode = 2;
                server.conn.SendPacket(resp);
                var sresp = (PacketSimpleResponse)Packet.CreateById((int)ProtocolId.SimpleResponse);
                sresp.sr.requestId = 5001;
                sresp.sr.responseCode = 4;
                server.conn.SendPacket(sresp);
                // Only the second packet is waited for; the first is then asserted as already
                // delivered.
                TestPeer.WaitUntil(() => mon.calls.Contains("SimpleResp 5001 4"), pump, "responses");
                Assert.Contains("PkgResp 1001 2", mon.calls);

                // OnLoginRes appears twice, once for the accepted login and once for the refused
                // one. The update, ping and pushed responses add no view call.
                Assert.Equal(new[] { "OnConnect", "OnVersionResult", "OnLoginRes", "OnLoginRes", "OnRegisterRes",
                    "OnTokenLoginRes", "OnServerEcho" }, views);

                // Closing from the server end must reach the client as Disconnect. After that,
                // Login answers 1 instead of sending.
                server.conn.Shutdown();
                TestPeer.WaitUntil(() => mon.calls.Contains("Disconnect"), pump, "disconnect");
                Assert.Equal(1, client.loginComponent.Login(Account("hero", "secret")));
            }
            finally
            {
                client.StopSocket();
                server.Stop();
            }
        }

        /// <summary>
        /// Connects to a port that was found free and has no listener, so the attempt is refused.
        /// DoesNotContain matches whole entries, so "ConnectFail" does not count as "Connect".
        /// </summary>
        [Fact]
        public void RefusedConnectionReachesOnConnectFail()
        {
            var client = new ClientObject();
            var mon = new Monitor();
            client.monitor = mon;
            client.SetServerInfo("127.0.0.1", TestPeer.FreePort());
            client.StartConnect();
            TestPeer.WaitUntil(() => mon.calls.Contains("ConnectFail"), () => client.Update(10), "connect fail");
            Assert.DoesNotContain("Connect", mon.calls);
        }

        [Fact]
        public void ClientSessionReportsVersionAndPings()
        {
            // Registers the packet types by hand, since no ClientObject is built in this test.
            ProtocolBase.RegisterPackets();
            var server = new LoginServer();
            var session = new ClientSession();
            bool socketReady = false, versionOk = false;
            session.onSocketReady = () => socketReady = true;
            session.onVersionOK = () => versionOk = true;
            System.Action pump = () => { session.Update(10); server.conn.ProcessReceivedPacket(); };
            try
            {
                var connector = new NetConnector();
                Assert.True(connector.SetServerConnectString("127.0.0.1:" + server.port));
                // The connector's factory returns session.netConn, so the socket it opens feeds
                // that session's connection.
                Assert.True(connector.StartConnect(() => session.netConn));
                TestPeer.WaitUntil(() => versionOk, pump, "version ok");
                Assert.True(socketReady);
                Assert.Equal("Version True", server.got[0]);

                // a refused version is no version ok; the ping echo comes after that answer
                versionOk = false;
                server.Reply(ProtocolId.Version, 1, "");
                // the ping timer fires every 5 s of update time
                ClientSession.curPing = -1;
                session.Update(5000);
                TestPeer.WaitUntil(() => ClientSession.curPing >= 0, pump, "ping");
                Assert.Equal("Ping", server.got[1]);
                // The refused version answer was handled during the ping wait and did not set
                // versionOk again.
                Assert.False(versionOk);
                connector.StopSocket();
            }
            finally
            {
                server.Stop();
            }
        }
    }
}

/*
 * Starts the game setup that the game tests share. GameCollection kills the server process once
 * every test in the "Game" collection is done. Game.Get builds one Game for each process: it
 * starts the server, points the client's view and monitor hooks at Record, logs in, and blocks
 * until data is loaded. Each view call is appended to a locked list; tests take a Mark and then
 * WaitFor a name after it, so only calls made after that point count. Host runs the console client
 * as a second player: commands go to its stdin, and its "view " lines are collected the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using mmo;
using mmo.Client;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Every test class that uses Game is in this collection, so the server stops after them.
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameCollection>, IDisposable
    {
        public void Dispose()
        {
            // Game.shared is set only when some test called Game.Get, so nothing is killed if no
            // game test ran.
            if (Game.shared != null) Game.shared.server.Kill();
        }
    }

    // The program as the README starts it: the stand-in server in its own process, and
    // GameClient.instance (one a process) connected and logged in. Shared by every game-job test.
    public class Game : IClientStateMonitor
    {
        public static Game shared;
        /// <summary>
        /// Walks up from the test binaries folder until a folder with staticdata is found.
        /// </summary>
        public static string root = FindRoot();
        public Process server;
        public int port;
        readonly List<KeyValuePair<string, object>> views = new List<KeyValuePair<string, object>>();

        public static Game Get()
        {
            lock (typeof(Game))
            {
                if (shared == null) shared = new Game();
                return shared;
            }
        }

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "staticdata"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// The server gets its port, the static data folder and a player file as arguments, and
        /// this call blocks until the server prints its ready line.
        /// </summary>
        public static Process StartServer(int port)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
            var psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", dll, port,
                Path.Combine(root, "staticdata"), Path.Combine(root, "stubs/GameServer/player.txt")));
            psi.RedirectStandardOutput = true;
            Process p = Process.Start(psi);
            string line;
            // If the output ends before a ready line appears, the loop stops as well, and the
            // process is returned anyway.
            while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("GameServer ready")) { }
            // The rest of the redirected output is drained in the background so the server does
            // not block on a full pipe.
            p.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            return p;
        }

        /// <summary>
        /// The order matters: the data path and the hooks are set before Init so that calls made
        /// during Init are recorded, and the connect string is set before the client thread starts.
        /// </summary>
        Game()
        {
            port = TestPeer.FreePort();
            server = StartServer(port);
            StaticData.filePath = Path.Combine(root, "staticdata") + "/";
            GameClient c = GameClient.instance;
            c.objMonitor = Record;
            ClientHero.sendMessageToView = (m, p, hero) => Record("hero." + m, hero);
            HomeComponent.showDefenceTeam = true;
            HomeComponent.showRandHero = true;
            c.Init(this);
            // After each RefreshHomeHeroes, every home and defence hero gets its hero id as its
            // view, and this handler is added after Init.
            c.objMonitor += (m, p) => { if (m == "RefreshHomeHeroes") foreach (ClientHero ch in HomeComponent.instance.heroTable.Values.Concat(HomeComponent.instance.defenceHero.Values)) ch.view = ch.heroData.heroId; };
            c.SetServerConnectString("127.0.0.1:" + port);
            c.StartInNewThread();
            // The version result comes before login, and the generous 30 s covers server and
            // client start-up.
            WaitFor("OnVersionResult", 0, 30000);
            int mark = Mark();
            // Taking the mark before Login means a data-OK call from an earlier moment cannot
            // satisfy the wait.
            c.loginComponent.Login(new LoginInfo { loginName = "tester", password = "pw" });
            WaitFor("OnDataOK", mark, 30000);
        }

        /// A second player: the console host in its own process, connected to the same server.
        public Host StartHost()
        {
            return new Host(port);
        }

        /// <summary>
        /// Called from the client thread and from test threads alike, hence the lock.
        /// </summary>
        public void Record(string method, object param)
        {
            lock (views) views.Add(new KeyValuePair<string, object>(method, param));
        }

        public int Mark()
        {
            lock (views) return views.Count;
        }

        /// The first view call of that name at or after mark; fails after a few seconds.
        public object WaitFor(string method, int mark = 0, int ms = 5000)
        {
            // Polls every 10 ms; the assertion fails the test once ms has passed, so a call that
            // never comes cannot hang it.
            var sw = Stopwatch.StartNew();
            while (true)
            {
                lock (views)
                    for (int i = mark; i < views.Count; i++)
                        if (views[i].Key == method) return views[i].Value;
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting for view " + method);
                Thread.Sleep(10);
            }
        }

        /// Waits until every reply to what was sent before has been handled: the server answers
        /// in order, so its echo comes after them.
        public void Sync()
        {
            int mark = Mark();
            GameClient.instance.loginComponent.EchoServer();
            WaitFor("OnServerEcho", mark);
        }

        public List<string> Since(int mark)
        {
            lock (views) return views.Skip(mark).Select(v => v.Key).ToList();
        }

        /// <summary>
        /// Monitor callbacks are recorded with a "monitor." prefix, so they never match a view name
        /// such as OnServerEcho.
        /// </summary>
        public void OnConnect() { Record("monitor.OnConnect", null); }
        public void OnConnectFail() { Record("monitor.OnConnectFail", null); }
        public void OnDisconnect() { Record("monitor.OnDisconnect", null); }
        public void OnLoginOk() { Record("monitor.OnLoginOk", null); }
        public void OnLoginFail(int code, string msg) { Record("monitor.OnLoginFail", code); }
        public void OnRegisterOk() { Record("monitor.OnRegisterOk", null); }
        public void OnRegisterFail(int code, string msg) { Record("monitor.OnRegisterFail", code); }
        public void OnServerEcho() { Record("monitor.OnServerEcho", null); }
        public void OnPkgResp(PkgResponse pr) { Record("monitor.OnPkgResp", pr); }
        public void OnSimpleResponse(SimpleResponse sr) { Record("monitor.OnSimpleResponse", sr); }
        public void OnDataOK() { Record("monitor.OnDataOK", null); }
    }

    // The console host run as a process; its "view ..." lines are kept.
    public class Host : IDisposable
    {
        Process p;
        readonly List<string> lines = new List<string>();

        public Host(int port)
        {
            // The console host gets the server address and the static data folder; stdin is
            // redirected for Send and stdout for the view lines.
            var psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" 127.0.0.1:{1} \"{2}\"",
                Path.Combine(AppContext.BaseDirectory, "ConsoleHost.dll"), port, Path.Combine(Game.root, "staticdata")));
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            p = Process.Start(psi);
            // Output is read asynchronously, and only lines starting with "view " are kept, with
            // that five-character prefix cut off.
            p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("view ")) lock (lines) lines.Add(e.Data.Substring(5)); };
            p.BeginOutputReadLine();
            // The constructor returns only after the host has its version result, so commands sent
            // next reach a connected client.
            WaitFor("OnVersionResult", 0, 30000);
        }

        public int Mark()
        {
            lock (lines) return lines.Count;
        }

        public void Send(string line)
        {
            p.StandardInput.WriteLine(line);
            p.StandardInput.Flush();
        }

        /// The first view line at or after mark that starts with text; fails after a few seconds.
        public string WaitFor(string text, int mark = 0, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                lock (lines)
                    for (int i = mark; i < lines.Count; i++)
                        if (lines[i].StartsWith(text)) return lines[i];
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting for host view " + text);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that case
            // is ignored.
            try { p.Kill(); } catch (InvalidOperationException) { }
        }
    }
}

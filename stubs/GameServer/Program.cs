// Stand-in for the game server, not a rebuilt one: it listens on this machine with the
// project's own NetListener/NetConnection and protocol registrations, keeps one UserData per
// connection made from player.txt, and answers each request a client job sends with the reply
// packets that job's handlers take. It has no game rules of its own: where FenvaLia holds the
// server's side, it calls that.
// Usage: GameServer <port> [staticdata folder] [player file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using mmo;
using FenvaLia;

namespace GameServer
{
    public class Program
    {
        /// Every connection the server holds, so one player can reach another.
        public static List<Session> sessions = new List<Session>();
        public static string playerFile = "player.txt";

        public static void Init(string staticdataPath, string player)
        {
            StaticData.filePath = staticdataPath.TrimEnd('/') + "/";
            StaticData.LoadStaticDataTables();
            playerFile = player;
            ProtocolBase.RegisterPackets();
            Protocol.InitProtocol();
            ProtocolGuild.InitProtocol();
            FightNode.InitNodes();
            SkillMgr.RegisterSkills();
            BuffMgr.RegisterBuffs();
        }

        /// Starts listening and processes every connection's packets on its own thread.
        public static NetListener Start(int port)
        {
            NetListener listener = new NetListener();
            if (!listener.StartListen(port, () => new Session().conn))
                return null;
            new Thread(() =>
            {
                while (true)
                {
                    Session[] all;
                    lock (sessions) all = sessions.ToArray();
                    foreach (Session s in all)
                    {
                        if (!s.conn.alive) { lock (sessions) sessions.Remove(s); continue; }
                        s.conn.ProcessReceivedPacket();
                    }
                    Thread.Sleep(10);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: GameServer <port> [staticdata folder] [player file]");
                return 1;
            }
            string dir = AppContext.BaseDirectory;
            Init(args.Length > 1 ? args[1] : "staticdata", args.Length > 2 ? args[2] : Path.Combine(dir, "player.txt"));
            if (Start(int.Parse(args[0])) == null) return 1;
            Console.WriteLine("GameServer ready on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

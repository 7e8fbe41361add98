/*
 * Holds the socket fixtures used across these tests and checks the transport itself. PeerOwner
 * records what a NetConnection reports to its owner. TestPeer adds a listener on a free port and
 * hands every accepted socket to its single connection; it also provides WaitUntil, the polling
 * loop the tests wait with. The tests check that packets cross in both directions and that large
 * ones shrink on the wire. They also check that an unregistered id is reported without breaking
 * the stream, and that a compressed header declaring an oversized body closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using mmo;
using Xunit;

// The packet registry is one static dictionary; tests run one at a time so no test registers
// while another reads it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // One end of a connection; records what its owner is told.
    public class PeerOwner : SocketOwner
    {
        public NetConnection conn;
        /// <summary>
        /// Waits with a null pump still see these change, so they are set outside the test thread;
        /// volatile keeps the polling reads current.
        /// </summary>
        public volatile bool ready, closed;
        /// <summary>
        /// Incremented with Interlocked for the same reason; tests wait for an exact count.
        /// </summary>
        public int unregistered;
        /// <summary>
        /// Runs inside OnSocketReady after ready is set; LoginServer uses it to send its seed.
        /// </summary>
        public Action onReady;

        public PeerOwner() { conn = new NetConnection(this); }
        public void OnSocketReady() { ready = true; if (onReady != null) onReady(); }
        public void OnSocketClose() { closed = true; }
        public void OnUnregisterPacket() { Interlocked.Increment(ref unregistered); }
    }

    // The server end on 127.0.0.1: listens and accepts one connection.
    public class TestPeer : PeerOwner
    {
        public NetListener listener = new NetListener();
        public int port;

        public TestPeer()
        {
            port = FreePort();
            // The factory always returns this one conn, so a TestPeer serves one client
            // connection.
            Assert.True(listener.StartListen(port, () => conn));
        }

        /// <summary>
        /// The connection is shut down before the listener is stopped.
        /// </summary>
        public void Stop() { conn.Shutdown(); listener.StopSocket(); }

        // Below the ephemeral range, so no outgoing connection takes it before the server binds.
        public static int FreePort()
        {
            // Tries random ports from 20000 to 29999 (Next's upper bound is exclusive). A port is
            // returned once a listener can bind it and let it go; a SocketException means it is
            // taken, so another is tried.
            var rd = new Random();
            while (true)
            {
                int p = rd.Next(20000, 30000);
                try
                {
                    var l = new TcpListener(IPAddress.Any, p);
                    l.Start();
                    l.Stop();
                    return p;
                }
                catch (SocketException) { }
            }
        }

        // Polls pump until cond holds; fails after a few seconds.
        public static void WaitUntil(Func<bool> cond, Action pump, string what, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                // Fails with the waited-for name once ms milliseconds have passed. With a null
                // pump the loop only sleeps, for conditions that change outside the test thread.
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting for " + what);
                if (pump != null) pump();
                Thread.Sleep(5);
            }
        }
    }

    // A packet with any id, registered or not.
    class RawPacket : PacketSimple
    {
        /// <summary>
        /// Puts any id on the wire, with no registered type behind it; the test below uses 9199.
        /// </summary>
        public RawPacket(int id) { packetId = id; }
    }

    public class NetTests
    {
        [Fact]
        public void PacketsTravelBothWaysCompressedAndUnregistered()
        {
            ProtocolBase.RegisterPackets();
            var server = new TestPeer();
            var client = new PeerOwner();
            try
            {
                var serverGot = new List<Packet>();
                var clientGot = new List<Packet>();
                server.conn.AddPacketHandler((int)ProtocolId.Echo, pk => { serverGot.Add(pk); return 0; });
                server.conn.AddPacketHandler((int)ProtocolId.PropertiesMgr, pk => { serverGot.Add(pk); return 0; });
                client.conn.AddPacketHandler((int)ProtocolId.ShowMsg, pk => { clientGot.Add(pk); return 0; });

                var connector = new NetConnector();
                connector.SetServerInfo("127.0.0.1", server.port);
                Assert.True(connector.StartConnect(() => client.conn));
                // Both ends must report ready before anything is sent.
                TestPeer.WaitUntil(() => client.ready && server.ready, null, "connect");

                // small packet, client -> server
                var echo = (PacketSimple)Packet.CreateById((int)ProtocolId.Echo);
                echo.num = 77;
                client.conn.SendPacket(echo);

                // big packets (>= 256 bytes) travel compressed, both ways
                var big = (PacketResult)Packet.CreateById((int)ProtocolId.ShowMsg);
                big.resCode = 3;
                var sb = new System.Text.StringBuilder();
                // The numbers 0 to 399, each followed by a comma, give 1090 digits plus 400
                // commas, which is 1490 characters.
                for (int i = 0; i < 400; i++) sb.Append(i).Append(',');
                big.resMsg = sb.ToString();
                server.conn.SendPacket(big);
                // Checked after SendPacket: the reported size must be below the 1490-character
                // message, or the packet went out uncompressed.
                Assert.True(big.GetPacketSize() < big.resMsg.Length, "not compressed");

                var props = (PacketPropMgr)Packet.CreateById((int)ProtocolId.PropertiesMgr);
                props.propMgr = new PropMgr { tableName = "account" };
                // Sixty properties valued 0, 1000, … 59000 make a large packet from the client
                // side as well.
                for (int i = 0; i < 60; i++) props.propMgr.InitProp("p" + i, i * 1000);
                client.conn.SendPacket(props);

                // unregistered id reaches the owner, and the stream stays usable after it
                client.conn.SendPacket(new RawPacket(9199));
                var echo2 = (PacketSimple)Packet.CreateById((int)ProtocolId.Echo);
                echo2.num = 78;
                client.conn.SendPacket(echo2);

                // handlers only run from ProcessReceivedPacket
                TestPeer.WaitUntil(() => server.unregistered == 1, null, "unregistered packet");
                // The unregistered count rose with no pump, yet both handler lists must still be
                // empty after this extra 20 ms.
                Thread.Sleep(20);
                Assert.Empty(serverGot);
                Assert.Empty(clientGot);
                TestPeer.WaitUntil(() => serverGot.Count == 3 && clientGot.Count == 1,
                    () => { server.conn.ProcessReceivedPacket(); client.conn.ProcessReceivedPacket(); }, "packets");

                // serverGot is in send order: echo, properties, echo2; the raw packet in between
                // produced no handler call.
                Assert.Equal(77, ((PacketSimple)serverGot[0]).num);
                var gotProps = ((PacketPropMgr)serverGot[1]).propMgr;
                Assert.Equal("account", gotProps.tableName);
                Assert.Equal(60, gotProps.properties.Count);
                Assert.Equal(59000, gotProps.GetIntProp("p59"));
                Assert.Equal(78, ((PacketSimple)serverGot[2]).num);
                var gotBig = (PacketResult)clientGot[0];
                Assert.Equal(3, gotBig.resCode);
                Assert.Equal(big.resMsg, gotBig.resMsg);

                client.conn.Shutdown();
                // A shutdown on the client end must be seen by the server's owner as a close.
                TestPeer.WaitUntil(() => server.closed, null, "server sees close");
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ACompressedPacketDeclaringAHugeSizeClosesTheConnection()
        {
            var server = new TestPeer();
            try
            {
                using (var peer = new TcpClient("127.0.0.1", server.port))
                {
                    // Sixteen zero bytes compressed form a valid body. The length field is the
                    // body length plus 8, and the next int is the negated declared size, 64 << 20
                    // = 67108864.
                    byte[] body = Packet.Compress(new byte[16], 0, 16);
                    var bytes = new List<byte>(BitConverter.GetBytes(body.Length + 8));
                    bytes.AddRange(BitConverter.GetBytes(-(64 << 20)));    // 64 MB once uncompressed
                    bytes.AddRange(body);
                    peer.GetStream().Write(bytes.ToArray(), 0, bytes.Count);
                    // The server must drop the connection rather than go on with that declared
                    // size.
                    TestPeer.WaitUntil(() => server.closed, null, "server closes the connection");
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}

/*
 * Carries framed packets over one socket in both directions: received bytes are cut into packets
 * on a socket callback thread, and sent packets are written through a thread-pool chain. Incoming
 * packets are parsed into a locked queue, and the owner's thread drains it with
 * ProcessReceivedPacket, which calls the registered handlers. Outgoing packets are packed, queued
 * and sent one at a time; the isSending flag lets only one send chain run at once. AttachSocket
 * must be called before sending or receiving, because it creates the queues and buffer. Shutdown
 * clears the socket, and every path checks for that null before acting.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace mmo
{
    public class NetConnection
    {
        /// <summary>
        /// Time the connection object was created; the per-minute byte rates are averaged over the
        /// span since this moment.
        /// </summary>
        public DateTime dtOpen;
        private static Object connectionCountLock = new Object();
        /// <summary>
        /// Number of attached sockets across all connections; it is changed only under
        /// connectionCountLock, which also guards the isSending test-and-set in Send.
        /// </summary>
        public static int connectionCount = 0;
        private Socket socket;
        /// <summary>
        /// Set while a send chain is running, so that Send starts at most one thread-pool send at a
        /// time.
        /// </summary>
        volatile bool isSending = false;
        private byte[] recvBuffer;
        /// <summary>
        /// Number of bytes at the start of recvBuffer that have been received but not yet cut into
        /// packets.
        /// </summary>
        private int recvOffset = 0;
        private Queue sendQueue;
        /// <summary>
        /// Packed stream of the packet being written; it stays non-null until all of its bytes are
        /// sent, so a partial send resumes from sendOffset.
        /// </summary>
        private MemoryStream msSending = null;
        /// <summary>
        /// Number of bytes of msSending already accepted by the socket.
        /// </summary>
        private int sendOffset = 0;
        private Queue recvQueue;
        private SocketOwner owner_;
        public int totalBytesSend = 0;
        public int totalBytesRecv = 0;
        private DateTime dtLastReceivePacket = new DateTime();
        /// <summary>
        /// Handlers keyed by packet id; several handlers for one id are combined into one multicast
        /// delegate.
        /// </summary>
        private Dictionary<int, PacketHandler> handlerMap = new Dictionary<int, PacketHandler>();
        private PacketPreprocessor packetPreprocess = null;
        private PacketPostProcessor packetPostProcess = null;
        // The largest uncompressed size a compressed packet may declare; its buffer is allocated before it is read.
        const int MaxOriginalPacketLength = 4 * 1024 * 1024;
        public NetConnection(SocketOwner owner)
        {
            owner_ = owner;
            dtOpen = DateTime.Now;
        }

        /// <summary>
        /// Returns an empty string once the socket has been detached by Shutdown.
        /// </summary>
        public string RemoteAddress()
        {
            if (socket != null)
            {
                return socket.RemoteEndPoint.ToString();
            }
            return "";
        }
        /// <summary>
        /// Average bytes sent per minute since dtOpen, e.g. 6000 bytes over 2 minutes gives 3000.
        /// </summary>
        public int GetBpmSend()
        {
            return (int)((double)totalBytesSend / (DateTime.Now - dtOpen).TotalMinutes);
        }
        public int GetBpmRecv()
        {
            return (int)((double)totalBytesRecv / (DateTime.Now - dtOpen).TotalMinutes);
        }
        
        /// <summary>
        /// Resets the receive and send state for a new socket. The socket must be assigned before
        /// ReceivePacket, which returns at once if the socket is null.
        /// </summary>
        public void AttachSocket(Socket sock)
        {
            dtLastReceivePacket = DateTime.Now;
			recvBuffer = new byte[16384];
            sendQueue = new Queue();
            sendOffset = 0;
            isSending = false;
            recvQueue = new Queue();
            recvOffset = 0;
            socket = sock;
            lock (connectionCountLock)
            {
                connectionCount++;
            }
            // The owner is told the socket is ready before the first receive is posted.
            owner_.OnSocketReady();
            ReceivePacket();
        }
        public bool alive
        {
            get
            {
                return null != socket;
            }
        }
        /// <summary>
        /// Posts an async receive into the free tail of recvBuffer, after the recvOffset bytes
        /// already held; any failure to post closes the connection.
        /// </summary>
        void ReceivePacket()
        {
            try
            {
                if (null == socket)
                    return;
                socket.BeginReceive(recvBuffer, recvOffset, recvBuffer.Length - recvOffset, SocketFlags.None,
                    new AsyncCallback(ReceiveComplete), this);
            }
            catch (Exception)
            {
                Shutdown();
            }

        }

        /// <summary>
        /// Adds the received bytes to the buffer and extracts every complete packet now held. Each
        /// packet has an 8-byte header: total length at offset 0 and packet id at offset 4. The
        /// next receive is then posted.
        /// </summary>
        void ReceiveComplete(IAsyncResult ar)
        {
            try
            {
                if (null == socket)
                    return;
                int recvLen = socket.EndReceive(ar);
                // A zero-length read means the peer closed. The ReceivePacket call below then
                // returns because Shutdown cleared the socket.
                if (0 == recvLen)
                {
                    Shutdown();
                }
                else if (0 < recvLen)
                {
                    recvOffset += recvLen;
                    totalBytesRecv += recvLen;
                    do
                    {
                        // The header is not complete yet, so wait for more bytes.
                        if (recvOffset < 8)
                        {
                            break;
                        }
                        int packetLen = 0;
                        int packetId = 0;
                        packetLen = Packet.GetIntFromByteArray(recvBuffer, 0, 0);
                        packetId = Packet.GetIntFromByteArray(recvBuffer, 4, 0);
                        // A packet must at least hold its header and must fit in the 16384-byte
                        // buffer. Otherwise it could never be completed, so the connection is
                        // dropped.
                        if (packetLen < 8 || packetLen > recvBuffer.Length)
                        {
                            Packet.LogError("invalid packet length {0},{1}", packetLen, RemoteAddress());
                            Shutdown();
                            return;
                        }
                        byte[] oriData = recvBuffer;
                        int oriLen = packetLen;
                        if (packetLen <= recvOffset)
                        {
                            // A negative id marks a compressed body: its negation is the
                            // uncompressed size. For example, a header of 100 and -300 inflates
                            // the 92 bytes after the header into 300 bytes.
                            if (packetId < 0)
                            {
                                oriLen = -packetId;
                                if (oriLen < 8 || oriLen > MaxOriginalPacketLength)
                                {
                                    Packet.LogError("invalid packet length {0},{1}", oriLen, RemoteAddress());
                                    Shutdown();
                                    return;
                                }
                                Packet.LogError("recvLen={0},oriLen={1}", packetLen, oriLen);
                                try
                                {
                                    oriData = Packet.Decompress(recvBuffer, 8, packetLen - 8, oriLen);
                                    Packet.LogError("uncompress bytes={0}", oriData.Length);
                                    // The real packet id is taken from the header inside the
                                    // decompressed data.
                                    packetId = Packet.GetIntFromByteArray(oriData, 4, 0);
                                }
                                catch (Exception e)
                                {
                                    Packet.LogError(e.Message);
                                }
                            }
                            // Unknown ids are reported to the owner, and their bytes are still
                            // consumed below.
                            Packet pk = Packet.CreateById(packetId);
                            if (null == pk)
                            {
                                owner_.OnUnregisterPacket();
                            }
                            else
                            {
                                try
                                {
                                    pk.PrepareForRestore(oriData, oriLen);
                                    pk.Restore();


                                    // More than 1204 packets waiting unprocessed closes the
                                    // connection.
                                    if (AddReceivedPacket(pk) > 1204)
                                    {
                                        Packet.LogError("too many received packetes for user");
                                        Console.WriteLine("too many received packetes for user");
                                        Shutdown();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Packet.LogError("RestoreFailed {0},{1}", pk.packetId, e.Message);
                                    Console.WriteLine("RestoreFailed {0},{1}", pk.packetId, e.Message);
                                }
                            }

                            // Leftover bytes belong to the next packet, so they are moved to the
                            // front. For example, with 120 bytes buffered and a 100-byte packet,
                            // 20 bytes remain and parsing continues if they hold a full header.
                            if (recvOffset > packetLen)
                            {
                                Array.Copy(recvBuffer, packetLen, recvBuffer, 0, recvOffset - packetLen);
                                recvOffset -= packetLen;
                                if (recvOffset < 8)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // The buffer held exactly this packet, so it is emptied.
                                recvOffset = 0;
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    } while (true);
                }
            

                ReceivePacket();
            }
            catch (Exception)
            {
                Shutdown();
            }
        }
        /// <summary>
        /// Measured from attach or from the last queued packet, because AddReceivedPacket refreshes
        /// the timestamp.
        /// </summary>
        public double SecondsSinceLastPacket()
        {
            return (DateTime.Now - dtLastReceivePacket).TotalSeconds;
        }
        /// <summary>
        /// Queues a parsed packet for ProcessReceivedPacket and returns the queue length, which
        /// ReceiveComplete uses as a backlog limit.
        /// </summary>
        public int AddReceivedPacket(Packet pk)
        {
            dtLastReceivePacket = DateTime.Now;
            lock (recvQueue.SyncRoot)
            {
                recvQueue.Enqueue(pk);
            }
            return recvQueue.Count;
        }
        
        /// <summary>
        /// Closes both directions and detaches the socket. Socket errors during close are ignored
        /// so that detaching still happens.
        /// </summary>
        public void Shutdown()
        {
            if (null == socket)
                return;
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            // The socket is checked again under the lock, so connectionCount is decremented only
            // by the call that actually clears it.
            lock (connectionCountLock)
            {
                if (socket != null)
                {
                    socket = null;
                    connectionCount--;
                }
            }
            owner_.OnSocketClose();
        }

        /// <summary>
        /// Packs the packet if it has not been packed yet, then queues it and starts a send chain.
        /// Packing errors are logged and rethrown to the caller.
        /// </summary>
        public void SendPacket(Packet pk)
        {
			if (pk.bw==null)
			{
				try	{
					pk.PrepareForPack();
					pk.Pack();
					pk.RecalcSize();
				}catch(Exception e) {
                    Packet.LogError("Pack packet error. packetId={0}",pk.packetId);
                    Console.WriteLine("Pack packet error. packetId={0}", pk.packetId);
					throw e;
				}
			}
			
            // A packet passed after Shutdown is packed but not queued.
            if (null == socket)
                return;
            lock (sendQueue.SyncRoot)
            {
                sendQueue.Enqueue(pk);
            }
            Send();
        }

        /// <summary>
        /// Starts a thread-pool send only if none is running; the flag is tested and set in one
        /// locked step.
        /// </summary>
        void Send()
        {
            if (null == socket)
                return;
            lock (connectionCountLock)
            {
                if (isSending)
                    return;
                isSending = true;
            }
            ThreadPool.QueueUserWorkItem(SendThreadProc);
        }
        /// <summary>
        /// Continues a partially sent stream, or else takes the next queued packet and sends its
        /// stream from the start.
        /// </summary>
        void SendThreadProc(object state)
        {
            try
            {
                if (msSending != null)
                {
                    // GetBuffer exposes the stream's backing array; Length bounds the bytes sent,
                    // so unused capacity is not sent.
                    socket.BeginSend(msSending.GetBuffer(), sendOffset, (int)(msSending.Length - sendOffset), SocketFlags.None,
                        new AsyncCallback(SendComplete), this);
                }
                else
                {
                    Packet pk = null;
                    lock (sendQueue.SyncRoot)
                    {
                        if (sendQueue.Count > 0)
                        {
                            pk = sendQueue.Dequeue() as Packet;
                        }
                    }

                    if (pk != null)
                    {
                        sendOffset = 0;
                        msSending = pk.memStream;
                        socket.BeginSend(msSending.GetBuffer(), sendOffset, (int)(msSending.Length - sendOffset), SocketFlags.None,
                            new AsyncCallback(SendComplete), this);
                    }
                    else
                    {
                        // The flag is cleared before the queue is checked again. A packet queued
                        // while the flag was still set would otherwise be left unsent.
                        isSending = false;
                        lock (sendQueue.SyncRoot)
                        {
                            if (sendQueue.Count == 0)
                                return;
                        }
                        Send();
                    }
                }
            }
            catch (Exception)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Counts the bytes sent, drops the stream once it is fully sent or advances the offset on
        /// a partial send, then clears the flag and calls Send to continue the chain.
        /// </summary>
        void SendComplete(IAsyncResult ar)
        {
            try
            {
                if (null == socket)
                    return;
                int len = socket.EndSend(ar);
                if (0 > len)
                { 
                }
                else
                    totalBytesSend += len;

                if (len == msSending.Length - sendOffset)
                {
                    sendOffset = 0;
                    msSending = null;
                }
                else if (len > 0)
                {
                    sendOffset += len;
                }
                isSending = false;
                Send();
            }
            catch (Exception)
            {
                Shutdown();
            }
        }
        

        /// <summary>
        /// Called from the owner's loop; it dispatches at most ten queued packets per call and
        /// returns how many were counted.
        /// </summary>
        public int ProcessReceivedPacket()
        {
            if (null == socket)
                return 0;
            int pkCount = 0;
            try
            {
                while (pkCount < 10)
                {
                    Packet pk = null;
                    lock (recvQueue.SyncRoot)
                    {
                        if (recvQueue.Count > 0)
                        {
                            pk = recvQueue.Dequeue() as Packet;
                        }
                    }

                    if (pk != null)
                    {
                        try
                        {
                            if (handlerMap.ContainsKey(pk.packetId))
                            {
                                bool prepass = true;
                                if (packetPreprocess != null)
                                {
                                    // A non-zero preprocessor result skips the handler and the
                                    // postprocessor for this packet.
                                    if (0 != packetPreprocess(pk))
                                    {
                                        Packet.LogError("PacketProprocessFailed. {0},{1},{2}", pk.packetId, RemoteAddress(), DateTime.Now);
                                        Console.WriteLine("PacketProprocessFailed. {0},{1},{2}", pk.packetId, RemoteAddress(), DateTime.Now);
                                        prepass = false;
                                    }
                                }
                                if (prepass)
                                { 
                                    // Invoking a combined delegate runs every handler for the id;
                                    // only the last handler's return value reaches the
                                    // postprocessor.
                                    int ret = handlerMap[pk.packetId](pk);
                                    if (packetPostProcess != null)
                                    {
                                        packetPostProcess(pk, ret);
                                    }
                                }
                            }
                            else
                            {
                                Packet.LogError("PacketNoHandler {0},{1},{2}", pk.packetId, RemoteAddress(), DateTime.Now);
                                Console.WriteLine("PacketNoHandler {0},{1},{2}", pk.packetId, RemoteAddress(), DateTime.Now);
                            }
                            // Packets whose handling throws are logged and not counted, so they do
                            // not use up the limit of ten.
                            pkCount++;
                        }
                        catch (Exception e)
                        {
                            Packet.LogError("HandlerPacket Exception {0},{1},{2}", pk.packetId, RemoteAddress(),e.Message);
                            Console.WriteLine("HandlerPacket Exception {0},{1},{2},{3}", pk.packetId, RemoteAddress(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),e.Message);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ProcessReceivedPacket exception:" + e.Message);
                Console.WriteLine("netconnection {0},{1}", RemoteAddress(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return pkCount;
        }

        /// <summary>
        /// A second handler for the same id is chained after the first rather than replacing it.
        /// </summary>
        public void AddPacketHandler(int pkId, PacketHandler handler)
        {
            if (handlerMap.ContainsKey(pkId))
            {
                handlerMap[pkId] += handler;
            }
            else
                handlerMap[pkId] = handler;
        }
        /// <summary>
        /// Preprocessors are chained; when several are added, only the last one's return value
        /// decides whether the packet passes.
        /// </summary>
        public void AddPacketPreprocess(PacketPreprocessor handler)
        {
            packetPreprocess += handler;
        }
        public void AddPacketPostProcess(PacketPostProcessor handler)
        {
            packetPostProcess += handler;
        }
    }
};

using System.Net.Sockets;

namespace mmo.Client
{

	public class ClientSession : SocketOwner
	{
		TimerManager timerMgr = new TimerManager();

		public NetConnection netConn;

		// 事件委托
		public DelegateNoParam onSocketReady;

		public DelegateNoParam onVersionOK;

		public ClientSession()
		{
			netConn = new NetConnection(this);
			netConn.AddPacketHandler((int)ProtocolId.Ping, OnPkgPing);
			netConn.AddPacketHandler((int)ProtocolId.Echo, OnPkgEcho);
			netConn.AddPacketHandler((int)ProtocolId.Version, OnPkgVersionResult);
			netConn.AddPacketHandler((int)ProtocolId.RandomSeed, OnPkgRandomSeed);
		}

		int OnPkgRandomSeed(Packet pk)
		{
			// 受到了服务器发来的RandomSeed后，现在要发送第一个PacketVersion
			System.Console.WriteLine("OnPkgRandomSeed");
			PacketResult pr = (PacketResult)pk;
			versionSignBase = pr.resCode % 10000;
			PacketResult prSend = (PacketResult)Packet.CreateById((int)ProtocolId.Version);
			prSend.resMsg = Comm.verGame;
			prSend.resCode = Cryption.GenVersionSign(versionSignBase);

			netConn.SendPacket(prSend);
			return -1;
		}

		public void OnSocketReady()
		{
			// 建立一个定时器，定时向服务器发送 ping 包
			timerMgr.AddTimer(5000, OnTimerPing);
			System.Console.WriteLine("Connected!");
			// 产生一个连接完成的事件
			if (null != onSocketReady)
				onSocketReady();
		}

		void OnTimerPing(int timerId)
		{
			PingServer();
		}

		public void OnSocketClose()
		{
			System.Console.WriteLine("connection closed.");
		}

		public void OnUnregisterPacket()
		{
			System.Console.WriteLine("UnregisterPacket");
		}



		int versionSignBase = 0;

		int OnPkgVersionResult(Packet pk)
		{
			PacketResult pr = (PacketResult)pk;
			System.Console.WriteLine("VersionResult {0},{1}", pr.resCode, pr.resMsg);
			// Result code 0 is an accepted version.
			if (0 == pr.resCode && null != onVersionOK)
				onVersionOK();
			return -1;
		}

		/// <summary>
		/// 注意这个调用应该处于线程之外的线程里
		/// </summary>
		/// <param name="deltaTime">与上次调用此方法相隔的毫秒数</param>
		public void Update(int deltaTime)
		{
			timerMgr.Update(deltaTime);
			// 处理收到的包
			netConn.ProcessReceivedPacket();
		}

		void PingServer()
		{
			PacketInt64 ping = (PacketInt64)Packet.CreateById((int)ProtocolId.Ping);
			ping.num = System.DateTime.Now.Ticks;
			netConn.SendPacket(ping);
		}

		/// <summary>
		/// 计算延时
		/// </summary>
		int OnPkgPing(Packet pk)
		{
			PacketInt64 ping = (PacketInt64)pk;
			curPing = (System.DateTime.Now.Ticks - ping.num) / System.TimeSpan.TicksPerMillisecond;
			return -1;
		}

		int echoValue = 0;
		public void EchoServer()
		{
			echoValue++;
			PacketSimple echo = (PacketSimple)Packet.CreateById((int)ProtocolId.Echo);
			echo.num = echoValue;
			netConn.SendPacket(echo);
		}

		/// <summary>
		/// 心跳测试用
		/// </summary>
		int OnPkgEcho(Packet pk)
		{
			return -1;
		}
		/// <summary>
		/// Static and separate from LoginComponent.curPing.
		/// </summary>
		public static long curPing = 0;	//ms
	}
}

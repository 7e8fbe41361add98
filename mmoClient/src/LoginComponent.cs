/*
 * Handles the connection handshake, login, registration and liveness checks for a ClientObject,
 * which adds it in its constructor. On attach it subscribes to the connection events, registers
 * packet handlers and starts a five-second ping timer. The server's RandomSeed packet triggers the
 * Version reply; login and register are sent only while the connection is alive, and results reach
 * the monitor and then the view. Ping replies update the static curPing, and echo replies are
 * matched against the last value sent.
 */
using System;
using System.Net.Sockets;

namespace mmo.Client
{
	public class LoginComponent : ClientComponent
	{
		public override void OnAttach()
		{
			// 这里增加登陆相关的处理函数
			owner.eventMgr.AddEventHandler((int)ClientEventId.Connected, OnConnect);
			owner.eventMgr.AddEventHandler((int)ClientEventId.ConnectFail, OnConnectFail);
			owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
			owner.eventMgr.AddEventHandler((int)ClientEventId.UnregisterPacket, OnUnregisterPacket);

			owner.netConn.AddPacketHandler((int)ProtocolId.Ping, OnPkgPing);
			owner.netConn.AddPacketHandler((int)ProtocolId.Echo, OnPkgEcho);
			owner.netConn.AddPacketHandler((int)ProtocolId.TokenLoginResult, OnPkgTokenLoginRes);
			owner.netConn.AddPacketHandler((int)ProtocolId.RegisterResult, OnPkgRegisterRes);
			owner.netConn.AddPacketHandler((int)ProtocolId.LoginResult, OnPkgLoginRes);
			owner.netConn.AddPacketHandler((int)ProtocolId.UpdateAccountResult, OnPkgUpdateAccountRes);
			owner.netConn.AddPacketHandler((int)ProtocolId.Version, OnPkgVersionResult);
			owner.netConn.AddPacketHandler((int)ProtocolId.RandomSeed, OnPkgRandomSeed);

			//5秒ping一次
			owner.timerMgr.AddTimer(1000 * 5, OnTimer);
		}

		void OnTimer(int timerId)
		{
			PingServer();
		}

		//由OnPkgRandomSeed设置
		int versionSignBase = 0;

		int OnPkgRandomSeed(Packet pk)
		{
			// 受到了服务器发来的RandomSeed后，现在要发送第一个PacketVersion
			PrintLog("OnPkgRandomSeed");
			PacketResult pr = (PacketResult)pk;
			// Kept between 0 and 9999 for non-negative seeds, e.g. resCode 123456 gives 3456; a
			// negative resCode gives a negative remainder.
			versionSignBase = pr.resCode % 10000;
			// Version uses the PacketResult layout: resMsg carries Comm.verGame and resCode the
			// sign derived from the seed.
			PacketResult prSend = (PacketResult)Packet.CreateById((int)ProtocolId.Version);
			prSend.resMsg = Comm.verGame;
			prSend.resCode = Cryption.GenVersionSign(versionSignBase);

			owner.netConn.SendPacket(prSend);
			return -1;
		}

		/// <summary>
		/// Runs when Update calls eventMgr.ProcessEvent, so on the thread calling Update.
		/// </summary>
		void OnConnect(int evt)
		{
			PrintLog("OnConnect");
			if (null != owner.monitor)
			{
				owner.monitor.OnConnect();
			}
			owner.NotifyView("OnConnect", null);
		}

		void OnConnectFail(int evt)
		{
			PrintLog("Connect failed.");
			if (null != owner.monitor)
				owner.monitor.OnConnectFail();
			owner.NotifyView("OnConnectFail", null);
		}

		void OnDisconnect(int evt)
		{
			PrintLog("Disconnected.");
			if (null != owner.monitor)
				owner.monitor.OnDisconnect();
			owner.NotifyView("OnDisconnect", null);
		}

		/// <summary>
		/// Only logged and forwarded to the view; the monitor has no version callback.
		/// </summary>
		int OnPkgVersionResult(Packet pk)
		{
			PacketResult pr = (PacketResult)pk;
			Console.WriteLine("VersionResult {0},{1}", pr.resCode, pr.resMsg);

			owner.NotifyView("OnVersionResult", pr);
			return -1;
		}

		void OnUnregisterPacket(int evt)
		{
			PrintLog("Unregistered packet.");
		}

		/// <summary>
		/// 使用用户名密码方式向服务器发送登陆信息
		/// </summary>
		public int Login(LoginInfo loginInfo)
		{
			// Returns 0 when the packet was handed to netConn, 1 when the connection is not alive;
			// the outcome arrives later in OnPkgLoginRes.
			if (owner.NetAvailable)
			{
				PacketLogin plogin = (PacketLogin)Packet.CreateById((int)ProtocolId.Login);
				plogin.info = loginInfo;

				// 发送登录消息
				owner.netConn.SendPacket(plogin);
				return 0;
			}
			else
				return 1;
		}

		public int Register(LoginInfo loginInfo)
		{
			if (owner.NetAvailable)
			{
				PacketLogin reg = (PacketLogin)Packet.CreateById((int)ProtocolId.Register);
				reg.info = loginInfo;

				// 发送注册消息
				owner.netConn.SendPacket(reg);
				return 0;
			}
			else
				return 1;
		}

		int OnPkgRegisterRes(Packet pk)
		{
			PacketResult pr = (PacketResult)pk;
			if (null != owner.monitor)
			{
				if (pr.resCode == 0)
					owner.monitor.OnRegisterOk();
				else
					owner.monitor.OnRegisterFail(pr.resCode, pr.resMsg);
			}
			owner.NotifyView("OnRegisterRes", pr);
			return -1;
		}

		/// <summary>
		/// 返回登录结果
		/// </summary>
		int OnPkgLoginRes(Packet pk)
		{
			// Only resCode 0 records the LoginOK event and calls OnLoginOk; any other code goes to
			// OnLoginFail with the server's message.
			PacketResult pr = (PacketResult)pk;
			System.Console.WriteLine("Login result: code={0}, msg={1}", pr.resCode, pr.resMsg);

			if (0 == pr.resCode)
			{
				owner.eventMgr.AddEvent((int)ClientEventId.LoginOK);
			}

			if (null != owner.monitor)
			{
				if (pr.resCode == 0)
				{
					owner.monitor.OnLoginOk();
				}
				else
				{
					owner.monitor.OnLoginFail(pr.resCode, pr.resMsg);
				}
			}
			owner.NotifyView("OnLoginRes", pr);
			return -1;
		}

		/// <summary>
		/// Relies on the packet created for UpdateAccount already having an info object; it does
		/// not check NetAvailable, and the result is only logged.
		/// </summary>
		public void UpdateAccount(string newAccount, string newPassword)
		{
			PacketLogin up = (PacketLogin)Packet.CreateById((int)ProtocolId.UpdateAccount);
			up.info.loginName = newAccount;
			up.info.password = newPassword;
			owner.netConn.SendPacket(up);
		}

		int OnPkgUpdateAccountRes(Packet pk)
		{
			PacketResult pr = (PacketResult)pk;
			System.Console.WriteLine("Update account result: code={0}, msg={1}", pr.resCode, pr.resMsg);
			return -1;
		}

		/// <summary>
		/// 向服务器发送ping包
		/// </summary>
		public void PingServer()
		{
			// Sends the current tick count, which OnPkgPing expects back in the reply.
			PacketInt64 ping = (PacketInt64)Packet.CreateById((int)ProtocolId.Ping);
			ping.num = DateTime.Now.Ticks;
			owner.netConn.SendPacket(ping);
		}

		/// <summary>
		/// 计算延时
		/// </summary>
		int OnPkgPing(Packet pk)
		{
			PacketInt64 ping = (PacketInt64)pk;
			// A tick is 100 ns, so 10,000 per millisecond: a reply 800,000 ticks after sending
			// gives curPing 80.
			curPing = (DateTime.Now.Ticks - ping.num) / TimeSpan.TicksPerMillisecond;
			return -1;
		}

		/// <summary>
		/// Only a reply carrying the latest value counts: after sending 1 and 2, a reply of 1 is
		/// ignored and a reply of 2 reaches the monitor and view.
		/// </summary>
		int echoValue = 0;
		public void EchoServer()
		{
			echoValue++;
			PacketSimple echo = (PacketSimple)Packet.CreateById((int)ProtocolId.Echo);
			echo.num = echoValue;
			owner.netConn.SendPacket(echo);
		}

		/// <summary>
		/// 心跳测试用
		/// </summary>
		int OnPkgEcho(Packet pk)
		{
			PacketSimple echo = (PacketSimple)pk;

			if (echo.num == echoValue)
			{
				if (null != owner.monitor)
				{
					owner.monitor.OnServerEcho();
				}
				owner.NotifyView("OnServerEcho", null);
			}
			return -1;
		}


		/// <summary>
		/// The result goes only to the view, as the raw packet, through OnPkgTokenLoginRes.
		/// </summary>
		public void LoginWithToken(string user_id, string user_token, string device_id)
		{
			PacketToken ps = Packet.CreateById((int)ProtocolId.TokenLogin) as PacketToken;
			ps.user_id = user_id;
			ps.user_token = user_token;
			ps.device_id = device_id;
			owner.netConn.SendPacket(ps);
		}

		int OnPkgTokenLoginRes(Packet pk)
		{
			owner.NotifyView("OnTokenLoginRes", pk);
			return -1;
		}

		/// <summary>
		/// Static, so all LoginComponent instances share the last measured round trip.
		/// </summary>
		public static long curPing = 0;	//ms
	}
}

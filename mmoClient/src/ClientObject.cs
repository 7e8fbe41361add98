/*
 * ClientObject ties together the network connection, a timer manager, an event manager, the
 * property tables and the component map inherited from ComponentManager. Callers set the server
 * address and call StartConnect, or StartInNewThread to also run a loop that calls Update about
 * every 50 ms. Socket callbacks only record ClientEventId events on eventMgr, which Update
 * dispatches before timers, received packets and component updates. Response packets go to every
 * component and then to the optional monitor, and view updates go through objMonitor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace mmo.Client
{
	/// <summary>
	/// objMonitor receives a method name such as "OnLoginRes" and its payload, which may be null.
	/// </summary>
	public delegate void DelegateData2View(string methodName, object param);

	public delegate void DelegatePrintLog(string str);

	/// <summary>
	/// 客户端对象
	/// </summary>
	public class ClientObject : ComponentManager, SocketOwner
	{
		public TimerManager timerMgr = new TimerManager();
		public EventManager eventMgr = new EventManager();
		public Dictionary<string, PropMgr> propTable = new Dictionary<string, PropMgr>();

		// 如果不为null，ClientObject将调用此成员来更新对应的视图
		public DelegateData2View objMonitor = null;

		public int svrId = 0;

		// 网络连接对象是客户端对象的一个成员而不是子组件
		NetConnection netConn_;
		public NetConnection netConn
		{
			get { return netConn_; }
		}
		// 与上层逻辑的接口，主要查询异步操作的结果
		public IClientStateMonitor monitor;

		// 由StartConnect创建的socket
		Socket socket;

		string serverIpAddress;
		int svrPort;

		
		bool authorized_;

		public bool authorized
		{
			get { return authorized_; }
			private set { authorized_ = value; }
		}


		LoginComponent loginComponent_;
		public LoginComponent loginComponent
		{
			get { return loginComponent_; }
			private set { loginComponent_ = value; }
		}


		DataComponent dataComponent_;
		public DataComponent dataComponent
		{
			get { return dataComponent_; }
			set { dataComponent_ = value; }
		}

		/// <summary>
		/// LoginComponent.OnAttach registers handlers on netConn and eventMgr, so both must exist
		/// before the component is added.
		/// </summary>
		public ClientObject()
		{
			// 由于基类必须要有无参数构造函数，所以这里使用NetConnection(this)
			// 比较妥当的作法是使用IBaseComponent类型的参数
			netConn_ = new NetConnection(this);
			netConn_.AddPacketHandler((int)ProtocolId.PkgResp, OnPkgResp);
			netConn_.AddPacketHandler((int)ProtocolId.SimpleResponse, OnPkgSimpleResponse);

			ProtocolBase.RegisterPackets();

			// 把LoginComponent添加进来处理登录逻辑
			loginComponent = new LoginComponent();
			AddComponent("LoginComponent", loginComponent);
		}

		// 把数据通知给视图
		public void NotifyView(string method, object param)
		{
			if (null != objMonitor)
				objMonitor(method, param);
			else
				PrintLog("NoDataMonitor " + method);
		}

		/// <summary>
		/// Every entry in compTab must be a ClientComponent, since the cast result is used without
		/// a check; components are notified before the monitor.
		/// </summary>
		int OnPkgResp(Packet pk)
		{
			PacketResponse rcpk = pk as PacketResponse;
			// 把通知转发给所有的Component
			foreach(IBaseComponent comp in compTab.Values)
			{
				(comp as ClientComponent).OnPkgResp(rcpk.pr);
			}

			if (null != monitor)
				monitor.OnPkgResp(rcpk.pr);
			return -1;
		}

		int OnPkgSimpleResponse(Packet pk)
		{
			PacketSimpleResponse rcpk = pk as PacketSimpleResponse;

			// 把通知转发给所有的Component
			foreach (IBaseComponent comp in compTab.Values)
			{
				(comp as ClientComponent).OnSimpleResp(rcpk.sr);
			}

			if (null != monitor)
				monitor.OnSimpleResponse(rcpk.sr);
			return -1;
		}

		/// <summary>
		/// The Connected event is handled when Update calls eventMgr.ProcessEvent, where
		/// LoginComponent.OnConnect informs the monitor and view.
		/// </summary>
		public void OnSocketReady()
		{
			System.Console.WriteLine("Connected!");

			eventMgr.AddEvent((int)ClientEventId.Connected);
		}

		public void OnSocketClose()
		{
			eventMgr.AddEvent((int)ClientEventId.Disconnected);
			System.Console.WriteLine("connection closed.");
		}

		/// <summary>
		/// 收到未注册的包时被调用
		/// </summary>
		public void OnUnregisterPacket()
		{
			eventMgr.AddEvent((int)ClientEventId.UnregisterPacket);
		}

		// 供外界来调用，理论上不建议放在timer回调里，而是放在线程里，这时候就不存在低频的问题
		public void Update(int deltaTime)
		{
			// Event handlers, timers and component updates all run on the thread calling Update,
			// in this order.
			eventMgr.ProcessEvent();

			timerMgr.Update(deltaTime);

			// 处理收到的包
			netConn.ProcessReceivedPacket();

			// 执行其他组件
			UpdateComponents(deltaTime);
		}

		public void SetServerInfo(string serverIp, int serverPort)
		{
			serverIpAddress = serverIp;
			svrPort = serverPort;
		}

		public bool SetServerConnectString(string connStr)
		{
			try
			{
				string[] ary = connStr.Split(':');
				serverIpAddress = ary[0];
				svrPort = Convert.ToInt32(ary[1]);
				return true;
			}
			catch (System.Exception exp)
			{
				System.Console.WriteLine(exp.Message);
				return false;
			}
		}

		/// <summary>
		/// True means only that the connect attempt was started; its outcome is reported later
		/// through ConnectComplete.
		/// </summary>
		public bool StartInNewThread()
		{
			// 创建一个线程用来每隔一段时间（可以设定为比较低的值，例如10ms）更新一次逻辑状态
			if (StartConnect())
			{
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc));
				thread.Start();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// deltaTime passed to Update is the time since the previous Update began, so it includes
		/// the sleep. If Update takes 20 ms the loop sleeps 30 ms; if it takes 60 ms it does not
		/// sleep.
		/// </summary>
		void ThreadProc()
		{
			int framesleep = 50; // 50ms每帧

			long oldTime = DateTime.Now.Ticks;
			while (running)
			{
				int deltaTime = (int)((DateTime.Now.Ticks - oldTime) / TimeSpan.TicksPerMillisecond);

				oldTime = DateTime.Now.Ticks;
				Update(deltaTime);

				deltaTime = (int)((DateTime.Now.Ticks - oldTime) / TimeSpan.TicksPerMillisecond);
				if (deltaTime < framesleep)
				{
					System.Threading.Thread.Sleep(framesleep - deltaTime);
				}
			}
		}

		/// <summary>
		/// The loop ends after its current pass; the socket is left open.
		/// </summary>
		public void StopThread()
		{
			running = false;
		}

		/// <summary>
		/// Returns true as soon as BeginConnect is issued; DNS or socket setup failures are caught,
		/// raise ConnectFail and return false.
		/// </summary>
		public bool StartConnect()
		{
			try
			{
				// Only the first resolved address is used; the socket takes its address family.
				IPAddress ipAddres = System.Net.Dns.GetHostAddresses(serverIpAddress)[0];
				IPEndPoint ipe = new IPEndPoint(ipAddres, svrPort);

				socket = new Socket(ipAddres.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.BeginConnect(ipe, new AsyncCallback(ConnectComplete), this);   // 这里需要一个回调方法
			}
			catch (System.Exception exp)
			{
				System.Console.WriteLine(exp.Message);
				socket = null;
				eventMgr.AddEvent((int)ClientEventId.ConnectFail);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs as the BeginConnect callback; a null socket means StopSocket ran first, so the
		/// result is dropped.
		/// </summary>
		private void ConnectComplete(IAsyncResult ar)
		{
			try
			{
				// 当前大厅的socket有可能已经被释放
				if (null == socket) return;
				socket.EndConnect(ar);
				// 开始读
				netConn.AttachSocket(socket);
			}
			catch (System.Exception exp)
			{
				System.Console.WriteLine(exp.Message);
				socket = null;
				eventMgr.AddEvent((int)ClientEventId.ConnectFail);
			}
		}

		// 当需要更换服务器的时候
		public void StopSocket()
		{
			if (socket != null)
			{
				socket.Close();
				socket = null; // 这可以保证回调里socket不为null时，不能是释放后的无效值
			}
		}

		public bool NetAvailable
		{
			get { return netConn.alive; }
		}


		public static void PrintLog(string str)
		{
			if (null != logPrinter)
				logPrinter(str);
			else
				Console.WriteLine(str);
		}

		/// <summary>
		/// Output is produced only when logPrinter is set; a format error is caught and written to
		/// the console.
		/// </summary>
		public static void LogLine(string format, params object[] arg)
		{
			if (null != logPrinter)
			{
				try
				{
					PrintLog(String.Format(format, arg));
				}
				catch (System.Exception exp)
				{
					Console.WriteLine("LogLine:" + exp.Message);
				}
			}
		}

		// 当向视图返回数据时，页面需要维持一个全局变量指向数据对象，另外还需要一个函数来更新显示。
		// 这样就可以控制数据一致性。但要写很多这样的函数
		public static DelegatePrintLog logPrinter = null;
		/////////////////////////////////////////////////////////////////

		bool running = true;
	}
}

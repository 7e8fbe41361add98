/*
 * Opens a client TCP connection without blocking. SetServerInfo or SetServerConnectString sets the
 * target. StartConnect resolves it and begins an asynchronous connect. ConnectComplete asks the
 * ConnectionProvider for a connection and attaches the socket. StopSocket nulls the socket, so a
 * late completion is dropped.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace mmo
{
	// 客户端用来连接服务端
	public class NetConnector
	{
		// 用来连接服务端的socket
		Socket socket = null;
		// 回调函数
		ConnectionProvider connectionProvider = null;

		// 服务器IP地址
		private string serverIpAddress;
		// 服务器端口
		private int svrPort;

		public void SetServerInfo(string serverIp, int serverPort)
		{
			serverIpAddress = serverIp;
			svrPort = serverPort;
		}

		public bool SetServerConnectString(string connStr)
		{
			try
			{
				// Expects "host:port". A missing or non-numeric port throws here, and the method
				// returns false.
				string[] segs = connStr.Split(':');
				serverIpAddress = segs[0];
				svrPort = Convert.ToInt32(segs[1]);
				return true;
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				return false;
			}
		}
		
		public bool Alive()
		{
			return (socket != null && socket.Connected);
		}
		
		// 开始连接服务端， ConnectionProvider 在连接时回调用来创建一个连接
		public bool StartConnect(ConnectionProvider cp)
		{
			connectionProvider = cp;
			// Only the first resolved address is tried. A return of true means the connect was
			// started; the outcome is known only in ConnectComplete, after which Alive reports it.
			try
			{
				// 创建对端IP地址
				IPAddress ip = Dns.GetHostAddresses(serverIpAddress)[0];
				// 创建对端端口号
				IPEndPoint ipe = new IPEndPoint(ip, svrPort);
				// 创建socket
				socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				// 异步连接
				socket.BeginConnect(ipe, new AsyncCallback(ConnectComplete), this);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				socket = null;
				return false;
			}

			return true;
		}
		
		// 当异步连接结束
		void ConnectComplete(IAsyncResult ar)
		{
			try
			{
				// 若socket已经被释放（禁用连接），直接返回
				if (socket == null)
					return;
				// 结束异步连接
				socket.EndConnect(ar);
				// 回调上层
				connectionProvider().AttachSocket(socket);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				socket = null;
			}
		}

		public void StopSocket()
		{
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}
		}
	}
}

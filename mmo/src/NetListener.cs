/*
 * Accepts incoming TCP connections for a server. StartListen binds the given port on every IPv4
 * interface and starts an asynchronous accept. Each completed accept asks the ConnectionProvider
 * for a NetConnection and hands it the new socket. The accept is then re-armed until StopSocket
 * has cleared the listening socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace mmo
{
	// 监听网络请求，用于服务器端
	public class NetListener
	{
		// 监听套接字
		Socket socket = null;
		// 回调函数，用于接收完整连接后创建一个具体的连接
		ConnectionProvider connectionProvider = null;

		// 开始监听
		// 参数svcPort为要监听的服务器端口，provider为回调
		// 这里再回调中创建NetConnection
		public bool StartListen(int svcPort, ConnectionProvider provider)
		{
			connectionProvider = provider;

			// 创建主机IP地址
			IPHostEntry iphe = Dns.GetHostEntry(Dns.GetHostName());
			IPAddress ip = IPAddress.Any;

			// 创建本地端口号
			IPEndPoint ipe = new IPEndPoint(ip, svcPort);
			
			// 创建服务器端套接字
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
				// 绑定
				socket.Bind(ipe);
				// The system queues up to 100 pending connections before this side accepts them.
				socket.Listen(100);
				// 异步接受远程主机连接
				socket.BeginAccept(new AsyncCallback(AcceptCallback), socket);
				Console.WriteLine("StartListen " + ipe.ToString());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				return false;
			}
			return true;
		}

		// 当异步接收连接时候
		void AcceptCallback(IAsyncResult ar)
		{
			try
			{
				// 接受连接和创建新socket
				Socket newSocket = socket.EndAccept(ar);
				// A null result means the provider declined this client, so the accepted socket is
				// closed.
				NetConnection newConn = connectionProvider();
				// 创建具体的连接
				if (newConn != null)
					newConn.AttachSocket(newSocket);
				else
				{
					Console.WriteLine("connectionProvider return null");
					newSocket.Close();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			Console.WriteLine("AcceptCallbackThreadId={0},{1},{2}", Thread.CurrentThread.GetHashCode(),
				Thread.CurrentThread.ManagedThreadId,
				Thread.CurrentThread.Name);
			// 监听已停止时不再继续接受连接
			if (socket == null)
				return;
			// Re-armed even after an exception above, so one failed accept does not stop the
			// listener.
			socket.BeginAccept(new AsyncCallback(AcceptCallback), socket);
		}

		// 释放监听套接字
		public void StopSocket()
		{
			if (socket != null)
			{
				// Cleared before closing, so the accept callback that the close wakes stops.
				Socket closing = socket;
				socket = null;
				closing.Close();
			}
		}
	}
}

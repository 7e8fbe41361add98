/*
 * Declares the callbacks through which ClientObject and its components report connection, login,
 * register, echo, response and data-ready states, and the ids of internal events recorded on
 * eventMgr.
 */
using System.Net.Sockets;

namespace mmo.Client
{
	public interface IClientStateMonitor
	{
		void OnConnect();
		void OnConnectFail();
		void OnDisconnect();
		void OnLoginOk();
		void OnLoginFail(int code, string msg);
		void OnRegisterOk();
		void OnRegisterFail(int code, string msg);
		void OnServerEcho();
		void OnPkgResp(PkgResponse pr);
		void OnSimpleResponse(SimpleResponse sr);
		void OnDataOK();
	}

	public delegate int PkgRespMonitor(int packetId, int resCode);
	public delegate int SimpleResponseMonitor(int requestId, int requestParam, int module, int resCode);

	//连接相关的内部事件
	public enum ClientEventId
	{
		Connected = 0,
		ConnectFail = 1,
		Disconnected = 2,
		UnregisterPacket = 3,
		LoginOK = 4,	//登陆界面登录成功时产生
		DataOK = 5,	//用户数据可用时触发, 从主界面登录后,用户数据下载后将产生此事件
	}
}

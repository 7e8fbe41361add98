/*
 * Base class for the components a ClientObject holds: SetOwner binds the owning ClientObject,
 * subclasses register their handlers in OnAttach, and OnUpdate runs each frame. The send helpers
 * build a packet from its protocol id, fill its fields and push it through owner.netConn, so they
 * need an owner with a connection. ClientObject forwards PkgResp and SimpleResponse packets to
 * every component through the two virtual callbacks.
 */
namespace mmo.Client
{
	/////////////////////////////////////////////////////////////////
	// 客户端Component的基类

	public abstract class ClientComponent : IBaseComponent
	{
		// 拥有（保存）此组件的对象
		public ClientObject owner;

		//附加到组件容器时被调用
		public abstract void OnAttach();

		// 表示被附加设置拥有者
		public void SetOwner(object obj)
		{
			// Because of the as cast, an object that is not a ClientObject leaves owner null.
			owner = obj as ClientObject;
		}

		//打印日志
		public void PrintLog(string str)
		{
			ClientObject.PrintLog(str);
		}

		// 每游戏循环时被调用，参数表示与上一次调用间隔的毫秒数
		public virtual void OnUpdate(int deltaTime)
		{
		}

		// 发送简单协议包
		public void SendSimplePkg(int pid, int requestValue)
		{
			// The class registered for pid must be PacketSimple, or the cast yields null and the
			// next line fails.
			PacketSimple packet = Packet.CreateById(pid) as PacketSimple;
			packet.num = requestValue;
			owner.netConn.SendPacket(packet);
		}

		// 发送简单请求
		public void SimpleRequest(int requestId, int requestParam, int module)
		{
			PacketSimpleRequest packet = Packet.CreateById((int)ProtocolId.SimpleRequest) as PacketSimpleRequest;
			packet.sr.requestId = requestId;
			packet.sr.requestParam = requestParam;
			packet.sr.requestParamEx = module;
			owner.netConn.SendPacket(packet);
		}

		// 发送结果类包
		public void SendResPkg(int pid, int resCode, string resMsg)
		{
			PacketResult packet = Packet.CreateById(pid) as PacketResult;
			packet.resCode = resCode;
			packet.resMsg = resMsg;
			owner.netConn.SendPacket(packet);
		}

		// 发送2int类包
		public void SendPkg2Int(int pid, int n1, int n2)
		{
			Packet2Int packet = Packet.CreateById(pid) as Packet2Int;
			packet.num1 = n1;
			packet.num2 = n2;
			owner.netConn.SendPacket(packet);
		}

		// 发送3int类包
		public void SendPkg3Int(int pid, int n1, int n2, int n3)
		{
			Packet3Int packet = Packet.CreateById(pid) as Packet3Int;
			packet.num1 = n1;
			packet.num2 = n2;
			packet.num3 = n3;
			owner.netConn.SendPacket(packet);
		}

		// 收到结果包时被调用
		public virtual void OnPkgResp(PkgResponse pr)
		{ }

		// 收到简单响应时被调用
		public virtual void OnSimpleResp(SimpleResponse sr)
		{ }
	}

}

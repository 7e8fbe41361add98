/*
 * Defines the protocol's message bodies and registers them by id. Each Packet subclass writes its
 * fields to bw in Pack and reads them back from br in Restore in the same order, because the wire
 * carries no field names. Helper classes such as SimpleRequest, PkgResponse and LoginInfo hold the
 * fields and do the writing for their wrapper packets. RegisterPackets binds each ProtocolId to a
 * creator, so Packet.CreateById can build the matching type for an incoming id.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace mmo
{
	// 单int的请求包
	public class PacketSimple : Packet
	{
		public int num = 0;
		public override void Pack()
		{
			bw.Write(num);
		}

		public override void Restore()
		{
			num = br.ReadInt32();
		}
	}

	// 字符串包
	public class PacketString : Packet
	{
		public string str;
		
		public override void Pack()
		{
			// BinaryWriter writes strings with a length prefix and throws on null, so str must be
			// set before packing. PacketResult and PacketProperty substitute "" where null is
			// allowed.
			bw.Write(str);
		}

		public override void Restore()
		{
			str = br.ReadString();
		}
	}

	// 验证服务器下来的token
	public class PacketToken : Packet
	{
		public string user_id;
		public string user_token;
		public string device_id;
		public override void Pack()
		{
			// All three strings must be non-null; Restore reads them back in this same order.
			bw.Write(user_id);
			bw.Write(user_token);
			bw.Write(device_id);
		}

		public override void Restore()
		{
			user_id = br.ReadString();
			user_token = br.ReadString();
			device_id = br.ReadString();

		}
	}

	// 简单请求
	public class SimpleRequest
	{
		public int requestId;
		public int requestParam;
		public int requestParamEx;

		public virtual void PackTo(BinaryWriter bw)
		{
			bw.Write(requestId);
			bw.Write(requestParam);
			bw.Write(requestParamEx);
		}

		public virtual void RestoreFrom(BinaryReader br)
		{
			requestId = br.ReadInt32();
			requestParam = br.ReadInt32();
			requestParamEx = br.ReadInt32();
		}
	}

	/// <summary>
	/// On the wire the three request ints come first and responseCode comes last. A reader that
	/// decodes only a SimpleRequest therefore reads the correct head of a response.
	/// </summary>
	public class SimpleResponse: SimpleRequest
	{
		public int responseCode;
		public override void PackTo(BinaryWriter bw)
		{
			base.PackTo(bw);
			bw.Write(responseCode);
		}

		public override void RestoreFrom(BinaryReader br)
		{
			base.RestoreFrom(br);
			responseCode = br.ReadInt32();
		}

		/// <summary>
		/// Copies the request's three ints so the reply can be matched to the request it answers.
		/// </summary>
		public void SetResp(SimpleRequest sr, int resCode)
		{
			requestId = sr.requestId;
			requestParam = sr.requestParam;
			requestParamEx = sr.requestParamEx;
			responseCode = resCode;
		}


	}

	// 简单请求的包
	public class PacketSimpleRequest : Packet
	{
		/// <summary>
		/// Created up front so that Restore can fill it and senders can set fields directly.
		/// </summary>
		public SimpleRequest sr = new SimpleRequest();

		public override void Pack()
		{
			sr.PackTo(bw);
		}

		public override void Restore()
		{
			sr.RestoreFrom(br);
		}
	}

	public class PacketSimpleResponse : Packet
	{
		public SimpleResponse sr = new SimpleResponse();
		public override void Pack()
		{
			sr.PackTo(bw);
		}

		public override void Restore()
		{
			sr.RestoreFrom(br);
		}
	}

	// 简单的应答结构
	public class PkgResponse
	{
		public int reqPacketId;
		public int resCode;

		public void PackTo(BinaryWriter bw)
		{
			bw.Write(reqPacketId);
			bw.Write(resCode);
		}

		public void RestoreFrom(BinaryReader br)
		{
			reqPacketId = br.ReadInt32();
			resCode = br.ReadInt32();
		}

	}

	// 通用应答包
	public class PacketResponse : Packet
	{
		public PkgResponse pr = new PkgResponse();
		
		public override void Pack()
		{
			pr.PackTo(bw);
		}
		
		public override void Restore()
		{
			pr.RestoreFrom(br);
		}
	}

	// 同步一个对象的单个属性
	public class PacketProperty : Packet
	{
		public string tableName;
		public string propName;
		public object propValue;
		
		// 某个属性发生变化的原因，用来调试和统计使用
		public string reason;

		/// <summary>
		/// propValue must be non-null. Its full type name, such as System.Int32, is written before
		/// the value so Restore knows how to read it. Only int, long and string get a value
		/// written; any other type sends just its name.
		/// </summary>
		public override void Pack()
		{
			bw.Write(tableName);
			bw.Write(propName);
			bw.Write(reason ?? "");
			bw.Write(propValue.GetType().ToString());
			if (propValue.GetType() == typeof(int))
			{
				bw.Write(Convert.ToInt32(propValue));
			}
			else if (propValue.GetType() == typeof(long))
			{
				bw.Write(Convert.ToInt64(propValue));
			}
			else if (propValue.GetType() == typeof(string))
			{
				bw.Write(Convert.ToString(propValue));
			}
		}

		public override void Restore()
		{
			tableName = br.ReadString();
			propName = br.ReadString();
			reason = br.ReadString();
			string typeName = br.ReadString();
			// Matches by substring of the sent type name. If the name matches none of the three,
			// nothing more is read and propValue keeps its previous value.
			if (typeName.Contains("Int32"))
			{
				propValue = br.ReadInt32();
			}
			else if (typeName.Contains("Int64"))
			{
				propValue = br.ReadInt64();
			}
			else if (typeName.Contains("String"))
			{
				propValue = br.ReadString();
			}
		}

	}
	
	// 服务器把自己的属性包发给客户端
	public class PacketPropMgr : Packet
	{
		public PropMgr propMgr;
		public override void Pack()
		{
			propMgr.PackTo(bw);
		}
		public override void Restore()
		{
			// A fresh PropMgr is built on every restore, while Pack needs propMgr assigned
			// beforehand.
			propMgr = new PropMgr();
			propMgr.RestoreFrom(br);
		}
	}

	// 64位int
	public class PacketInt64 : Packet
	{
		public long num = 0;
		public override void Pack() { bw.Write(num); }
		public override void Restore() { num = br.ReadInt64(); }
	}

	public class Packet2Int : Packet
	{
		public int num1;
		public int num2;
		public override void Pack()
		{
			bw.Write(num1);
			bw.Write(num2);
		}
		public override void Restore()
		{
			num1 = br.ReadInt32();
			num2 = br.ReadInt32();
		}
	}

	public class Packet3Int : Packet2Int
	{
		public int num3;
		public override void Pack()
		{
			// Wire order is num1 and num2 from the base, then num3.
			base.Pack();
			bw.Write(num3);
		}
		public override void Restore()
		{
			base.Restore();
			num3 = br.ReadInt32();
		}
	}

	// IntList包
	// 经常用来传物品列表
	public class PacketIntList : Packet
	{
		public List<int> listInt = new List<int>();
		public override void Pack()
		{
			// A count prefix is followed by that many ints; for example, [7, 9] becomes 2, 7, 9 as
			// three 4-byte values.
			bw.Write(listInt.Count);
			foreach (int num in listInt)
			{
				bw.Write(num);
			}
		}
		public override void Restore()
		{
			// Appends to listInt without clearing it first.
			int count = br.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				int num = br.ReadInt32();
				listInt.Add(num);
			}
		}
	}

	// 返回处理结果的的包
	public class PacketResult : Packet
	{
		// resCode = 0表示成功
		public int resCode = 0;
		public string resMsg;
		public override void Pack()
		{
			bw.Write(resCode);
			// A null resMsg goes out as "" and comes back as "".
			bw.Write(resMsg ?? "");
		}
		public override void Restore()
		{
			resCode = br.ReadInt32();
			resMsg = br.ReadString();
		}
	}

	// 登录信息
	public class LoginInfo
	{		
		public string loginName;
		public string password;
		public int languageId;
		public string curLocalDate;
		public int encryptIv;
		public int serverId;

		private static string keyForName = "login";
		private static string keyForPassword = "password";
		private static string iv = "mmoframework";
		
		public void Pack(BinaryWriter bw)
		{
			// The login name is lowercased before sending. curLocalDate is overwritten with the
			// current local date on every Pack, so a value the caller set is never sent.
			bw.Write(loginName.ToLower());
			bw.Write(password);
			bw.Write(languageId);
			curLocalDate = DateTime.Now.ToString("yyyy-MM-dd");		// 计算客户端日期
			bw.Write(curLocalDate);
			bw.Write(encryptIv);
			bw.Write(serverId);
		}
		
		public void Restore(BinaryReader br)
		{
			loginName = br.ReadString();
			password = br.ReadString();
			languageId = br.ReadInt32();
			curLocalDate = br.ReadString();
			encryptIv = br.ReadInt32();
			serverId = br.ReadInt32();
		}
	}

	// 登录验证包
	public class PacketLogin : Packet
	{
		public LoginInfo info = new LoginInfo();
		
		public override void Pack()
		{
			info.Pack(bw);
		}
		
		public override void Restore()
		{
			info.Restore(br);
		}
	}

	public class ProtocolBase
	{
		/// <summary>
		/// Must run before these ids are resolved through CreateById. Several ids share one type:
		/// Login, Register and UpdateAccount all use PacketLogin, and most result ids use
		/// PacketResult. Registering an id again replaces its creator.
		/// </summary>
		public static void RegisterPackets()
		{
			Packet.RegisterPacket((int)ProtocolId.Ping, new TemplatePacketCreator<PacketInt64>());
			Packet.RegisterPacket((int)ProtocolId.Echo, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket((int)ProtocolId.RandomSeed, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.Version, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.PkgContainer, new TemplatePacketCreator<PacketContainer>());
			Packet.RegisterPacket((int)ProtocolId.TokenLogin, new TemplatePacketCreator<PacketToken>());
			Packet.RegisterPacket((int)ProtocolId.TokenLoginResult, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.Login, new TemplatePacketCreator<PacketLogin>());
			Packet.RegisterPacket((int)ProtocolId.LoginResult, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.Register, new TemplatePacketCreator<PacketLogin>());
			Packet.RegisterPacket((int)ProtocolId.RegisterResult, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.UpdateAccount, new TemplatePacketCreator<PacketLogin>());
			Packet.RegisterPacket((int)ProtocolId.UpdateAccountResult, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.SimpleRequest, new TemplatePacketCreator<PacketSimpleRequest>());
			Packet.RegisterPacket((int)ProtocolId.ErrorResult, new TemplatePacketCreator<PacketResult>());

			Packet.RegisterPacket((int)ProtocolId.PropertyChanged, new TemplatePacketCreator<PacketProperty>());
			Packet.RegisterPacket((int)ProtocolId.PropertyDelta, new TemplatePacketCreator<PacketProperty>());
			Packet.RegisterPacket((int)ProtocolId.PropertiesMgr, new TemplatePacketCreator<PacketPropMgr>());
			
			Packet.RegisterPacket((int)ProtocolId.PkgResp, new TemplatePacketCreator<PacketResponse>());
			Packet.RegisterPacket((int)ProtocolId.SimpleResponse, new TemplatePacketCreator<PacketSimpleResponse>());

			Packet.RegisterPacket((int)ProtocolId.ShowMsg, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((int)ProtocolId.SvrId, new TemplatePacketCreator<PacketSimple>());
		}
	}
}

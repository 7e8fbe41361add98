/*
 * Base class and framing for network packets. A sender calls PrepareForPack, which writes a
 * placeholder length and the id, then the subclass's Pack, then RecalcSize, which fills in the
 * length or swaps in a bzip2-compressed frame. A receiver gets an instance from CreateById and
 * calls PrepareForRestore before Restore reads the body. RegisterPacket fills the static
 * packetMap.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.BZip2;
using System.IO;

namespace mmo
{
	public abstract class Packet
	{
		// 用来组合成包的内存流
		internal System.IO.MemoryStream memStream;
		// 内存流的BinaryWriter
		public System.IO.BinaryWriter bw;
		// 在解包时内存流的BinaryReader
		public System.IO.BinaryReader br;

		// 日志记录器
		public static ErrorLogger errorLogger = null;

		// 记录包id和对应类型
		static Dictionary<int, PacketCreator> packetMap = new Dictionary<int, PacketCreator>();

		public abstract void Pack();
		public abstract void Restore();

		public static void LogError(string format, params object[] arg)
		{
			try
			{
				if (errorLogger != null)
				{
					errorLogger(string.Format(format, arg));
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		// 注册包
		public static void RegisterPacket(int id, PacketCreator creator)
		{
			packetMap[id] = creator;
		}
		// 创建包
		public static Packet CreateById(int id)
		{
			try
			{
				// An unregistered id makes the lookup throw. The error is logged and null is
				// returned, so callers must check for it.
				Packet pkt = packetMap[id].NewPacket();
				pkt.packetId = id;
				return pkt;
			}
			catch (Exception ex)
			{
				LogError("UnregisterPacket id={0}", id);
				Console.WriteLine("UnregisterPacket id={0},{1}", id, ex.Message);
			}
			return null;
		}

		public static int GetIntFromByteArray(byte[] buff, int offset, int defaultValue)
		{
			// Needs 4 bytes starting at offset; for example, a 6-byte buffer with offset 3 fails 6
			// < 7 and yields defaultValue.
			if (buff.Length < 4+offset)
				return defaultValue;

			byte[] by = new byte[4];
			Array.Copy(buff, offset, by, 0, 4);
			return BitConverter.ToInt32(by, 0);
		}
		
		// 包id
		private int pktId;
		public int packetId
		{
			get { return pktId; }
			protected set { pktId = value; }
		}

		// 包长度
		public int GetPacketSize()
		{
			return (int)memStream.Length;
		}

		// 准备打包
		internal void PrepareForPack()
		{
			memStream = new MemoryStream();
			bw = new BinaryWriter(memStream);
			// 预留长度，具体大小在打包之后计算
			bw.Write(0);
			// 写入包id
			bw.Write(packetId);
		}

		public static byte[] Compress(byte[] data, int offset, int count)
		{
			if (data == null || data.Length == 0)
			{
				return null;
			}

			MemoryStream ms = new MemoryStream();
			using (BZip2OutputStream bzOut = new BZip2OutputStream(ms))
			{
				bzOut.Write(data, offset, count);
				bzOut.Close();
			}

			byte[] result = ms.ToArray();
			ms.Close();
			return result;
		}

		public static byte[] Decompress(byte[] data, int offset, int count, int oriSize)
		{
			if (data == null || data.Length == 0)
				return null;

			Stream ms = new MemoryStream(data, offset, count);
			using (ms)
			{
				BZip2InputStream zis = new BZip2InputStream(ms);
				byte[] bData = new byte[oriSize];
				zis.Read(bData, 0, oriSize);
				return bData;
			}
		}


		internal void RecalcSize()
		{
			// A frame under 256 bytes keeps its header, with the total length patched in. Larger
			// frames, header included, are compressed. The new header is the compressed size plus
			// 8, then the negated original size; for example, 300 bytes compressing to 120 gives
			// 128 and -300. The negative second field marks compression and carries the size that
			// Decompress takes as oriSize.
			if (memStream.Length < 256)
			{
				// 回写长度,头4个字节为长度域
				bw.Seek(0, SeekOrigin.Begin);
				bw.Write((int)memStream.Length);
			}
			else
			{
				int oldSize = (int)memStream.Length;

				// GetBuffer can be longer than the written data, so oldSize limits what is
				// compressed.
				byte[] compBuffer = Compress(memStream.GetBuffer(), 0, oldSize);
				memStream = new MemoryStream();
				bw = new BinaryWriter(memStream);
				bw.Write(compBuffer.Length + 8);
				bw.Write(-oldSize);
				bw.Write(compBuffer, 0, compBuffer.Length);
			}
		}

		// 准备解包
		internal void PrepareForRestore(byte[] recvBuff, int len)
		{
			memStream = new MemoryStream(recvBuff, 0, len);
			br = new BinaryReader(memStream);
			// 取得包长度
			int pktLen = br.ReadInt32();
			// 取包类型
			packetId = br.ReadInt32();
		}

		// 以下是一些辅助函数
		public void PackList(List<int> listInt)
		{
			bw.Write(listInt.Count);
			for (int i = 0; i < listInt.Count; i++ )
			{
				bw.Write(listInt[i]);
			}
		}		
	}
}

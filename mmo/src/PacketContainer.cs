/*
 * Wraps another packet with a tag and a flag so it travels inside this one; TemplatePacketCreator
 * builds a new packet of one fixed type.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
namespace mmo
{
    public class TemplatePacketCreator<T> : PacketCreator where T : Packet, new()
    {
        public Packet NewPacket()
        {
            return new T();
        }
    }
    public class PacketContainer : Packet
    {
        public int tag;
        public int flag;
        public Packet content;
        public override void Pack()
        {
            // The wire order is tag, flag, inner id, inner length, then inner bytes; Restore reads
            // in exactly this order.
            bw.Write(tag);
            bw.Write(flag);
            content.PrepareForPack();
            content.Pack();
            bw.Write(content.packetId);
            bw.Write(content.GetPacketSize());
            // Only the first GetPacketSize bytes are copied, since GetBuffer can return spare
            // capacity past the data.
            bw.Write(content.memStream.GetBuffer(), 0, content.GetPacketSize());
        }
        public override void Restore()
        {
            tag = br.ReadInt32();
            flag = br.ReadInt32();
            int pkid = br.ReadInt32();
            int pklen = br.ReadInt32();
            content = Packet.CreateById(pkid);
            byte [] pkbuf=br.ReadBytes(pklen);
            content.PrepareForRestore(pkbuf, pklen);
            content.Restore();
        }
    }
};

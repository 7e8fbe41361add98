/*
 * Pairs a supporter type with friend data and writes the type before the FriendData body.
 */
using System.IO;

namespace FenvaLia
{
	public class SupporterData
	{
		public int type;// 0无 1好友 2仙盟
		public FriendData fd;
		
		public void Pack(BinaryWriter bw)
		{
			bw.Write(type);
			fd.Pack(bw);
		}
		
		public void Restore(BinaryReader br)
		{
			// Restore allocates a new FriendData each call, replacing any previous one.
			fd = new FriendData();
			type = br.ReadInt32();
			fd.Restore(br);
		}
	}
}

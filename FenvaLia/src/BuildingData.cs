/*
 * Holds a building's id, level and experience, written and read as three Int32 values in that
 * order.
 */
using System.IO;

namespace FenvaLia
{
	public class BuildingData
	{
		public int id;
		public int level;
        public int exp;

		public void Pack(BinaryWriter bw)
		{
			bw.Write(id);
			bw.Write(level);
            bw.Write(exp);
		}
		
		public void Restore(BinaryReader br)
		{
			id = br.ReadInt32();
			level = br.ReadInt32();
            exp = br.ReadInt32();
		}
	}
}

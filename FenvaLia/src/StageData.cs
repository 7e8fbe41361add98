/*
 * Stores per-stage progress (stage id, stars, times used, reset count) as four Int32 values;
 * Restore reads them in the same order Pack writes them.
 */
using System.IO;

namespace FenvaLia
{
	public class StageData
	{
		public int stageId;
		public int stars;
		public int times;//用的次数
        public int resetTimes;//重置的次数

		public void Pack(BinaryWriter bw)
		{
			bw.Write(stageId);
			bw.Write(stars);
			bw.Write(times);
            bw.Write(resetTimes);
		}
		
		public void Restore(BinaryReader br)
		{
			stageId = br.ReadInt32();
			stars = br.ReadInt32();
			times = br.ReadInt32();
            resetTimes = br.ReadInt32();
		}
	}
}

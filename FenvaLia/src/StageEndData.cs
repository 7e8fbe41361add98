/*
 * Holds a stage result, and a PVE drop entry serialized as its type followed by its item.
 */
using System.IO;

namespace FenvaLia
{
    public class StageEndData
    {
        public int type = 0;
        public int stageId = 0;
        public int star = 0;
        public bool win = false;
    }

    public class PVEDropUnit
    {
        public void Pack(BinaryWriter bw)
        {
            bw.Write(type);
            item.PackTo(bw);
        }

        /// <summary>
        /// Reads in the order Pack writes.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            type = br.ReadInt32();
            item.RestoreFrom(br);
        }
        public int type = 0; //1-资源类，2-道具，3-将魂，4-怪物
        public ItemData item = new ItemData();
    }
}

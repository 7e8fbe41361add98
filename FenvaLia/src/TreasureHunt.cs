/*
 * Treasure hunt records: TreasureLog is one logged find with user, item, time stamp and line
 * index, and UserTreasureData holds a user's quality, per-item qualities, treasure items and the
 * indexes already taken. Each type's RestoreFrom reads fields in the same fixed order its PackTo
 * writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FenvaLia
{
    public class TreasureLog
    {
        public int index;
        public int userSerial;
        public string userName;
        public int itemId;
        public int itemCount;
        public int updateTime;   // 时间戳
        public int wordIndex;    // 第几个台词

        public void PackTo(BinaryWriter bw)
        {
            bw.Write(index);
            bw.Write(userSerial);
            bw.Write(userName);
            bw.Write(itemId);
            bw.Write(itemCount);
            bw.Write(updateTime);
            bw.Write(wordIndex);
        }

        public void RestoreFrom(BinaryReader br)
        {
            index = br.ReadInt32();
            userSerial = br.ReadInt32();
            userName = br.ReadString();
            itemId = br.ReadInt32();
            itemCount = br.ReadInt32();
            updateTime = br.ReadInt32();
            wordIndex = br.ReadInt32();
        }
    }
    public class UserTreasureData
    {
        public List<int> itemQuality = new List<int>();

        public int quality;
        public List<ItemData> treasureItems = new List<ItemData>();
        public List<int> indexGot = new List<int>();

        /// <summary>
        /// Writes quality, then itemQuality, treasureItems and indexGot, each as a count followed
        /// by its entries.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(quality);

            bw.Write(itemQuality.Count);
            foreach (int v in itemQuality)
                bw.Write(v);

            bw.Write(treasureItems.Count);
            foreach (ItemData item in treasureItems)
                item.PackTo(bw);
            bw.Write(indexGot.Count);
            foreach (int idx in indexGot)
                bw.Write(idx);
        }

        /// <summary>
        /// Appends to the lists instead of replacing them, so restoring into a used instance keeps
        /// old entries ahead of the new ones.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            quality = br.ReadInt32();

            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                itemQuality.Add(br.ReadInt32());
            }

            count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                ItemData item = new ItemData();
                item.RestoreFrom(br);
                treasureItems.Add(item);
            }
            count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                indexGot.Add(br.ReadInt32());
            }
        }
    }
}

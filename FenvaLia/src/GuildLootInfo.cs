/*
 * Loot records for guild items. They hold an item with its count and the users waiting for it, a
 * wait-queue entry, and a log row of who received which item and when. Each Pack and Restore pair
 * writes and reads the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using mmo;

namespace FenvaLia
{
    public class GuildLootListUnit
    {
        public int itemId;
        public int itemCount;
        public List<GuildWaitLootUnit> waitingUser = new List<GuildWaitLootUnit>();
        public void Pack(BinaryWriter bw)
        {
            bw.Write(itemId);
            bw.Write(itemCount);
            bw.Write(waitingUser.Count);

            // Only each waiting user's serial is written, so restored units carry just user_serial
            // and leave their other fields at 0.
            foreach (GuildWaitLootUnit unit in waitingUser)
            {
                bw.Write(unit.user_serial);
            }
        }

        public void Restore(BinaryReader br)
        {
            itemId = br.ReadInt32();
            itemCount = br.ReadInt32();

            int num = br.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                GuildWaitLootUnit unit = new GuildWaitLootUnit();
                unit.user_serial = br.ReadInt32();
                waitingUser.Add(unit);
            }
        }
    }

    public class GuildWaitLootUnit
    {
        public int guildID;
        public int itemId;
        public int user_serial;
        public int applyTime;
        public int subIndex;
    }

    public class GuildLootLogItem
    {
        public int user_serial;
        public int itemId;
        public string userName;
        public DateTime logDate;
        public void Pack(BinaryWriter bw)
        {
            bw.Write(user_serial);
            bw.Write(itemId);
            bw.Write(userName);
            // The date is stored as its tick count; restoring it through new DateTime(ticks) gives
            // an Unspecified Kind.
            bw.Write(logDate.Ticks);
        }

        public void Restore(BinaryReader br)
        {
            user_serial = br.ReadInt32();
            itemId = br.ReadInt32();
            userName = br.ReadString();
            logDate = new DateTime(br.ReadInt64());
        }
    }
}

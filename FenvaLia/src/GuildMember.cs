/*
 * A guild-side member record that extends the short user data with rank, dkp and an eight-slot
 * liveness history, plus a dated guild log entry. Both serialize the base fields first and then
 * their own, in the order their Restore reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using System.IO;

namespace FenvaLia
{
    public class GuildMember : UserShortData
    {
        public int guildRank;
        public int dkp;
        public List<int> liveness;  //活跃度
        /// <summary>
        /// Starts with eight zeros because Restore writes into existing slots and
        /// GuildData.RefreshMemberLiveness rotates them.
        /// </summary>
        public GuildMember()
        {
            List<int> tmp = new List<int>();
            for (int i = 0; i < 8; i++)
            {
                tmp.Add(0);
            }
            this.liveness = tmp;
        }

        public override void Pack(BinaryWriter bw)
        {
            base.Pack(bw);
            bw.Write(guildRank);
            bw.Write(dkp);
            bw.Write(liveness.Count);
            foreach (int temp in liveness)
            {
                bw.Write(temp);
            }
        }

        public override void Restore(BinaryReader br)
        {
            base.Restore(br);
            guildRank = br.ReadInt32();
            dkp = br.ReadInt32();
            int num = br.ReadInt32();
            // Writes into the slots the constructor made, so num must not exceed the list's length
            // of eight.
            for (int i = 0; i < num; i++)
            {
                liveness[i] = br.ReadInt32();
            }
        }

    }

    public class GuildLog
    {
        public DateTime dt;
        public int log_type;
        public string content;

        public void Pack(BinaryWriter bw)
        {
            bw.Write(dt.Ticks);
            bw.Write(log_type);
            bw.Write(content);
        }

        public void Restore(BinaryReader br)
        {
            dt = new DateTime(br.ReadInt64());
            log_type = br.ReadInt32();
            content = br.ReadString(); 
        }
    }
}

/*
 * Packet classes for the guild messages registered in ProtocolGuild. Each Pack writes fields to bw
 * in a fixed order and Restore reads them from br in the same order, so the two must change
 * together. Collections are written as an int count followed by the entries. Dictionaries are
 * rebuilt keyed by a field of each restored entry, so a repeated key makes Dictionary.Add throw.
 * Nested types serialize themselves through their own methods.
 */
using System;
using System.Collections.Generic;
using mmo;


namespace FenvaLia
{
    public class PacketCreateGuild : Packet
    {
        public int guildIcon;
        public string guildName;

        public override void Pack()
        {
            bw.Write(guildIcon);
            bw.Write(guildName);
        }

        public override void Restore()
        {
            guildIcon = br.ReadInt32();
            guildName = br.ReadString();
        }
    }

    public class PacketGuildList:Packet
    {
        public Dictionary<int, GuildData> guilds;

        public override void Pack()
        {
            bw.Write(guilds.Count);
            foreach (GuildData guild in guilds.Values)
            {
                // Only the short form is written, so Restore must use RestoreShortData.
                guild.PackShortData(bw);
            }
        }

        public override void Restore()
        {
            // A new dictionary is made on each Restore, keyed by guildId.
            guilds = new Dictionary<int, GuildData>();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                GuildData data = new GuildData();
                data.RestoreShortData(br);
                guilds.Add(data.guildId, data);
            }
        }
    }

    public class PacketGuildData : Packet
    {
        public GuildData guild;
        public int myRank;

        public override void Pack()
        {
            // The full GuildData comes first, then myRank.
            guild.Pack(bw);
            bw.Write(myRank);
        }

        public override void Restore()
        {
            guild = new GuildData();
            guild.Restore(br);
            myRank = br.ReadInt32();
        }
    }

    public class PacketGuildMember : Packet
    {
        public GuildMember mem;

        public override void Pack()
        {
            mem.Pack(bw);
        }

        public override void Restore()
        {
            mem = new GuildMember();
            mem.Restore(br);
        }
    }

    public class PacketRequestList : Packet
    {
        /// <summary>
        /// Created with the object. Restore adds into it without clearing and keys entries by
        /// serial, so restoring into the same instance again hits duplicate keys.
        /// </summary>
        public Dictionary<int, UserShortData> listRequester = new Dictionary<int, UserShortData>();

        public override void Pack()
        {
            bw.Write(listRequester.Count);
            foreach (UserShortData data in listRequester.Values)
            {
                data.Pack(bw);
            }
        }

        public override void Restore()
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                UserShortData data = new UserShortData();
                data.Restore(br);
                listRequester.Add(data.serial, data);
            }
        }
    }

    public class PacketGuildLog : Packet
    {
        public GuildLog log;

        public override void Pack()
        {
            log.Pack(bw);
        }

        public override void Restore()
        {
            log = new GuildLog();
            log.Restore(br);
        }
    }

    public class PacketGuildShop : Packet
    {
        public GuildShopData shop;

        public override void Pack()
        {
            shop.PackTo(bw);
        }

        public override void Restore()
        {
            shop = new GuildShopData();
            shop.RestoreFrom(br);
        }
    }

    public class PacketGuildDamageList : Packet
    {
        public List<GuildMemberDamageData> lst;

        public override void Pack()
        {
            // Only the serial and totalDamage are written, in that order, and both are read back
            // as Int32.
            bw.Write(lst.Count);
            foreach (GuildMemberDamageData data in lst)
            {
                bw.Write(data.user_serial);
                bw.Write(data.totalDamage);
            }
        }

        public override void Restore()
        {
            lst = new List<GuildMemberDamageData>();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                GuildMemberDamageData data = new GuildMemberDamageData();
                data.user_serial = br.ReadInt32();
                data.totalDamage = br.ReadInt32();
                lst.Add(data);
            }
        }
    }

    public class PacketGuilMapTimes : Packet
    {
        public Dictionary<int, int> dic;

        public override void Pack()
        {
            bw.Write(dic.Count);
            // Each pair is written key first, then value.
            foreach (var item in dic)
            {
                bw.Write(item.Key);
                bw.Write(item.Value);
            }
        }

        public override void Restore()
        {
            dic = new Dictionary<int, int>();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                int key = br.ReadInt32();
                int val = br.ReadInt32();
                dic.Add(key, val);
            }
        }
    }

    public class PacketGuildStageList : Packet
    {
        public Dictionary<int, GuildStageData> dic;
        public override void Pack()
        {
            bw.Write(dic.Count);
            foreach (GuildStageData item in dic.Values)
            {
                item.Pack(bw);
            }
        }

        public override void Restore()
        {
            dic = new Dictionary<int, GuildStageData>();
            int count = br.ReadInt32();
            for(int i = 0; i < count; ++ i)
            {
                GuildStageData d = new GuildStageData();
                d.Restore(br);
                // Keyed by mapId.
                dic.Add(d.mapId, d);
            }
        }
    }

    public class PacketGuildStageData : Packet
    {
        public GuildStageData stageData;

        public override void Pack()
        {
            stageData.Pack(bw);
        }

        public override void Restore()
        {
            stageData = new GuildStageData();
            stageData.Restore(br);           
        }
    }

    public class PacketGuildLootList : Packet
    {
        /// <summary>
        /// Created with the object. Restore appends to it without clearing.
        /// </summary>
        public List<GuildLootListUnit> lootList = new List<GuildLootListUnit>() ;

        public int itemId;

        public int index; // 第几队挖取仓库

        public override void Pack()
        {
            // itemId, then index, then the count and units. Restore reads them in the same order.
            bw.Write(itemId);
            bw.Write(index);
            bw.Write(lootList.Count);
            foreach (GuildLootListUnit item in lootList)
            {
                item.Pack(bw);
            }
        }

        public override void Restore()
        {
            itemId = br.ReadInt32();
            index = br.ReadInt32();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                GuildLootListUnit d = new GuildLootListUnit();
                d.Restore(br);
                lootList.Add(d);
            }
        }
    }

    public class PacketGuildLootLog : Packet
    {
        public List<GuildLootLogItem> lst;
        public override void Pack()
        {
            // The count comes first, then each item written by its own Pack.
            bw.Write(lst.Count);
            foreach(GuildLootLogItem l in lst)
            {
                l.Pack(bw);
            }
        }

        public override void Restore()
        {
            lst = new List<GuildLootLogItem>();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++ i)
            {
                GuildLootLogItem l = new GuildLootLogItem();
                l.Restore(br);
                lst.Add(l);
            }
        }
    }
}

using mmo;

namespace FenvaLia
{
    public class ProtocolGuild
    {
        /// <summary>
        /// Maps each protocol id to the packet type used to decode it. Both ends must register the
        /// same type for an id, or the bytes are read with the wrong layout.
        /// </summary>
        public static void InitProtocol()
        {
            // guild
            Packet.RegisterPacket((int)Protocol.CMSG_CREATE_GUILD, new TemplatePacketCreator<PacketSimple>());
            // Listing, then creation. The _C request carries icon and name, and the plain create
            // messages carry PacketSimple.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_LIST, new TemplatePacketCreator<PacketGuildList>());
            Packet.RegisterPacket((int)Protocol.CMSG_CREATE_GUILD_C, new TemplatePacketCreator<PacketCreateGuild>());
            Packet.RegisterPacket((int)Protocol.SMSG_CREATE_GUILD_S, new TemplatePacketCreator<PacketSimple>());

            // The guild data reply includes the receiver's rank. The join request carries
            // PacketSimple.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_DATA, new TemplatePacketCreator<PacketGuildData>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_REQUEST_JOIN, new TemplatePacketCreator<PacketSimple>());

            // The request list reply carries full user short data keyed by serial.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_CALLER, new TemplatePacketCreator<PacketIntList>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_REQUEST_LIST, new TemplatePacketCreator<PacketRequestList>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_NEW_LOG, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_NEW_MEMBER_INFO, new TemplatePacketCreator<PacketGuildMember>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_ACCEPT_REQUEST, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_REFUSE_REQUEST, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_REFUSE_AUTO_REQUEST, new TemplatePacketCreator<PacketSimple>());

            // Rank changes carry two ints. Kick, quit and disband messages use PacketSimple.
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_CHANGE_RANK, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_KICK_MEMBER, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_KICK_NOTIFY, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_QUIT, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_QUIT, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_DISBAND, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_DISBAND, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_SET_AUTO_ACCEPT, new TemplatePacketCreator<PacketSimple>());

            // Donations and join limits carry two ints. Announcement edits carry a string in both
            // directions.
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_DONATE, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_SET_JOIN_LIMIT, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_OPEN, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_OPEN, new TemplatePacketCreator<PacketGuildLog>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_EDIT_ANNOUNCE, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_EDIT_ANNOUNCE, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_EDIT_DESC, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_EDIT_ICON, new TemplatePacketCreator<PacketSimple>());

            // Shop and goblin messages. Buying a privilege carries three ints.
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_REQUEST_SHOP, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_BUY_ITEM, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_SHOP, new TemplatePacketCreator<PacketGuildShop>());
            Packet.RegisterPacket((int)Protocol.CS_BUY_PRIV, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GOBLIN_UPGRADE, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.CMSG_GOBLIN_DEGRADE, new TemplatePacketCreator<PacketSimple>());

            // Map times are sent as int pairs. The damage list is sent as serial and damage pairs.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_MAP_TIMES, new TemplatePacketCreator<PacketGuilMapTimes>());
            Packet.RegisterPacket((int)Protocol.CMSG_REQUEST_GUILD_INFO, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_DAMAGE_LIST, new TemplatePacketCreator<PacketGuildDamageList>());

            // Stage, boss challenge and loot list messages. Taking loot carries two ints.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_STAGE_LIST, new TemplatePacketCreator<PacketGuildStageList>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_STAGE_DATA, new TemplatePacketCreator<PacketGuildStageData>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_CHALLENGE_BOSS, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_LOOT_LIST, new TemplatePacketCreator<PacketGuildLootList>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_GET_LOOT, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_OPEN_STAGE, new TemplatePacketCreator<PacketSimple>());

            // The loot log, then ask, confirm and cancel messages. The cancel carries one 64-bit
            // value.
            Packet.RegisterPacket((int)Protocol.SMSG_GUILD_LOOT_LOG, new TemplatePacketCreator<PacketGuildLootLog>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_ASK_LOOT_LIST, new TemplatePacketCreator<Packet2Int>());

            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_ASK_LOOT, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)Protocol.CMSG_GUILD_CONFIRM_LOOT, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)Protocol.SMSG_LOOT_CANCELED, new TemplatePacketCreator<PacketInt64>());
        }
    }
}

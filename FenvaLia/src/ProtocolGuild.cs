/*
 * Registers, for each guild message id, the packet class that the Packet layer creates for it.
 * Client-to-server (c2s) and server-to-client (s2c) ids are paired with classes, many of which are
 * defined in guild.cs. Requests whose only content is what PacketSimple carries share
 * PacketSimple. Others use typed bodies: lists are keyed dictionaries, two- or three-int packets
 * carry small numeric pairs, and PacketString carries text edits. Grouping by blank lines is
 * cosmetic; each call stands alone.
 */
using mmo;

namespace FenvaLia
{
    public class ProtocolGuild
    {
        public static void InitProtocol()
        {
            // guild
            Packet.RegisterPacket((int)PIDGuild.c2sGuildList, new TemplatePacketCreator<PacketSimple>());
            // Listing, then creation. c2sCreate carries icon and name, and the plain list and data
            // requests carry PacketSimple.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildList, new TemplatePacketCreator<PacketGuildList>());
            // PacketCreateGuild writes the icon id and then the name, and reads them back in that
            // same order.
            Packet.RegisterPacket((int)PIDGuild.c2sCreate, new TemplatePacketCreator<PacketCreateGuild>());
            Packet.RegisterPacket((int)PIDGuild.c2sGuildData, new TemplatePacketCreator<PacketSimple>());

            // Carries the full GuildData followed by the receiving member's rank.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildData, new TemplatePacketCreator<PacketGuildData>());
            Packet.RegisterPacket((int)PIDGuild.c2sRequest, new TemplatePacketCreator<PacketSimple>());

            // s2cGuildInRequest carries a list of ints. s2cRequestList carries requester short
            // data keyed by serial.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildInRequest, new TemplatePacketCreator<PacketIntList>());
            Packet.RegisterPacket((int)PIDGuild.s2cRequestList, new TemplatePacketCreator<PacketRequestList>());
            Packet.RegisterPacket((int)PIDGuild.c2sRequestList, new TemplatePacketCreator<PacketSimple>());
            // Carries one GuildMember written by its own Pack.
            Packet.RegisterPacket((int)PIDGuild.s2cNewMember, new TemplatePacketCreator<PacketGuildMember>());
            Packet.RegisterPacket((int)PIDGuild.c2sAccept, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sRefuse, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sRank, new TemplatePacketCreator<PacketSimple>());

            // The rank change is carried as two ints.
            Packet.RegisterPacket((int)PIDGuild.s2cNewRank, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sChangeMaster, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sQuit, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.s2cQuit, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sKick, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sDismiss, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.s2cDismiss, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sBuild, new TemplatePacketCreator<PacketSimple>());

            // Guild exp and orz messages carry two ints. Notice and description edits carry a
            // string.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildExp, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sOrz, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sGetOrzAward, new TemplatePacketCreator<PacketSimple>());
            // Carries a single GuildLog entry.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildLog, new TemplatePacketCreator<PacketGuildLog>());
            Packet.RegisterPacket((int)PIDGuild.c2sModifyNotice, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((int)PIDGuild.c2sModifyDesc, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((int)PIDGuild.c2sModifyOpt, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sModifyLvLimit, new TemplatePacketCreator<PacketSimple>());

            Packet.RegisterPacket((int)PIDGuild.c2sModifyIcon, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sGuildShop, new TemplatePacketCreator<PacketSimple>());
            // Carries a GuildShopData written through PackTo and read through RestoreFrom.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildShop, new TemplatePacketCreator<PacketGuildShop>());
            // The buy request is the only guild message here that carries three ints.
            Packet.RegisterPacket((int)PIDGuild.c2sBuy, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sOpenMap, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.c2sPrepareFight, new TemplatePacketCreator<PacketSimple>());

            // The class name is spelled PacketGuilMapTimes and carries an int-to-int dictionary.
            Packet.RegisterPacket((int)PIDGuild.s2cGuildMapTimes, new TemplatePacketCreator<PacketGuilMapTimes>());
            Packet.RegisterPacket((int)PIDGuild.c2sStageDmgList, new TemplatePacketCreator<PacketSimple>());
            // Carries a list of member serials with their total damage.
            Packet.RegisterPacket((int)PIDGuild.s2cStageDmgList, new TemplatePacketCreator<PacketGuildDamageList>());

            // The stage list is keyed by mapId, while s2cStageData carries one stage.
            Packet.RegisterPacket((int)PIDGuild.s2cStageDataList, new TemplatePacketCreator<PacketGuildStageList>());
            Packet.RegisterPacket((int)PIDGuild.s2cStageData, new TemplatePacketCreator<PacketGuildStageData>());
            Packet.RegisterPacket((int)PIDGuild.c2sStageLootList, new TemplatePacketCreator<PacketSimple>());
            // The loot list carries an item id, an index, and the list units.
            Packet.RegisterPacket((int)PIDGuild.s2cStageLootList, new TemplatePacketCreator<PacketGuildLootList>());
            Packet.RegisterPacket((int)PIDGuild.c2sWaitItem, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sStageLootLog, new TemplatePacketCreator<PacketSimple>());

            // The loot log, then skill messages. The guild gold carries one 64-bit
            // value.
            Packet.RegisterPacket((int)PIDGuild.s2cStageLootLog, new TemplatePacketCreator<PacketGuildLootLog>());
            Packet.RegisterPacket((int)PIDGuild.c2sUpgradeSkill, new TemplatePacketCreator<Packet2Int>());

            Packet.RegisterPacket((int)PIDGuild.s2cSkill, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((int)PIDGuild.c2sSetCurSkill, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((int)PIDGuild.s2cGuildGold, new TemplatePacketCreator<PacketInt64>());
        }
    }
}

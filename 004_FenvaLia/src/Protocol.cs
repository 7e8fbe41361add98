using System.IO;
using mmo;

namespace FenvaLia
{
    /// <summary>
    /// Static registry setup: ties each wire message id to the packet class that reads and writes
    /// it. Client and server must agree on these pairs, because a packet is only decoded by the
    /// creator registered under its id.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// 协议初始化，协议编写参照结构Packet代码
        /// </summary>
        public static void InitProtocol()
        {
            // Enum ids are cast to ushort because RegisterPacket takes ushort keys. Enum values
            // above 65535 would be silently truncated by the cast and could collide with other
            // ids.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_AccountLoginResult, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_CReqPVEFight, new TemplatePacketCreator<PacketReqPVEFight>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SPVEStatus, new TemplatePacketCreator<PacketPVEDone>());
            // Many ids share PacketSimple. The id alone tells the receiver what the message means,
            // and the shared class only carries its generic payload.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_CEnterPvE, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_CPlayerSweep, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_PlayerData, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_FightBeginData, new TemplatePacketCreator<PacketFightBegin>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_FightData, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_HeroData, new TemplatePacketCreator<PacketHeroData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_CToFight, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_CExitFight, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ArenaFight, new TemplatePacketCreator<PacketArenaFight>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ArenaReward, new TemplatePacketCreator<PacketArenaReward>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_StageData, new TemplatePacketCreator<PacketStageData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_StageList, new TemplatePacketCreator<PacketStageDataList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_StageComplete, new TemplatePacketCreator<PacketStageComplete>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_GuildStageComplete, new TemplatePacketCreator<PacketGuildStageComplete>());
            // Bare numeric ids share the same ushort key space as the PacketTypeDef values. If an
            // enum member is later given one of these numbers, both lines register the same key.
            Packet.RegisterPacket(1012, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1013, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(3011, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1014, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(3012, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1015, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1016, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_PVPCommand, new TemplatePacketCreator<Packet3Int>());
            // Hero update reuses PacketHeroData, the same class as PACKET_HeroData, so both
            // messages are read and written the same way.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_HeroUpdate, new TemplatePacketCreator<PacketHeroData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_TrainHero, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SetHeroState, new TemplatePacketCreator<PacketSetHeroState>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SetDefaultHeroTeam, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ItemTable, new TemplatePacketCreator<PacketItemTable>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ItemData, new TemplatePacketCreator<PacketItemData>());
            // Selling an item reuses PacketItemData. Task progress further down does the same, so
            // changing that class alters all of these messages.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SellItem, new TemplatePacketCreator<PacketItemData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_UseItem, new TemplatePacketCreator<PacketEquipmentData>());
            Packet.RegisterPacket(3018, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4001, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4002, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4003, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4004, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4005, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4006, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4007, new TemplatePacketCreator<PacketSimple>());
            // PacketItemData is reused for task progress, and PacketItemTable for accepted tasks,
            // so a field change in either class also changes these task messages.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_UpdateTaskProgress, new TemplatePacketCreator<PacketItemData>());
            Packet.RegisterPacket(4009, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_AcceptTaskSucceed, new TemplatePacketCreator<PacketItemTable>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ToweekData, new TemplatePacketCreator<PacketToweekData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_EpicListSave, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_GetCheckinData, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_Checkin, new TemplatePacketCreator<PacketSimple>());
            // Buying a stage pack replies with full PacketPlayerData, the same class used for
            // PACKET_PlayerData and PACKET_SynPlayerData.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_BuyPackStage, new TemplatePacketCreator<PacketPlayerData>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_HeroChangeStar, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_HeroSell, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RobStage, new TemplatePacketCreator<PacketRobComplete>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_NotifyMail, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RobList, new TemplatePacketCreator<PacketRobFightList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_LearnEmblemSkill, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_SetEmblemSkill, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_RechargeReward, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_MailList, new TemplatePacketCreator<PacketMail>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ReadMail, new TemplatePacketCreator<PacketMail>());
            Packet.RegisterPacket(3029, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1030, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1031, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1032, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1033, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1034, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_NPCData, new TemplatePacketCreator<PacketUserList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_TestUserData, new TemplatePacketCreator<PacketUserList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ShowPlayerInfo, new TemplatePacketCreator<PacketUserShowData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SynPlayerData, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RobFightList, new TemplatePacketCreator<PacketRobFightList>());
            // Arena results, tower battles and PvP results all share PacketFightData. Keep its
            // layout compatible with every sender of these ids.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ArenaFightResult, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DemonAltar, new TemplatePacketCreator<PacketLadderHeroExp>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_TowerBattle, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_AuctionData, new TemplatePacketCreator<PacketAuctionData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ShopData, new TemplatePacketCreator<PacketShopData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_BuyShopItemResult, new TemplatePacketCreator<PacketBuyShopItem>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_PresentFriendResult, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_GetPresentFriendResult, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_UseGiftCode, new TemplatePacketCreator<PacketGiftCode>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RechargeAuthRequestSend, new TemplatePacketCreator<PacketIosCharge>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_Additional_Packet2, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DEMONCLEAR, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_LegionSkillList, new TemplatePacketCreator<PacketLegionSkillList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_UsePhyPowerBottle, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_UsePhyPowerBottleResult, new TemplatePacketCreator<PacketSweepResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_JoinGuild, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_LegionInstanceResetResult, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_SummonHeroResult, new TemplatePacketCreator<PacketSummonResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetFarRewards, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_StarUpEquipment, new TemplatePacketCreator<PacketStarUpEquipment>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GotAward, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_EquipResult, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_FarAwardResult, new TemplatePacketCreator<PacketFarData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_FarAwardResult2, new TemplatePacketCreator<PacketFarAward>());
            // Id 1043 carries a PacketString rather than PacketSimple, unlike the other bare
            // numeric ids.
            Packet.RegisterPacket(1043, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket(1047, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_Rewards, new TemplatePacketCreator<PacketAdventureItem>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_Rewards, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_ExchangeRewards, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetTopList, new TemplatePacketCreator<PacketRobTopList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetTopListValue, new TemplatePacketCreator<PacketRobTopListDetail>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_I_AddFriend, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_LeagueInstElapseTimeAfterFirstStar, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_GetPenetralia, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_PenetraliaResult, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_Penetralias, new TemplatePacketCreator<PacketIntList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_PenetraliaNotology, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_GodWill, new TemplatePacketCreator<PacketPropMgr>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_SetBanner, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_Additional_Packet3, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_FriendDataList, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_PresentFriend, new TemplatePacketCreator<PacketFriendData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DestroyFriend, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_AgreeAddFriend, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RejectFriend, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_Rewards, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RechargeRewardList, new TemplatePacketCreator<PacketIntList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityChargeGift, new TemplatePacketCreator<PacketActivityChargeGift>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityComsumeGift, new TemplatePacketCreator<PacketActivityConsumeGift>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityExchange, new TemplatePacketCreator<PacketActivityExchange>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityVipGift, new TemplatePacketCreator<PacketActivityVipGift>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityDataList, new TemplatePacketCreator<PacketActivityData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetRewardList, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SkillCastingAccel, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_Additional_Packet4, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_Additional_Packet5, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_WorldBoss, new TemplatePacketCreator<PacketWorldBoss>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_ExitGridFight, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_FightResult, new TemplatePacketCreator<PacketFightResultWorldBoss>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DailyMission, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DailyMissionContribution, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_DailyMissionReward, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_S_DailyMissionData, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_DailyMissionData, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_DailyMissionResult, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_SysMessage, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SendMail, new TemplatePacketCreator<PacketMsgData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_AskRemain, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RemainData, new TemplatePacketCreator<PacketMsgData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SendMailResult, new TemplatePacketCreator<PacketMsgWithFriend>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_PVPFightData, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_PVPFightResult, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_RTPVPFightStart, new TemplatePacketCreator<PacketRTPVPFightStart>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_RTPVPFightNode, new TemplatePacketCreator<PacketRTPVPFightNode>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_StartRTPVPFight, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_HeroPlayed, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_OpponentData, new TemplatePacketCreator<PacketUserShortData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_ReqOpponentData, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_FreeHero, new TemplatePacketCreator<PacketRTPvPFreeHero>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_RTPvPHeroes, new TemplatePacketCreator<PacketRTPvPHeroes>());
			// Lines indented with tabs are registered in exactly the same way as the
			// space-indented ones.
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_KingAward, new TemplatePacketCreator<PacketRobFightList>());
			Packet.RegisterPacket(1063, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1064, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1065, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1066, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1067, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_OpenSingleMatch2, new TemplatePacketCreator<Packet3Int>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SingleLevelUp, new TemplatePacketCreator<Packet2Int>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SingleLevelUp2, new TemplatePacketCreator<PacketChat>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RGetSingleLevelUpReward, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_NewSystem, new TemplatePacketCreator<PacketChatBroadcast>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_SingleLevelUp, new TemplatePacketCreator<PacketChatMsgList>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SingleLevelUpWithName, new TemplatePacketCreator<PacketUserShortData>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RGetSinglePackageReward, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_SysMessage2, new TemplatePacketCreator<PacketTopListGroup>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_F_GetFamousDetail, new TemplatePacketCreator<PacketTopListData>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_F_Famous, new TemplatePacketCreator<Packet2Int>());
			Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_ActivityOnlineGift, new TemplatePacketCreator<PacketActivityOnlineGift>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetEventFinish, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_GetEventReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_MyInviteeList, new TemplatePacketCreator<PacketInviteeList>());
            Packet.RegisterPacket(1075, new TemplatePacketCreator<PacketSimple>());
            // PACKET_MyInviteeListAward is registered here and again two lines below with the same
            // creator type. The second call repeats the same id-to-type pair.
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_MyInviteeListAward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_C_CMDAction, new TemplatePacketCreator<PacketClientAct>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_MyInviteeListAward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_R_GetSingleLevelUpReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_R_RemoveRepeatSingleLevelUpReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_R_GetSinglePackageReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_TreasureDiscData, new TemplatePacketCreator<PacketTreasureDiscData>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_RequestTreasure, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_TreasureLogData, new TemplatePacketCreator<PacketTreasureLogList>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_RoleState, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_NotifyTreaItems, new TemplatePacketCreator<PacketNotifyItems>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_SelectItemState, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SummonHero, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_TurnCards, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_SummonAll, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_N_SelectPackageItemState, new TemplatePacketCreator<PacketActivityContinusLogin>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RSpecRechargeReward, new TemplatePacketCreator<PacketActivitySpecCharge>());
            Packet.RegisterPacket((ushort)PacketTypeDef.PACKET_RSpecConsumeReward, new TemplatePacketCreator<PacketActivitySpecConsume>());
        }
    }

    /// <summary>
    /// Compact hero summary holding four ints, written as 16 bytes on the wire. It can be expanded
    /// into a HeroData that carries only these fields.
    /// </summary>
    public class HeroShortData
    {
        /// <summary>
        /// Writes heroId, level, quality and star in that order, each as a 4-byte little-endian int
        /// from BinaryWriter.Write(int). Restore must read the fields back in this exact order.
        /// Adding or reordering a field changes the wire format for both ends.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            // The field order is heroId, level, quality, then star, and it must match Restore
            // below.
            bw.Write(heroId);
            bw.Write(level);
            bw.Write(quality);
            bw.Write(star);
        }

        /// <summary>
        /// Reads exactly 16 bytes in the same order Pack wrote them. If the stream ends early,
        /// BinaryReader throws EndOfStreamException and the fields already read keep their new
        /// values.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            // Fields are assigned one by one as they are read, so a failed read leaves the object
            // partly overwritten.
            heroId = br.ReadInt32();
            level = br.ReadInt32();
            quality = br.ReadInt32();
            star = br.ReadInt32();
        }

        /// <summary>
        /// Returns a new HeroData filled with only the four summary fields. Every other HeroData
        /// member keeps whatever default HeroData's constructor gives it.
        /// </summary>
        public HeroData ToHeroData()
        {
            // A fresh instance is built on each call, so changes to the result do not affect this
            // summary.
            HeroData data = new HeroData();
            data.heroId = heroId;
            data.level = level;
            data.quality = quality;
            data.star = star;
            return data;
        }

        public int heroId;
        public int level;
        public int quality;
        public int star;
    }
}

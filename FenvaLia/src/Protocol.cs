/*
 * Builds the lookup that pairs message ids with the packet classes that carry them, and defines a
 * small hero record that serializes itself as four 32-bit integers. InitProtocol is a flat run of
 * Packet.RegisterPacket calls. Each call passes an id cast to ushort, taken from the PIDC2S,
 * PIDS2C or PIDRich enums or written as a bare number, together with a TemplatePacketCreator for
 * one packet class. Many ids share a class such as PacketSimple, Packet2Int or PacketPlayerData,
 * so editing one class changes the payload of every id paired with it. HeroShortData writes and
 * reads its fields in one fixed order, and ToHeroData copies them into a new HeroData.
 */
using System.IO;
using mmo;

namespace FenvaLia
{
    /// <summary>
    /// Has no fields or instance members, only the static InitProtocol method. The method has no
    /// guard, so calling it twice repeats every RegisterPacket call, and the effect of that is up
    /// to Packet.RegisterPacket.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// 协议初始化，协议编写参照结构Packet代码
        /// </summary>
        public static void InitProtocol()
        {
            // GM commands travel as PacketResult. Rename in both directions, SearchFriend,
            // AddFriend, SearchChatTarget, HomeBoxResult, IosChargeDone and ScrollTips use the
            // same class further down, so they all share one layout.
            Packet.RegisterPacket((ushort)PIDC2S.GMCommand, new TemplatePacketCreator<PacketResult>());
            // A PvE fight request has its own class, PacketReqPVEFight. PveDone on the next line
            // uses PacketPVEDone, and the PIDS2C ids PveFightBegin and PveFightNodes get separate
            // classes a few lines below.
            Packet.RegisterPacket((ushort)PIDC2S.RequestPveFight, new TemplatePacketCreator<PacketReqPVEFight>());
            Packet.RegisterPacket((ushort)PIDC2S.PveDone, new TemplatePacketCreator<PacketPVEDone>());
            // Opening the home box needs no payload class of its own, so it uses PacketSimple.
            // PIDS2C.HomeBoxResult, registered later, is bound to PacketResult instead.
            Packet.RegisterPacket((ushort)PIDC2S.OpenHomeRandBox, new TemplatePacketCreator<PacketSimple>());
            // Summon requests use Packet2Int, which only supplies two integers. What they mean is
            // left to the code that reads them. PIDS2C.SummonResult is bound to the separate class
            // PacketSummonResult.
            Packet.RegisterPacket((ushort)PIDC2S.RequestSummon, new TemplatePacketCreator<Packet2Int>());
            // PacketPlayerData is registered under four ids in this method: here, and for
            // OtherHomeData, ToplistChallenge and DuelUserData. A field change in that class
            // therefore alters all four messages.
            Packet.RegisterPacket((ushort)PIDS2C.PlayerData, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PIDS2C.PveFightBegin, new TemplatePacketCreator<PacketFightBegin>());
            // PvE fight nodes are the first of four ids bound to PacketFightData. The other three
            // are the ladder, rob and duel ids further down.
            Packet.RegisterPacket((ushort)PIDS2C.PveFightNodes, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PIDS2C.AddHero, new TemplatePacketCreator<PacketHeroData>());
            // Both arena client requests, the fight request and the reward claim, are registered
            // with PacketSimple. Their server-side ids ArenaFight and ArenaReward each get a
            // dedicated class.
            Packet.RegisterPacket((ushort)PIDC2S.RequestArenaFight, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.GetArenaReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.ArenaFight, new TemplatePacketCreator<PacketArenaFight>());
            Packet.RegisterPacket((ushort)PIDS2C.ArenaReward, new TemplatePacketCreator<PacketArenaReward>());
            // Refreshing dungeon times sends a single PacketStageData, while UserStageData on the
            // next line sends the list form, PacketStageDataList.
            Packet.RegisterPacket((ushort)PIDS2C.RefreshDungeonTimes, new TemplatePacketCreator<PacketStageData>());
            Packet.RegisterPacket((ushort)PIDS2C.UserStageData, new TemplatePacketCreator<PacketStageDataList>());
            Packet.RegisterPacket((ushort)PIDS2C.StageComplete, new TemplatePacketCreator<PacketStageComplete>());
            Packet.RegisterPacket((ushort)PIDS2C.GuildStageComplete, new TemplatePacketCreator<PacketGuildStageComplete>());
            // Bare numeric ids share the same ushort key space as the enum ids. If an
            // enum member is later given one of these numbers, both lines register the same key.
            Packet.RegisterPacket(1012, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1013, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(3011, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1014, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(3012, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1015, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1016, new TemplatePacketCreator<PacketSimple>());
            // Packet3Int is bound to five client ids: SetHeroPos here, then SkillUpHero,
            // GetMailAttachment, LevelUpEquipment and SetTempHeroPos. Its three integers are read
            // differently by each handler.
            Packet.RegisterPacket((ushort)PIDC2S.SetHeroPos, new TemplatePacketCreator<Packet3Int>());
            // Hero update reuses PacketHeroData, the same class as PIDS2C.AddHero, so both
            // messages are read and written the same way.
            Packet.RegisterPacket((ushort)PIDS2C.HeroChanged, new TemplatePacketCreator<PacketHeroData>());
            // Removing a hero uses PacketSimple, unlike AddHero and HeroChanged, which carry a
            // full PacketHeroData.
            Packet.RegisterPacket((ushort)PIDS2C.RemoveHero, new TemplatePacketCreator<PacketSimple>());
            // Changing a hero's state has its own class, PacketSetHeroState, while dismissing a
            // hero on the next line needs only PacketSimple.
            Packet.RegisterPacket((ushort)PIDC2S.SetHeroState, new TemplatePacketCreator<PacketSetHeroState>());
            Packet.RegisterPacket((ushort)PIDC2S.HeroDismiss, new TemplatePacketCreator<PacketSimple>());
            // The whole item table comes as PacketItemTable and single items come as
            // PacketItemData. The pair is reused below for the PIDRich award ids.
            Packet.RegisterPacket((ushort)PIDS2C.ItemTable, new TemplatePacketCreator<PacketItemTable>());
            Packet.RegisterPacket((ushort)PIDS2C.ItemData, new TemplatePacketCreator<PacketItemData>());
            // Added items reuse PacketItemData. PIDRich.s2cAward further down does the same, so
            // changing that class alters all of these messages.
            Packet.RegisterPacket((ushort)PIDS2C.AddItem, new TemplatePacketCreator<PacketItemData>());
            Packet.RegisterPacket((ushort)PIDS2C.EquipmentData, new TemplatePacketCreator<PacketEquipmentData>());
            // A second block of bare ids, 3018 and 4001 through 4007, is again bound to
            // PacketSimple.
            Packet.RegisterPacket(3018, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4001, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4002, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4003, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4004, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4005, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4006, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(4007, new TemplatePacketCreator<PacketSimple>());
            // PacketItemData is reused for PIDRich.s2cAward, and PacketItemTable for s2cAwardList,
            // so a field change in either class also changes these award messages.
            Packet.RegisterPacket((ushort)PIDRich.s2cAward, new TemplatePacketCreator<PacketItemData>());
            // Bare id 4009 sits between the two PIDRich award registrations and, like the other
            // bare ids, maps to PacketSimple.
            Packet.RegisterPacket(4009, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDRich.s2cAwardList, new TemplatePacketCreator<PacketItemTable>());
            // The Toweek id has its own class, PacketToweekData, which no other id in this method
            // uses.
            Packet.RegisterPacket((ushort)PIDS2C.Toweek, new TemplatePacketCreator<PacketToweekData>());
            Packet.RegisterPacket((ushort)PIDC2S.SkillUpHero, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PIDC2S.SetLeader, new TemplatePacketCreator<Packet2Int>());
            // The rob flow mixes classes. RequestRob, RobStart and RobDone use PacketSimple,
            // RobComplete uses PacketRobComplete, and the fight record list uses
            // PacketRobFightList.
            Packet.RegisterPacket((ushort)PIDC2S.RequestRob, new TemplatePacketCreator<PacketSimple>());
            // Another player's home arrives as full PacketPlayerData, the same class used for
            // PIDS2C.PlayerData and PIDS2C.ToplistChallenge.
            Packet.RegisterPacket((ushort)PIDS2C.OtherHomeData, new TemplatePacketCreator<PacketPlayerData>());
			Packet.RegisterPacket((ushort)PIDS2C.RobStart, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket((ushort)PIDC2S.RobDone, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.RobComplete, new TemplatePacketCreator<PacketRobComplete>());
            Packet.RegisterPacket((ushort)PIDC2S.GetRobFightRecord, new TemplatePacketCreator<PacketSimple>());
            // PacketRobFightList is bound to three ids: RobFightList here, LadderFightList and
            // RTPVPFightList. A field change in it affects rob, ladder and real-time PvP history
            // alike.
            Packet.RegisterPacket((ushort)PIDS2C.RobFightList, new TemplatePacketCreator<PacketRobFightList>());
            Packet.RegisterPacket((ushort)PIDC2S.LoadMail, new TemplatePacketCreator<PacketSimple>());
            // Claiming a mail attachment uses Packet3Int, and deleting mail on the next line uses
            // Packet2Int, so their integer counts differ.
            Packet.RegisterPacket((ushort)PIDC2S.GetMailAttachment, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PIDC2S.DelMail, new TemplatePacketCreator<Packet2Int>());
            // Mail uses PacketMail in both directions, for the client's SendMail and the server's
            // Mail. Client and server must agree on one layout for both ids.
            Packet.RegisterPacket((ushort)PIDC2S.SendMail, new TemplatePacketCreator<PacketMail>());
            Packet.RegisterPacket((ushort)PIDS2C.Mail, new TemplatePacketCreator<PacketMail>());
            // Bare ids 3029 and 1030 through 1034 are all paired with PacketSimple.
            Packet.RegisterPacket(3029, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1030, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1031, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1032, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1033, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket(1034, new TemplatePacketCreator<PacketSimple>());
            // The toplist header and target ids both use PacketUserList. The detailed target view
            // uses PacketUserShowData, and a toplist challenge returns the full PacketPlayerData.
            Packet.RegisterPacket((ushort)PIDS2C.ToplistHeader, new TemplatePacketCreator<PacketUserList>());
            Packet.RegisterPacket((ushort)PIDS2C.ToplistTarget, new TemplatePacketCreator<PacketUserList>());
            Packet.RegisterPacket((ushort)PIDS2C.ToplistTargetShowData, new TemplatePacketCreator<PacketUserShowData>());
            Packet.RegisterPacket((ushort)PIDS2C.ToplistChallenge, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PIDS2C.LadderFightList, new TemplatePacketCreator<PacketRobFightList>());
            // Ladder, rob and duel fight nodes all share PacketFightData. Keep its
            // layout compatible with every sender of these ids.
            Packet.RegisterPacket((ushort)PIDS2C.LadderFightNodes, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PIDS2C.LadderFightHeroExp, new TemplatePacketCreator<PacketLadderHeroExp>());
            Packet.RegisterPacket((ushort)PIDS2C.RobFightNodes, new TemplatePacketCreator<PacketFightData>());
            Packet.RegisterPacket((ushort)PIDS2C.AuctionData, new TemplatePacketCreator<PacketAuctionData>());
            Packet.RegisterPacket((ushort)PIDS2C.ShopData, new TemplatePacketCreator<PacketShopData>());
            Packet.RegisterPacket((ushort)PIDC2S.BuyShopItem, new TemplatePacketCreator<PacketBuyShopItem>());
            // PacketFriendDataList is bound to SearchFriendRes, FriendList and FriendRequest,
            // while a single new friend arrives as PacketFriendData.
            Packet.RegisterPacket((ushort)PIDS2C.SearchFriendRes, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PIDS2C.FriendList, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PIDC2S.GetGiftByCode, new TemplatePacketCreator<PacketGiftCode>());
            // The iOS charge request has its own class, PacketIosCharge. Its completion,
            // IosChargeDone, is registered later with PacketResult.
            Packet.RegisterPacket((ushort)PIDC2S.IosCharge, new TemplatePacketCreator<PacketIosCharge>());
            // The two Rename ids come from different enums, PIDC2S here and PIDS2C a few lines
            // down, and both use PacketResult.
            Packet.RegisterPacket((ushort)PIDC2S.Rename, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PIDC2S.SelectLeaderSkill, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDS2C.LegionSkillList, new TemplatePacketCreator<PacketLegionSkillList>());
            // A sweep request carries Packet2Int, and its result has the dedicated
            // PacketSweepResult.
            Packet.RegisterPacket((ushort)PIDC2S.Sweep, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDS2C.SweepResult, new TemplatePacketCreator<PacketSweepResult>());
            Packet.RegisterPacket((ushort)PIDS2C.Rename, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PIDS2C.HomeBoxResult, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PIDS2C.SummonResult, new TemplatePacketCreator<PacketSummonResult>());
            Packet.RegisterPacket((ushort)PIDC2S.TutorialStepDone, new TemplatePacketCreator<PacketSimple>());
            // Equipment upgrades use three different classes: star-up has PacketStarUpEquipment,
            // level-up Packet3Int and color-up Packet2Int.
            Packet.RegisterPacket((ushort)PIDC2S.StarUpEquipment, new TemplatePacketCreator<PacketStarUpEquipment>());
            Packet.RegisterPacket((ushort)PIDC2S.LevelUpEquipment, new TemplatePacketCreator<Packet3Int>());
            Packet.RegisterPacket((ushort)PIDC2S.ColorUpEquipment, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDS2C.FarData, new TemplatePacketCreator<PacketFarData>());
            Packet.RegisterPacket((ushort)PIDS2C.FarAwardData, new TemplatePacketCreator<PacketFarAward>());
            // Bare id 1043 is the only bare id not bound to PacketSimple. It uses PacketString,
            // like RandName and EnterInviteCode.
            Packet.RegisterPacket(1043, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket(1047, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.AdventureItem, new TemplatePacketCreator<PacketAdventureItem>());
            // PacketItemList is bound to BoxResult, MapAwardBoxRes, SoulBoxRes and
            // ActivityFirstChargeGift.
            Packet.RegisterPacket((ushort)PIDS2C.BoxResult, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PIDS2C.MapAwardBoxRes, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PIDS2C.RobToplistHeader, new TemplatePacketCreator<PacketRobTopList>());
            Packet.RegisterPacket((ushort)PIDS2C.RobToplistDetail, new TemplatePacketCreator<PacketRobTopListDetail>());
            Packet.RegisterPacket((ushort)PIDC2S.GetRandName, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.RandName, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((ushort)PIDC2S.GetMapAward, new TemplatePacketCreator<Packet2Int>());
            // The map award state comes back as Packet2Int, the same class the GetMapAward request
            // uses.
            Packet.RegisterPacket((ushort)PIDS2C.MapAwardState, new TemplatePacketCreator<Packet2Int>());
            // PacketIntList serves both SoulBoxInfo and ActivityGrowPlan.
            Packet.RegisterPacket((ushort)PIDS2C.SoulBoxInfo, new TemplatePacketCreator<PacketIntList>());
            Packet.RegisterPacket((ushort)PIDS2C.SoulBoxRes, new TemplatePacketCreator<PacketItemList>());
            // The settings data arrives as PacketPropMgr. The matching request, GetSettingProp, is
            // registered near the end with PacketSimple.
            Packet.RegisterPacket((ushort)PIDS2C.SettingProp, new TemplatePacketCreator<PacketPropMgr>());
            Packet.RegisterPacket((ushort)PIDC2S.SearchFriend, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PIDC2S.AddFriend, new TemplatePacketCreator<PacketResult>());
            Packet.RegisterPacket((ushort)PIDS2C.FriendRequest, new TemplatePacketCreator<PacketFriendDataList>());
            Packet.RegisterPacket((ushort)PIDS2C.NewFriend, new TemplatePacketCreator<PacketFriendData>());
            Packet.RegisterPacket((ushort)PIDC2S.FriendDual, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.GetGrowPlanGem, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.LoadActivity, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityFirstChargeGift, new TemplatePacketCreator<PacketItemList>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityGrowPlan, new TemplatePacketCreator<PacketIntList>());
            // Each activity panel id from here to ActivityData has its own class. The activity
            // claim requests below use Packet2Int or PacketSimple.
            Packet.RegisterPacket((ushort)PIDS2C.ActivityChargeGift, new TemplatePacketCreator<PacketActivityChargeGift>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityConsumeGift, new TemplatePacketCreator<PacketActivityConsumeGift>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityExchange, new TemplatePacketCreator<PacketActivityExchange>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityVipGift, new TemplatePacketCreator<PacketActivityVipGift>());
            Packet.RegisterPacket((ushort)PIDS2C.ActivityData, new TemplatePacketCreator<PacketActivityData>());
            Packet.RegisterPacket((ushort)PIDC2S.GetActivityConsumeGift, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDC2S.GetActivityExchangeGift, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDC2S.BuyVipGift, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.LoadWorldBoss, new TemplatePacketCreator<PacketSimple>());
            // The world boss state has PacketWorldBoss and the fight result has
            // PacketFightResultWorldBoss. Loading the boss and buying extra attempts send only
            // PacketSimple.
            Packet.RegisterPacket((ushort)PIDS2C.WorldBoss, new TemplatePacketCreator<PacketWorldBoss>());
            Packet.RegisterPacket((ushort)PIDC2S.BuyWorldBossTimes, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.FightResultWorldBoss, new TemplatePacketCreator<PacketFightResultWorldBoss>());
            // PacketMission is bound to the client's AcceptMission and the server's Mission and
            // NewMission. DelMission, FinishMission and MissionResult use Packet2Int.
            Packet.RegisterPacket((ushort)PIDC2S.AcceptMission, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PIDC2S.DelMission, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDC2S.FinishMission, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDS2C.Mission, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PIDS2C.NewMission, new TemplatePacketCreator<PacketMission>());
            Packet.RegisterPacket((ushort)PIDS2C.MissionResult, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDC2S.ReadMsgFrom, new TemplatePacketCreator<PacketSimple>());
            // PacketMsgData is used both for sending a message and for the server's NewMsgData.
            // The full conversation with a friend uses PacketMsgWithFriend.
            Packet.RegisterPacket((ushort)PIDC2S.SendMsg, new TemplatePacketCreator<PacketMsgData>());
            Packet.RegisterPacket((ushort)PIDC2S.LoadMsg, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.NewMsgData, new TemplatePacketCreator<PacketMsgData>());
            Packet.RegisterPacket((ushort)PIDS2C.MsgWithFriend, new TemplatePacketCreator<PacketMsgWithFriend>());
            Packet.RegisterPacket((ushort)PIDS2C.DuelUserData, new TemplatePacketCreator<PacketPlayerData>());
            Packet.RegisterPacket((ushort)PIDS2C.DuelFightNodes, new TemplatePacketCreator<PacketFightData>());
            // The real-time PvP ids span fight start, nodes, abort, result, matching, sign-up,
            // free heroes, hero lists and history. Abort and sign-up response carry PacketSimple,
            // and the result carries Packet2Int.
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPFightStart, new TemplatePacketCreator<PacketRTPVPFightStart>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPFightNode, new TemplatePacketCreator<PacketRTPVPFightNode>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPFightAbort, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPFightResult, new TemplatePacketCreator<Packet2Int>());
            // PacketUserShortData is shared by RTPVPMatchTarget and ChatTargetInfo.
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPMatchTarget, new TemplatePacketCreator<PacketUserShortData>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPMatchSignUpResponse, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPMatchFreeHero, new TemplatePacketCreator<PacketRTPvPFreeHero>());
            Packet.RegisterPacket((ushort)PIDS2C.RTPVPMatchHeroes, new TemplatePacketCreator<PacketRTPvPHeroes>());
			Packet.RegisterPacket((ushort)PIDS2C.RTPVPFightList, new TemplatePacketCreator<PacketRobFightList>());
			// Bare ids 1063 through 1067 are all paired with PacketSimple.
			Packet.RegisterPacket(1063, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1064, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1065, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1066, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket(1067, new TemplatePacketCreator<PacketSimple>());
			Packet.RegisterPacket((ushort)PIDC2S.SetTempHeroPos, new TemplatePacketCreator<Packet3Int>());
			Packet.RegisterPacket((ushort)PIDC2S.ReqActivityPvEFight, new TemplatePacketCreator<Packet2Int>());
			// Chat uses different classes per direction. The client's PIDC2S.Chat carries
			// PacketChat, while the server's PIDS2C.Chat carries PacketChatBroadcast, so the two
			// are not interchangeable.
			Packet.RegisterPacket((ushort)PIDC2S.Chat, new TemplatePacketCreator<PacketChat>());
			Packet.RegisterPacket((ushort)PIDS2C.IosChargeDone, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((ushort)PIDS2C.Chat, new TemplatePacketCreator<PacketChatBroadcast>());
			Packet.RegisterPacket((ushort)PIDS2C.ChatList, new TemplatePacketCreator<PacketChatMsgList>());
			Packet.RegisterPacket((ushort)PIDS2C.ChatTargetInfo, new TemplatePacketCreator<PacketUserShortData>());
			Packet.RegisterPacket((ushort)PIDC2S.SearchChatTarget, new TemplatePacketCreator<PacketResult>());
			Packet.RegisterPacket((ushort)PIDS2C.TopListGroup, new TemplatePacketCreator<PacketTopListGroup>());
			Packet.RegisterPacket((ushort)PIDS2C.TopListData, new TemplatePacketCreator<PacketTopListData>());
			// Common value changes come as Packet2Int, which is only a pair of integers.
			Packet.RegisterPacket((ushort)PIDS2C.CommonValueChange, new TemplatePacketCreator<Packet2Int>());
			Packet.RegisterPacket((ushort)PIDS2C.ActivityOnlineGift, new TemplatePacketCreator<PacketActivityOnlineGift>());
            Packet.RegisterPacket((ushort)PIDC2S.EnterInviteCode, new TemplatePacketCreator<PacketString>());
            Packet.RegisterPacket((ushort)PIDC2S.GetInviteeData, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.InviteeList, new TemplatePacketCreator<PacketInviteeList>());
            Packet.RegisterPacket(1075, new TemplatePacketCreator<PacketSimple>());
            // Online gift claims send PacketSimple, and PIDS2C.GetOnlineGift returns Packet2Int.
            // The gift panel itself is ActivityOnlineGift with its own class.
            Packet.RegisterPacket((ushort)PIDC2S.GetOnlineGift, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.ReportClientAct, new TemplatePacketCreator<PacketClientAct>());
            // The treasure disc requests use PacketSimple. The disc state and log have dedicated
            // classes, and TreasureResult is also PacketSimple.
            Packet.RegisterPacket((ushort)PIDC2S.GetTreasureDisc, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.BuyTreasure, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.UpgradeDisc, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.TreasureDiscData, new TemplatePacketCreator<PacketTreasureDiscData>());
            Packet.RegisterPacket((ushort)PIDS2C.TreasureResult, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.TreasureLogList, new TemplatePacketCreator<PacketTreasureLogList>());
            Packet.RegisterPacket((ushort)PIDS2C.GetOnlineGift, new TemplatePacketCreator<Packet2Int>());
            Packet.RegisterPacket((ushort)PIDS2C.NotifyItemsPanel, new TemplatePacketCreator<PacketNotifyItems>());
            // Scroll tips reuse PacketResult, the same class as GM commands.
            Packet.RegisterPacket((ushort)PIDS2C.ScrollTips, new TemplatePacketCreator<PacketResult>());
            // The three activity reward claims send PacketSimple, and their panels
            // ActContinusLogin, ActSpecCharge and ActSpecConsume each have a dedicated class.
            Packet.RegisterPacket((ushort)PIDC2S.GetActivityContinusLoginReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.GetActivitySpecChargeReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDC2S.GetActivitySpecConsumeReward, new TemplatePacketCreator<PacketSimple>());
            Packet.RegisterPacket((ushort)PIDS2C.ActContinusLogin, new TemplatePacketCreator<PacketActivityContinusLogin>());
            Packet.RegisterPacket((ushort)PIDS2C.ActSpecCharge, new TemplatePacketCreator<PacketActivitySpecCharge>());
            Packet.RegisterPacket((ushort)PIDS2C.ActSpecConsume, new TemplatePacketCreator<PacketActivitySpecConsume>());
            Packet.RegisterPacket((ushort)PIDC2S.GetSettingProp, new TemplatePacketCreator<PacketSimple>());
            // Mission data is loaded with a PacketSimple request. This is the final registration
            // in the list.
            Packet.RegisterPacket((ushort)PIDC2S.GetMissionData, new TemplatePacketCreator<PacketSimple>());
        }
    }

    /// <summary>
    /// Compact hero summary carrying four integers. It serializes itself with Pack and Restore and
    /// can be expanded into a HeroData.
    /// </summary>
    public class HeroShortData
    {
        /// <summary>
        /// Writes heroId, level, quality and star as four Int32 values, 16 bytes in total, because
        /// BinaryWriter.Write(int) emits four little-endian bytes. For heroId 7 and level 30, the
        /// output starts 07 00 00 00 1E 00 00 00. Restore depends on this exact order.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            bw.Write(heroId);
            bw.Write(level);
            bw.Write(quality);
            bw.Write(star);
        }

        /// <summary>
        /// Reads the four Int32 values back in Pack's order. If the stream ends early, BinaryReader
        /// throws EndOfStreamException, and any fields already assigned keep their new values. For
        /// example, after 8 bytes only heroId and level have changed.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            heroId = br.ReadInt32();
            level = br.ReadInt32();
            quality = br.ReadInt32();
            star = br.ReadInt32();
        }

        /// <summary>
        /// Makes a new HeroData and copies the four fields into it. Any other HeroData members stay
        /// as a new HeroData sets them, and later edits to the copy do not reach this object.
        /// </summary>
        public HeroData ToHeroData()
        {
            HeroData data = new HeroData();
            data.heroId = heroId;
            data.level = level;
            data.quality = quality;
            data.star = star;
            return data;
        }

        /// <summary>
        /// These fields are public and unchecked, so Pack writes whatever values they hold,
        /// negative ones included.
        /// </summary>
        public int heroId;
        public int level;
        public int quality;
        public int star;
    }
}

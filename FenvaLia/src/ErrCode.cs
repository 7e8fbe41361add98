/*
 * Result codes for operations. OK is 0, Unknown is -1, and the failure codes count up from
 * NoEnoughGold = 1.
 */
namespace FenvaLia
{
    public enum ErrCode
    {
        Unknown = -1,
        OK = 0,
        /// <summary>
        /// Only this member has an explicit value, and each later member is one more than the one
        /// before it. So InvalidTarget is 19 and NeedMoreSkillPoint is 59. Inserting a member
        /// shifts every value after it.
        /// </summary>
        NoEnoughGold = 1,
        NoEnoughGem,
        NoEnoughFood,
        NeedMoreMaterial,
        HeroCountLimited,
        HeroLevelLimited,
        HeroLevel,
        HeroNeedBreak,
        HeroStarMax,
        HeroQualityMax,
        NeedMoreSoulStone,
        NoMoreTimes,
        AuctionBidInvalidPrice,
        AcutionBidSold,
        AuctionBidTimeout,
        AuctionNotExist,
        SkillLevelLimit,
        InvalidWeapon,
        InvalidTarget,
        InvalidData,
        InvalidLeader,
        InvalidHero,
        InvalidQuest,
        InvalidQuestState,
        InvalidMaterial,
        InvalidMail,
        InvalidItem,
        Cooldown,
        InFighting,
        PrivLimit,
        InvalidReq,
        EnchantError,
        NoEnoughStrength,
        BagFull,
        NotEnoughHero,
        LegionLevel,
        NotEnoughSweepItem,
        NotStageMaxStar,
        TeamFull,
        VIPLevel,
        GuildLevelLimit,
        GuildExpNotEnough,
        GuildQuitTime,
        NoEnoughDkp,
        NoFarMonster,
        InvalidEquipment,
        StrengthLimit,
        NoEnoughItem,
        InvalidName,
        NameUsed,
        SubTeamFull,
        NameContainInvalidWord,
        RoleNotFound,
        GuildMateFighting,
        StageNotOpen,
        TeamEmptyNotAllowed,
        MapNotOpen,
        FuncNotOpen,
        NeedMoreSkillPoint,
    }
}

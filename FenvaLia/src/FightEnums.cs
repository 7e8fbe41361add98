namespace mmo
{
    // Values follow the facing switch in FightEntity.GetFaceDir and the moves in FightData.CalStandMethod.
    public enum STAND_METHOD
    {
        STAND_BESIDE = 1,
        STAND_RIGHT = 2,
        STAND_BEHIND = 3,
        STAND_LEFT = 4
    }
}

namespace FenvaLia
{
    // SUCCESS is 0: FightData tests 0 != CanCastActiveSkill(); the others only need to differ.
    public enum ENTITY_CAST_RES
    {
        SUCCESS = 0,
        DEATH,
        STUNNED,
        SILENCED,
        MP_EMPTY,
        NO_ACTIVE_SKILL
    }

    // SET and SET2 are the 1 and 2 LegionSkill writes into castNowFlag; 0 is unset.
    public enum CAST_NOW_FLAG
    {
        SET = 1,
        SET2 = 2,
        FINISH = 3
    }

    // IDLE is 0: EntityState proceeds only while actState == 0.
    public enum ENTITY_ACT_STATE
    {
        IDLE = 0,
        CAST_SKILL = 1
    }

    // Monster table AIType; heroes get 0, and an unknown value falls back to melee first.
    public enum PVEAIType
    {
        MELEE_FIRST = 0,
        MELEE_LAST = 1,
        SUMMONER_FIRST = 2
    }

    // QuestInfo.questType: 0 achievement (never refreshed), 1 daily.
    public enum ChallengeType
    {
        NoRefresh = 0,
        DayRefresh = 1
    }

    // FightNodeState.state: FightEntity.OnEntityPushToFight writes 1 for fighting.
    public enum STATETYPE
    {
        WAIT = 0,
        FIGHT = 1
    }

    // Rates and chances are in ten-thousandths.
    public static class CONST
    {
        public const int TEN_THOUSAND = 10000;
    }

    // ItemInfo.columnInBag: 1 equipment bag, 2 material bag.
    public enum EquipmentSlot
    {
        EquipMentBag = 1
    }
}

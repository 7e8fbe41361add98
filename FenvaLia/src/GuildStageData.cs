/*
 * Holds one guild stage's progress and its single active fighter, plus a per-user damage record.
 * Pack and Restore share a fixed layout in which the length of the monster HP array comes from
 * StaticData.GuildStageMonsterMaxCount, and monsterID is not in the stream. CheckFightState clears
 * the active fighter once its preparation or fight window has passed.
 */
using mmo;
using System.IO;

namespace FenvaLia
{
    public class GuildStageData
    {
        public int guildId;
        public int mapId;
        public int stageId;
        public int startTime;
        public int state;
        public int fightStep;

        /// <summary>
        /// Both arrays are sized once from the static count, and Pack and Restore loop over that
        /// same count.
        /// </summary>
        public int[] monsterHP = new int [StaticData.GuildStageMonsterMaxCount];
        public int[] monsterID = new int[StaticData.GuildStageMonsterMaxCount];

        public int curFightUser;
        public int curFightState ;
        public int curFightStartTime;
        

        public void Pack(BinaryWriter bw)
        {
            bw.Write(guildId); 
            bw.Write(mapId);
            bw.Write(stageId);
            bw.Write(startTime);
            bw.Write(state);
            bw.Write(fightStep);
            for (int i = 0; i < StaticData.GuildStageMonsterMaxCount; i++)
            {
                bw.Write(monsterHP[i]);
            }

            bw.Write(curFightUser);
            bw.Write(curFightState);
            bw.Write(curFightStartTime);
        }

        public void Restore(BinaryReader br)
        {
            guildId = br.ReadInt32(); 
            mapId = br.ReadInt32();
            stageId = br.ReadInt32();
            startTime = br.ReadInt32();
            state = br.ReadInt32();
            fightStep = br.ReadInt32();
            for (int i = 0; i < StaticData.GuildStageMonsterMaxCount; i++)
            {
                monsterHP[i] = br.ReadInt32();
            }

            curFightUser = br.ReadInt32();
            curFightState = br.ReadInt32();
            curFightStartTime = br.ReadInt32();
        }

        /// <summary>
        /// While curFightState is 0 the preparation limit applies, otherwise the fight limit. For
        /// example, a start of 1000 with a limit of 30 is cleared once the current timestamp
        /// exceeds 1030. All three fighter fields are reset together.
        /// </summary>
        public void CheckFightState()
        {
            int time = Timer.TimestampNow();
            if (curFightUser != 0)
            {
                if (curFightState == 0)
                {
                    if (curFightStartTime + StaticData.GuildStagePrepareTime < time)
                    {
                        curFightUser = 0;
                        curFightState = 0;
                        curFightStartTime = 0;
                    }
                }
                else
                {
                    if (curFightStartTime + StaticData.GuildStageFightTime < time)
                    {
                        curFightUser = 0;
                        curFightState = 0;
                        curFightStartTime = 0;
                    }
                }
            }
        }
    }

    public class GuildMemberDamageData
    {
        public int guild_id;
        public int user_serial;
        public int mapId;
        public int totalDamage;
        public int time;
    }
}

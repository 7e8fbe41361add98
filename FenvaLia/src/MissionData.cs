/*
 * Tracks one mission run: up to three hero slots, a start time, a success rate and a state, with
 * the MissionInfo row looked up lazily by missionId. CalcRate scores the slotted heroes against
 * the mission's area, fight, living-skill and monster requirements, and records in
 * heroMatchMonster which slot covered which monster; IsMonsterMatch reads that record. PackTo and
 * RestoreFrom keep the persistent fields in one fixed order, and remainSeconds derives the
 * countdown from startTime and the current clock.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    public class MissionData
    {
        public int missionSerial;
        public int missionId;
        /// <summary>
        /// Slot array of length 3; 0 marks an empty slot, which heroCount and AddHero rely on.
        /// </summary>
        public int[] heroId = new int[3];
        /// <summary>
        /// Per slot, the index into info.monsterType that CalcRate matched the hero to, or -1; it
        /// holds zeros until CalcRate runs and is neither serialized nor copied.
        /// </summary>
        public int[] heroMatchMonster = new int[3];
        public DateTime startTime;
        public int rate;
        public int state;
        public MissionInfo info;
        /// <summary>
        /// State 0 reports the full duration; any other state counts down from startTime. Duration
        /// 30 with 10 minutes passed gives 1800 - 600 = 1200 seconds, and once the time is up it
        /// stays at 0.
        /// </summary>
        public int remainSeconds
        {
            get
            {
                if (info == null) info = MissionInfo.table[missionId];
                if (state == 0)
                    return info.duration * 60;
                else
                {
                    double passedTime = (DateTime.Now - startTime).TotalSeconds;
                    double remain = info.duration*60 - passedTime;
                    if (remain < 0) remain = 0;
                    // Convert.ToInt32 rounds the double to the nearest integer, with halves going
                    // to even.
                    return Convert.ToInt32(remain);
                }
            }
        }
        public int heroCount
        {
            get
            {
                int count=0;
                for (int i = 0; i < heroId.Length; i++)
                {
                    if (heroId[i] > 0) count++;
                }
                return count;
            }
        }
        /// <summary>
        /// Returns the slot index of hId, or -1 if it is absent; passing 0 finds the first empty
        /// slot.
        /// </summary>
        public int ContainsHero(int hId)
        {
            for (int i = 0; i < heroId.Length; i++)
            {
                if (heroId[i] == hId) return i;
            }
            return -1;
        }
        /// <summary>
        /// Writes serial, id, the three hero ids, startTime as Int64 ticks, rate and state;
        /// RestoreFrom must read exactly this sequence.
        /// </summary>
        public void PackTo(System.IO.BinaryWriter bw)
        {
            bw.Write(missionSerial);
            bw.Write(missionId);
            for (int i = 0; i < heroId.Length; i++)
            {
                bw.Write(heroId[i]);
            }
            bw.Write(startTime.Ticks);
            bw.Write(rate);
            bw.Write(state);
        }
        public void RestoreFrom(System.IO.BinaryReader br)
        {
            missionSerial = br.ReadInt32();
            missionId = br.ReadInt32();
            for (int i = 0; i < heroId.Length; i++)
            {
                heroId[i] = br.ReadInt32();
            }
            // new DateTime(ticks) restores the instant with DateTimeKind.Unspecified.
            startTime = new DateTime(br.ReadInt64());
            rate = br.ReadInt32();
            state = br.ReadInt32();
            // Looks info up again so the restored object is ready for CalcRate and remainSeconds.
            info = MissionInfo.table[missionId];
        }
        public void Copy(MissionData md)
        {
            missionSerial = md.missionSerial;
            missionId = md.missionId;
            // Copies the hero slots element by element so the two objects do not share an array.
            for (int i = 0; i < md.heroId.Length; i++)
            {
                heroId[i] = md.heroId[i];
            }
            startTime = md.startTime;
            rate = md.rate;
            state = md.state;
            info = MissionInfo.table[missionId];
        }
        /// <summary>
        /// Puts the hero in the first empty slot and returns that index. It returns -1 when hd
        /// already has a missionId above 0 or all three slots are filled; hd.missionId is not
        /// changed here.
        /// </summary>
        public int AddHero(HeroData hd)
        {
            if (info == null) info = MissionInfo.table[missionId];
            if (hd.missionId > 0) return -1;
            for (int i = 0; i < heroId.Length; i++)
            {
                if (heroId[i] == 0)
                {
                    heroId[i] = hd.heroId;   
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Each Test method is true when the mission sets that requirement above 0 and some slotted
        /// hero with power at least powerNeed has the matching HeroInfo field; a requirement of 0
        /// gives false.
        /// </summary>
        public bool TestFightType(UserData ud)
        {
            if (info.fightType > 0)
            {
                for (int i = 0; i < heroId.Length; i++)
                {
                    if (heroId[i] > 0 && ud.roles[heroId[i]].power >= info.powerNeed && 
                        HeroInfo.table[heroId[i]].enemyType == info.fightType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool TestLivingSkill(UserData ud)
        {
            if (info.livingSkill > 0)
            {
                for (int i = 0; i < heroId.Length; i++)
                {
                    if (heroId[i] > 0 && ud.roles[heroId[i]].power >= info.powerNeed &&
                        HeroInfo.table[heroId[i]].livingSkill == info.livingSkill)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool TestAreaType(UserData ud)
        {
            if (info.areaType > 0)
            {
                for (int i = 0; i < heroId.Length; i++)
                {
                    if (heroId[i] > 0 && ud.roles[heroId[i]].power >= info.powerNeed && 
                        HeroInfo.table[heroId[i]].terrainType == info.areaType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool IsMonsterMatch(int idx)
        {
            for (int i = 0; i < heroMatchMonster.Length; i++)
            {
                if (heroMatchMonster[i] == idx) return true;
            }
            return false;
        }
        /// <summary>
        /// Claims the first unmatched slot whose hero qualifies for monster idx, so each hero
        /// covers at most one monster and earlier idx values get first pick.
        /// </summary>
        bool TestMonsterType(UserData ud, int idx)
        {
            for (int i = 0; i < heroId.Length; i++)
            {
                if (heroId[i] > 0 && heroMatchMonster[i] < 0 &&
                    ud.roles[heroId[i]].power >= info.powerNeed && 
                    HeroInfo.table[heroId[i]].creatureType == info.monsterType[idx])
                {
                    heroMatchMonster[i] = idx;
                    return true;

                }
            }
            return false;
        }
        /// <summary>
        /// needMatch is 1, plus one each for the fight and living-skill requirements in use, plus
        /// the number of monsters; each satisfied requirement adds 90/needMatch. With fightType
        /// set, no living skill and two monsters, needMatch is 4 and skillRate is 22.
        /// </summary>
        public int CalcRate(UserData ud)
        {
            int needMatch = 1;
            if (info == null) info = MissionInfo.table[missionId];
            if (info.fightType > 0) needMatch++;
            if (info.livingSkill > 0) needMatch++;
            needMatch += info.monsterType.Count;
            int skillRate = 90/needMatch;
            rate = info.rateBase;

            List<int> joined = new List<int>();
            foreach (int i in heroId)
            {
                if (i > 0 && ud.roles[i].power >= info.powerNeed)
                {
                    joined.Add(i);
                }
            }
            // Each qualifying hero adds (4 - color)*3, so color 2 with three heroes adds 18.
            rate += (4-info.color) * 3*joined.Count;

            if (TestAreaType(ud)) rate += skillRate;
            if (TestLivingSkill(ud)) rate += skillRate;
            if (TestFightType(ud)) rate += skillRate;
            // Reset before matching so that matches from an earlier call do not block heroes now.
            for (int i = 0; i < heroMatchMonster.Length; i++)
            {
                heroMatchMonster[i] = -1;
            }
            for (int i = 0; i < info.monsterType.Count; i++)
            {
                if (TestMonsterType(ud, i))
                {
                    rate += skillRate;
                }
            }

            // Only the upper bound is clamped; the result is also stored in rate.
            if (rate > 100) rate = 100;
            return rate;
        }
        /// <summary>
        /// True as soon as the hero's terrain, enemy or living-skill type equals the mission's, or
        /// its creature type is one of the monster types.
        /// </summary>
        public bool NeedHero(HeroData hd)
        {
            if (hd.info.terrainType == info.areaType) return true;
            else if (hd.info.enemyType == info.fightType ) return true;
            else if (hd.info.livingSkill == info.livingSkill) return true;
            else
            {
                for (int i = 0; i < info.monsterType.Count; i++)
                {
                    if (hd.info.creatureType == info.monsterType[i]) return true;
                }
                return false;
            }
        }


    
    }
}

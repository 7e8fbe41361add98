/*
 * Holds plain game records and their binary layouts: PVE award bundles, a far-fight run state, and
 * a hero's level and experience before and after a change. Each Pack writes fields in a fixed
 * order, and the matching Restore must read them back in that same order with the same types.
 * UserFarData is set up by Init. InitMonsters then derives its 15x3 monster grid from seed and
 * fightScore through a seeded random generator.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace FenvaLia
{   
    public class UserShopHistory
    {
        public int shopId;
        public int girdIdx;
        public int buyTime;
    }
    public class PVEAwards
    {
        public int gold;
        public int exp;
        public List<PVEDropUnit> items = new List<PVEDropUnit>();
        /// <summary>
        /// Layout is gold, exp, the item count, then each item's own packed form; Restore reads the
        /// count to know how many items follow.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            bw.Write(this.gold);
            bw.Write(this.exp);
            int c = items.Count;
            bw.Write(c);
            for (int i = 0; i < c; i++)
            {
                items[i].Pack(bw);
            }
        }

        /// <summary>
        /// Appends to items without clearing the list, so call it on a fresh instance to avoid
        /// mixing old and restored drops.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            this.gold = br.ReadInt32();
            this.exp = br.ReadInt32();

            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PVEDropUnit add = new PVEDropUnit();
                add.Restore(br);
                this.items.Add(add);
            }
        }
    }
    public class UserFarData
    {
        public bool noCoin;
        public int fightScore;

        public int seed;
        public int curStageId;
        public int energe;
        public int[] monsterHp = new int[3];
        public int[,] monsterIds = new int[15, 3];
        /// <summary>
        /// Layout is noCoin as one byte, four ints, then the three monsterHp values; monsterIds is
        /// not in the stream and is filled by InitMonsters from seed and fightScore.
        /// </summary>
        public void Pack(System.IO.BinaryWriter bw)
        {
            bw.Write(noCoin);
            bw.Write(fightScore);
            bw.Write(seed);
            bw.Write(curStageId);
            bw.Write(energe);
            for (int i = 0; i < 3; i++)
            {
                bw.Write(monsterHp[i]);
            }
        }
        public void Restore(System.IO.BinaryReader br)
        {
            
            noCoin = br.ReadBoolean();
            fightScore = br.ReadInt32();
            seed = br.ReadInt32();
            curStageId = br.ReadInt32();
            energe = br.ReadInt32();
            for (int i = 0; i < 3; i++)
            {
                monsterHp[i] = br.ReadInt32();
            }
        }

        private mmo.MyRandom myRandom;
        public void Init(bool todayFirst)
        {
            // The seed comes from the millisecond part of the clock, so it falls in 0 to 999.
            seed = System.DateTime.Now.Millisecond;
            curStageId = 0;
            // noCoin is set only when this is not the first run of the day.
            noCoin = !todayFirst; 
            for (int i = 0; i < 3; i++)
            {
                monsterHp[i] = 10000;
            }

            
        }

        public void InitMonsters()
        {
            myRandom = new mmo.MyRandom(seed);

            // FarMonsterInfo.table needs at least startIdx + 15 rows, since one row is read per
            // stage.
            int startIdx = FarMonsterInfo.GetStartIndex(fightScore);

            for (int i = 0; i < 15; i++)
            {
                FarMonsterInfo info = FarMonsterInfo.table[startIdx + i];
                for (int j = 0; j < 3; j++)
                {
                    int k = myRandom.Next(2);

                    // Each of the three slots picks between two candidates in the row; for j = 2
                    // and k = 1 the index is 2*2+1 = 5, so each row needs six ids.
                    monsterIds[i, j] = info.monsterIds[j * 2 + k];
                }
            }
        }
    }

    public class HeroLevelExp
    {
        public int heroId;
        public int oldLevel;
        public int oldExp;
        public int newLevel;
        public int newExp;
        public void Pack(BinaryWriter bw)
        {
            bw.Write(heroId);
            bw.Write(oldLevel);
            bw.Write(oldExp);
            bw.Write(newLevel);
            bw.Write(newExp);
        }

        public void Restore(BinaryReader br)
        {
            heroId = br.ReadInt32();
            oldLevel = br.ReadInt32();
            oldExp = br.ReadInt32();

            newLevel = br.ReadInt32();
            newExp = br.ReadInt32();
        }
    }
}

/*
 * Serializable arena and rob-ranking entries built on UserShortData. The brief forms carry only
 * the user, rank or index, and fight score; the full forms add up to 15 hero slots, packed as a
 * count followed by the non-null heroes in slot order. ud is held but no method here serializes
 * it.
 */
using System.IO;

namespace FenvaLia
{
    public class UserLadderBriefData
    {
        public UserShortData usd;
        public int rank;
        public int fightScore;

        public void PackBrief(BinaryWriter bw)
        {
            usd.Pack(bw);
            bw.Write(rank);
            bw.Write(fightScore);
        }

        public void RestoreBrief(BinaryReader br)
        {
            usd = new UserShortData();
            usd.Restore(br);
            rank = br.ReadInt32();
            fightScore = br.ReadInt32();
        }
    }
    // 竞技场上升名次后发信时使用
    public class UserLadderShowData : UserLadderBriefData
    {
        public UserData ud;
        public HeroShortData[] heros = new HeroShortData[15];
        public int winCount;

        /// <summary>
        /// Counts non-null heroes, stopping at StaticData.ladderFightMemberCount, then writes that
        /// many in slot order: heroes in slots 2, 5 and 9 with a limit of 2 write a count of 2 and
        /// pack slots 2 and 5.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
           
            PackBrief(bw);
            bw.Write(winCount);
            int cnt = 0;
            for (int i = 0; i < 15 && cnt<StaticData.ladderFightMemberCount; ++i)
            {
                if (heros[i] != null)
                {
                    ++cnt;
                }
            }
            bw.Write(cnt);
            for (int i = 0; i < 15 && cnt > 0; ++i)
            {
                if (heros[i] != null)
                {
                    heros[i].Pack(bw);
                    --cnt;
                }
            }
        }

        /// <summary>
        /// Heroes go into slots 0 to cnt-1, so gaps left in the packed array are closed up; a count
        /// above 15 throws IndexOutOfRangeException.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            RestoreBrief(br);
            winCount = br.ReadInt32();
            int cnt = br.ReadInt32();
            for (int i = 0; i < cnt; ++i)
            {
                heros[i] = new HeroShortData();
                heros[i].Restore(br);
            }
        }
 
    }

    public class UserRobTopData
    {
        public UserShortData usd;
        public UserData ud;
        public HeroShortData[] heros = new HeroShortData[15];
        public int robTopIndex;
        public int fightScore;

        /// <summary>
        /// Same hero packing as the ladder form, with the count capped at 10.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            usd.Pack(bw);
            bw.Write(robTopIndex);
            bw.Write(fightScore);
            int cnt = 0;
            for (int i = 0; i < 15 && cnt < 10; ++i)
            {
                if (heros[i] != null)
                {
                    ++cnt;
                }
            }
            bw.Write(cnt);
            for (int i = 0; i < 15 && cnt > 0; ++i)
            {
                if (heros[i] != null)
                {
                    heros[i].Pack(bw);
                    --cnt;
                }
            }
        }

        public void Restore(BinaryReader br)
        {
            usd = new UserShortData();
            usd.Restore(br);
            robTopIndex = br.ReadInt32();
            fightScore = br.ReadInt32();
            int cnt = br.ReadInt32();
            for (int i = 0; i < cnt; ++i)
            {
                heros[i] = new HeroShortData();
                heros[i].Restore(br);
            }
        }

        /// <summary>
        /// Uses the user's brief data and writes no heroes, so it must be read with RestoreBrief,
        /// not Restore.
        /// </summary>
        public void PackBrief(BinaryWriter bw)
        {
            usd.PackBrief(bw);
            bw.Write(robTopIndex);
            bw.Write(fightScore);
        }

        public void RestoreBrief(BinaryReader br)
        {
            usd = new UserShortData();
            usd.RestoreBrief(br);
            robTopIndex = br.ReadInt32();
            fightScore = br.ReadInt32();
        }
    }
}

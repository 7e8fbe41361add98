/*
 * Binary records for world-boss challengers, map award boxes, and user and guild top lists. Each
 * PackTo writes fields in a fixed order that its RestoreFrom reads back, and nested parts such as
 * user data, team snapshots and guild short data serialize themselves.
 */
using System.IO;

namespace FenvaLia
{ 
    public class WBChallengerData
    {
        public UserShortData usd;
        public TeamSnapshot team;
        public long damage;

        public void PackTo(BinaryWriter bw)
        {
            usd.Pack(bw);
            team.PackTo(bw);
            bw.Write(damage);
        }

        public void RestoreFrom(BinaryReader br)
        {
            usd = new UserShortData();
            usd.Restore(br);
            team = new TeamSnapshot();
            team.RestoreFrom(br);
            damage = br.ReadInt64();
        }
    }
    public class MapAwardState
    {
        public int mapId;
        /// <summary>
        /// Three box states; PackTo and RestoreFrom both loop over boxState.Length, so resizing the
        /// array changes the format.
        /// </summary>
        public int[] boxState = new int[3];

        public void PackTo(BinaryWriter bw)
        {
            bw.Write(mapId);
            for (int i = 0; i < boxState.Length; ++i) bw.Write(boxState[i]);
        }

        public void RestoreFrom(BinaryReader br)
        {
            mapId = br.ReadInt32();
            for (int i = 0; i < boxState.Length; ++i) boxState[i] = br.ReadInt32();
        }
    }

    public class TopListData_User
    {
        /// <summary>
        /// Created up front; RestoreFrom restores into this object instead of making a new one.
        /// </summary>
        public UserShortData usd = new UserShortData();
        public TeamSnapshot team;
        public int topIndex;
        public long value;
        public long secondValue;
        public long thirdValue;

       
        /// <summary>
        /// team is optional: a short flag of 1 comes before its data, and 0 means no team.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            usd.Pack(bw);
            if (team != null)
            {
                bw.Write((short)1);
                team.PackTo(bw);
            }
            else
            {
                bw.Write((short)0);
            }
            bw.Write(topIndex);
            bw.Write(value);
            bw.Write(secondValue);
            bw.Write(thirdValue);
        }

        public void RestoreFrom(BinaryReader br)
        {
            usd.Restore(br);
            // Only a flag of 1 creates a team; any other value leaves team as it was, so a reused
            // instance can keep an earlier team.
            short packFlag = br.ReadInt16();
            if (packFlag == 1)
            {
                team = new TeamSnapshot();
                team.RestoreFrom(br);
            }
            topIndex = br.ReadInt32();
            value = br.ReadInt64();
            secondValue = br.ReadInt64();
            thirdValue = br.ReadInt64();
        }

    }

    public class TopListData_Guild
    {
        public GuildData guild;
        public int topIndex;
        public long value;
        public long secondValue;

        /// <summary>
        /// guild must be set; only its short data is written, and RestoreFrom builds a new
        /// GuildData from it.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            guild.PackShortData(bw);
            bw.Write(topIndex);
            bw.Write(value);
            bw.Write(secondValue);
        }

        public void RestoreFrom(BinaryReader br)
        {
            guild = new GuildData();
            guild.RestoreShortData(br);
            topIndex = br.ReadInt32();
            value = br.ReadInt64();
            secondValue = br.ReadInt64();
        }
    }


}

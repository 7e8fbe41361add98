/*
 * Holds one user's farm run state and copies it to and from a binary stream. PackTo and
 * RestoreFrom use the same field order. Seven ints are followed by the five hero slots, 12 ints or
 * 48 bytes in all, so any change to one method must be made in the other.
 */
using System.IO;

namespace FenvaLia
{
    public class FarmData
    {
        public int user_serial;
        public int map_id;          //副本地图
        public int time_begin;      //开始时间
        public int time_calc;       //上次计算时间

        public int gold;            //金币
        public int food;            //食物
        public int gem;             //钻石

        /// <summary>
        /// A slot value of 0 marks an empty slot; the array length also sets how many ints are
        /// written and read.
        /// </summary>
        public int[] hero_id = new int[5];     //上线的英雄,0表示没有上线英雄
        
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(user_serial);
            bw.Write(map_id);
            bw.Write(time_begin);
            bw.Write(time_calc);
            bw.Write(gold);
            bw.Write(food);
            bw.Write(gem);
            for (int i = 0; i < hero_id.Length; ++i)
                bw.Write(hero_id[i]);
        }

        public void RestoreFrom(BinaryReader br)
        {
            user_serial = br.ReadInt32();
            map_id = br.ReadInt32();
            time_begin = br.ReadInt32();
            time_calc = br.ReadInt32();
            gold = br.ReadInt32();
            food = br.ReadInt32();
            gem = br.ReadInt32();
            // Reads exactly hero_id.Length values, so the array must be the same length as when
            // the data was packed.
            for (int i = 0; i < hero_id.Length; ++i )
                hero_id[i] = br.ReadInt32();
        }
    }
}

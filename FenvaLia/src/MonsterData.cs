/*
 * Holds one monster's spawn record: its type, which of the wave's spawn steps it appears in, its
 * group within that step, and its starting position.
 */
using mmo;
using UnityEngine;

namespace FenvaLia
{
    //怪物刷新数据
    public class MonsterData
    {
        public int monsterType;  //怪物种类
        public byte step;        //刷新步骤（一波怪分为三步刷新）
        public int idxinteam;    //同一step出现多个怪物情况下，所属组编号
        public Vector3 initPos;  //初始位置
    }

}

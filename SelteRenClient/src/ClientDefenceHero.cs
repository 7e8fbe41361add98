/*
 * Walks the defence leader hero around an endless patrol. OnCreate halves the speed and starts the
 * loop for the leader only. Each arrival calls OnReachPoint again for the next point in
 * roadDefence, and the index wraps back to 0.
 */
using mmo;
using FenvaLia;
using UnityEngine;

namespace SelteRenClient
{
    /// <summary>
    /// 在城保卫中使用的hero
    /// </summary>
    public class ClientDefenceHero : ClientHero
    {
        private bool bLeader = false;
        public static int[] roadDefence = { 6, 34, 35, 28, 27, 23, 22, 21, 20, 18, 13, 12, 11, 10, 4, 5 };
        private int curIdx = 0;

        public static int summonPoint = 8;

        public override void OnCreate()
        {
            spd *= 0.5f;
            bLeader = heroData.heroId == HomeComponent.instance.defenceHeroLeader;
            if (bLeader)
            {                
                OnReachPoint(summonPoint);                
            }
        }

        private void OnReachPoint(object param)
        {
            // The parameter is ignored and the target comes from curIdx, so the first leg goes to
            // point 6.
            MoveToPoint(roadDefence[curIdx],OnReachPoint,roadDefence[curIdx]);
            curIdx++;
            if (curIdx >= roadDefence.Length)
                curIdx = 0;
        }
    }
}

/*
 * Places a rob fight hero at an entry point and marches it to its fight slot. On arrival it passes
 * control to the callback and parameter given at creation.
 */
using UnityEngine;
using FenvaLia;

namespace SelteRenClient
{
    public class ClientRobFightHero : ClientHero
    {
        private bool bAttacker;
        public int idxInTeam;
        public bool bMarching = false;
        private MoveTargetReachedCallback marchCallBack;
        private object marchCBParam;

        public void CreateRobFightHero(HeroData hd, bool bIsAttacker, int index, int teamIdx, int total,MoveTargetReachedCallback cb,object cbParam)
        {
            spd = 100;
            marchCallBack = cb;
            marchCBParam = cbParam;
            idxInTeam = index;
            bAttacker = bIsAttacker;
            Vector3 fightPos=FightData.CalRobFightPos(bIsAttacker, teamIdx,  index, total,StaticData.robFightPixel);
            posTarget = fightPos;
            Vector3 enterPos;
            if (bAttacker)
            {
                // The entry point is the slot shifted by robEnterDelta scaled by robEnterPixel,
                // added for attackers and subtracted for defenders.
                enterPos = fightPos + StaticData.robEnterDelta * StaticData.robEnterPixel;
            }
            else
            {
                enterPos = fightPos - StaticData.robEnterDelta * StaticData.robEnterPixel;
            }
            posCur = enterPos;
            heroData = hd;
            curState = new HeroStateIdle();    
            AdjustDir();
        }

        public void StartMarch()
        {
            // marchCBParam travels through the move callback, so MarchEnd hands it on to
            // marchCallBack.
            MoveToSimplePosition(posTarget, MarchEnd, marchCBParam);           
            bMarching = true;
        }

        public void MarchEnd(object param)
        {
            bMarching = false;
            // With a null callback, the march simply ends.
            if (marchCallBack != null)
            {
                marchCallBack(param);
            }
        }
    }
}

/*
 * Moves a rob hero on the home road. Defenders walk to RobTargetPosDef, then to a hold point
 * offset from where they arrived, and finally face direction 5. Attackers stay where they were
 * placed, with marchState 0.
 */
using UnityEngine;
using FenvaLia;

namespace SelteRenClient
{
    public class ClientRobHero : ClientHero
    {
        private bool bAttacker;
        public int idxInTeam;
        public int marchDelay;
        public int marchState;
        private Vector3 holdPos;

        public void CreateRobHero(HeroData hd, bool bIsAttacker, int pointIndex, int index, int teamIdx, int total)
        {
            spd = 300f;
            idxInTeam = index;
            bAttacker = bIsAttacker;
            marchDelay = 0;
            mapRoad = StaticData.homeRoad;
            heroData = hd;
            curPoint = pointIndex;
            posCur = mapRoad.roadPoints[curPoint];
            posTarget = posCur;
            marchState = 0;

            // holdPos is used as an offset, not an absolute position: MarchEnd adds it, plus 70 on
            // y, to the arrival point.
            Vector3 fightPos = FightData.CalRobFightPos(bIsAttacker, teamIdx, index, total,20);
            holdPos = fightPos;
            curState = new HeroStateIdle();

            if (!bIsAttacker)
            {
                marchState = 1;
                MoveToPoint(StaticData.RobTargetPosDef, MarchEnd, null);
            }
            else
            {
                marchState = 0;
            }
        }

        public void MarchEnd(object param)
        {
            MoveToSimplePosition(posCur + holdPos + new Vector3(0, 70, 0), OnReachHoldPos, null);
        }

        public void OnReachHoldPos(object param)
        {
            marchState = 2;
            // dir is set directly and sent to the view, bypassing AdjustDir.
            dir = 5;
            SendMessageToView("SetDir", dir);
        }
    }
}

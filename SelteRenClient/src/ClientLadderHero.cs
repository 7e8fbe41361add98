/*
 * Sets up a ladder fight hero at an entry point offset from its fight slot. StartMarch then walks
 * it to the slot. Each arrival asks the LadderFightComponent whether every hero has stopped
 * marching.
 */
using UnityEngine;
using FenvaLia;

namespace SelteRenClient
{
    public class ClientLadderHero : ClientHero
    {
        private bool bAttacker;
        public int idxInTeam;
        private LadderFightComponent lfc;
        public bool bMarching = false;

        public void CreateLadderFightHero(HeroData hd,bool bIsAttacker,int index,int teamIdx ,int total, LadderFightComponent _lfc)
        {
            spd = 150;
            lfc = _lfc;
            idxInTeam = index;
            bAttacker = bIsAttacker;
            posTarget=FightData.CalLadderFightPos(bIsAttacker,teamIdx,  index, total);
            if (bIsAttacker)
            {
                // Attackers start ladderFightDelta before their slot and defenders the same delta
                // past it. Teams other than 1 get a further shift: +(60,40) for attackers and
                // -(60,40) for defenders.
                posCur = posTarget - StaticData.ladderFightDelta;
                if (teamIdx != 1)
                {
                    posCur += new Vector3(60, 40, 0);
                }
            }
            else
            {
                posCur = posTarget + StaticData.ladderFightDelta;
                if (teamIdx != 1)
                {
                    posCur -= new Vector3(60, 40, 0);
                }
            }
            heroData = hd;
            curState = new HeroStateIdle();
            AdjustDir();
        }

        public void StartMarch()
        {
            if (bAttacker)
            {
                MoveToSimplePosition(posTarget, MarchEnd, null);
            }
            else
            {                
                MoveToSimplePosition(posTarget, MarchEnd, null);
            }
            // Set after the move starts; MarchEnd clears it.
            bMarching = true;
        }

        public void MarchEnd(object param)
        {
            bMarching = false;
            lfc.CheckCanFight();
        }
    }
}

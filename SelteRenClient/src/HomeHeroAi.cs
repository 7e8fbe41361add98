/*
 * Registers a 100 timer on the owner's timerMgr. Each tick refreshes lastActTime once more than 4
 * seconds have passed since it.
 */
using System;
using mmo;

namespace SelteRenClient
{   
    public class HomeHeroAi : HeroComponent
    {
        DateTime lastActTime = new DateTime();

        public override void OnAttach()
        {
            owner.timerMgr.AddTimer(100, OnAiTimer);
        }  

        private void OnAiTimer(int timerId)
        {            
            if ((DateTime.Now-this.lastActTime).TotalSeconds>4)
            {
                this.lastActTime = DateTime.Now;
            }
        }
    }
}

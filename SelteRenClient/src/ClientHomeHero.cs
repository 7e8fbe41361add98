/*
 * Runs a home-screen hero in a loop. It starts at a random building other than Hotel and walks to
 * another random building. On arrival it cheers, and when the cheer ends it walks to a new random
 * building different from the current one.
 */
using System;
using FenvaLia;
using mmo;

namespace SelteRenClient
{
    public class ClientHomeHero : ClientHero
    {
        public BuildingId curBuilding;
        private BuildingId targetBuilding;

        public void MoveToBuilding(BuildingId building)
        {            
            targetBuilding = building;
            // curPoint is reset to the current building's road point, so the path always starts
            // from that building.
            curPoint = StaticData.homeRoad.buildings[curBuilding];
            MoveToPoint(StaticData.homeRoad.buildings[targetBuilding], null, null);
        }

        public void CreateHomeHero(HeroData hd)
        {
            try
            {
                mapRoad = StaticData.homeRoad;
                heroData = hd;
                curBuilding = StaticData.homeRoad.GetRandomBuildingNot(BuildingId.Hotel);
                curPoint = StaticData.homeRoad.buildings[curBuilding];
                posCur = StaticData.homeRoad.GetBuildingPos(curBuilding);
                posTarget = posCur;
                curState = new HeroStateIdle();
                AddComponent("HomeAI", new HomeHeroAi());
                MoveToBuilding(StaticData.homeRoad.GetRandomBuildingNot(curBuilding));
            }
            catch (Exception e)
            {
                mmo.Client.ClientObject.PrintLog("CreaeHomeHero Exception: "+e.Message);
            }
            // This is set after the try block, so the random speed applies even if setup threw.
            spd = Timer.rand.Next(50, 80);
        }

        public override void OnCheerOver()
        {
            base.OnCheerOver();
            MoveToBuilding(StaticData.homeRoad.GetRandomBuildingNot(curBuilding));
        }

        public override void OnTargetReached()
        {
            base.OnTargetReached();
            // curBuilding changes only on arrival; the base call has already made the hero stand.
            curBuilding = targetBuilding;
            Cheer();
        }
    }
}

/*
 * Extends the road graph with the town's buildings. Building ids map to road point indices, and
 * the class finds paths between buildings and picks random buildings or points. OnRoadLineLoaded
 * must run before the building lookups, because it fills buildings from buildingPos, where the
 * array index is the BuildingId value. buildingName is indexed by the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using UnityEngine;

namespace FenvaLia
{
    public class HomeRoad : MapRoad
    {
        public Dictionary<BuildingId, int> buildings = new Dictionary<BuildingId, int>();
        static public string[] buildingName = { "", "旅馆", "地下城", "黑市", "公会", "商店", "竞技场", "邮局", "试炼场", "飞艇塔" };

        /// <summary>
        /// Draws a random index, walks the keys of StaticData.homeRoad's buildings (not this
        /// instance's) up to it, and draws again when the key found equals bid.
        /// </summary>
        public BuildingId GetRandomBuildingNot(BuildingId bid)
        {
            while (true)
            {
                int n = Timer.rand.Next(0, StaticData.homeRoad.buildings.Count);
                int idx = 0;
                foreach (BuildingId id in StaticData.homeRoad.buildings.Keys)
                {
                    if (idx == n)
                    {
                        if (id != bid)
                            return id;
                    }
                    ++idx;
                }
            }
        }

        public Vector3 GetBuildingPos(BuildingId bid)
        {
            // The Dictionary indexer throws if bid has no road point.
            return (roadPoints[buildings[bid]]);
        }

        public override void  OnRoadLineLoaded()
        {
            // Maps each id from Hotel up to the last index of buildingPos onto the road point
            // index stored at that position.
            for (BuildingId bid = BuildingId.Hotel; (int)bid < buildingPos.Length; ++bid)
            {
                buildings[bid] = buildingPos[(int)bid];
            }
            base.FindRoad(10, 1);
        }

        static public int[] buildingPos = { 0, 33, 1, 15, 19, 31, 4, 14, 8, 26 };
        /// <summary>
        /// Converts the base class's path of road point indices into world positions, in the same
        /// order.
        /// </summary>
        public List<Vector3> FindRoad(BuildingId bidFrom, BuildingId bidTo)
        {
            List<int> path = base.FindRoad(buildings[bidFrom], buildings[bidTo]);
            List<Vector3> v3path = new List<Vector3>();
            foreach (int indx in path)
            {
                v3path.Add(roadPoints[indx]);
            }
            return v3path;
        }

        /// <summary>
        /// Works on a copy of roadPoints, so the exclusion list never changes the map; listing an
        /// index that is absent changes nothing.
        /// </summary>
        public int GetRandomPointNotIn(List<int> list)
        {
            Dictionary<int, Vector3> tmpPoints = new Dictionary<int, Vector3>(roadPoints);
            foreach (int i in list)
            {
                int index = i;
                tmpPoints.Remove(index);
            }

            // Draws a random position among the remaining keys and returns the key found at that
            // position in enumeration order.
            while (true)
            {
                int n = Timer.rand.Next(0, tmpPoints.Count);
                int idx = 0;
                foreach (int checkId in tmpPoints.Keys)
                {
                    if (idx == n)
                    {
                        return checkId;
                    }
                    ++idx;
                }
            }
        }
    }
}

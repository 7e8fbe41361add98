/*
 * Checks the FenvaLia road graph and quadrant helper on a six-point map that is built fresh for
 * each check. FindRoad should return the steps after the start up to the target, or null when no
 * lines join them. GetOrderRoad should take the next point ids in number order. StaticData.CalcDir
 * should turn a delta into a quadrant code.
 */
using System.Collections.Generic;
using FenvaLia;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FenvaLiaRoadTests
    {
        // 1-2-3 is the way; 6 lies nearer 3 but is a dead end off 1; 5 has no line at all.
        static MapRoad MakeRoad()
        {
            var road = new MapRoad();
            road.AddPoint(new Vector3(0, 0, 0));    // 1
            road.AddPoint(new Vector3(1, 0, 0));    // 2
            road.AddPoint(new Vector3(2, 0, 0));    // 3
            road.AddPoint(new Vector3(0, 5, 0));    // 4
            road.AddPoint(new Vector3(9, 9, 0));    // 5
            road.AddPoint(new Vector3(2, -0.5f, 0)); // 6
            road.AddLine(1, 2);
            road.AddLine(2, 3);
            road.AddLine(1, 4);
            road.AddLine(1, 6);
            return road;
        }

        [Fact]
        public void FindRoadBacksOutOfDeadEndAndEndsAtTarget()
        {
            Assert.Equal(new List<int> { 2, 3 }, MakeRoad().FindRoad(1, 3));
            // From 3 the road runs back over lines that were added as 2-3, 1-2 and 1-4, so lines
            // must be walkable in both directions.
            Assert.Equal(new List<int> { 2, 1, 4 }, MakeRoad().FindRoad(3, 4));
        }

        [Fact]
        public void FindRoadReturnsNullForUnreachablePoint()
        {
            Assert.Null(MakeRoad().FindRoad(1, 5));
        }

        [Fact]
        public void GetOrderRoadTakesNextIdsUpToStep()
        {
            var road = MakeRoad();
            // GetOrderRoad follows ids, not lines: after 2 it takes 3 and 4 for a step of 2, from
            // 5 only 6 is left even with a step of 10, and from 6 nothing is left.
            Assert.Equal(new List<int> { 3, 4 }, road.GetOrderRoad(2, 2));
            Assert.Equal(new List<int> { 6 }, road.GetOrderRoad(5, 10));
            Assert.Empty(road.GetOrderRoad(6, 3));
        }

        [Theory]
        [InlineData(1, 1, 1)]
        [InlineData(1, -1, 7)]
        [InlineData(-1, 1, 3)]
        [InlineData(-1, -1, 5)]
        [InlineData(0, 1, 3)]   // same x counts as left
        [InlineData(1, 0, 7)]   // same y counts as down
        [InlineData(0, 0, 0)]
        public void CalcDirGivesQuadrant(float dx, float dy, int dir)
        {
            var from = new Vector3(3, 4, 0);
            Assert.Equal(dir, StaticData.CalcDir(from, from + new Vector3(dx, dy, 0)));
        }
    }
}

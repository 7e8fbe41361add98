/*
 * Moves a hero across map road points or to free positions and reports changes to a view.
 * CreateHero places the hero on a road point, and the Move methods and ForwardStep queue a path.
 * Update, which takes deltaTime in milliseconds, walks that path point by point; when the queue
 * empties, it stops the hero and calls OnTargetReached, which fires the stored callback. Update
 * also counts down StopSeconds pauses and ends cheers after cheerTime, but a hero following a
 * leader skips all of this and only trails the leader. View updates go through the static
 * sendMessageToView delegate.
 */
using mmo;
using System;
using System.Collections.Generic;
using UnityEngine;
using FenvaLia;

namespace SelteRenClient
{
    public class ClientHero : ComponentManager
    {
        public TimerManager timerMgr;
        public HeroData heroData;
        public Vector3 posCur = Vector3.zero;
        public Vector3 posTarget = Vector3.zero;
        public bool bMoving = false;

        private ClientHero followLeader = null;

        public float spd = 70f;

        public AniState aniState;
        private int aniStateTime = 0;

        /// <summary>
        /// cheer动作持续时间
        /// </summary>
        private int cheerTime = 10000;

      
        public int dir = 1;
        private float stopSeconds = 0;

        private List<int> road = new List<int>();

        public MapRoad mapRoad;
        public int curPoint;

        public HeroState curState;
        public object view;
        /// <summary>
        /// All heroes share this delegate, and each call passes the hero itself so the receiver can
        /// tell which hero sent it.
        /// </summary>
        public static DelegateNotifyViewObject sendMessageToView;

        public void SendMessageToView(string method, object param)
        {
            if (sendMessageToView != null && view!=null)
            {
                sendMessageToView(method, param, this);
            }
        }

        private static float followDistance = 50 * 0.5f;
        /// <summary>
        /// A negative distance makes MoveTowards step away from posTarget, giving a point 25 units
        /// behind the leader's heading. For example, at (0,0) heading to (100,0) it returns
        /// (-25,0).
        /// </summary>
        private Vector3 GetFollowPos()
        {
            return Vector3.MoveTowards(posCur, posTarget, -followDistance);
        }

        

        private MoveTargetReachedCallback targetReachedCallback;
        private object callbackParam;

        public void CreateHero(HeroData hd, MapRoad road, int roadPoint)
        {
            mapRoad = road;
            heroData = hd;
            posCur = mapRoad.roadPoints[roadPoint];
            posTarget = posCur;
            curPoint = roadPoint;
            curState = new HeroStateIdle();
            // Runs last, so subclass hooks can already use heroData, mapRoad and curPoint.
            OnCreate();
        }

        public virtual void OnCreate()
        {

        }

        public void Follow(ClientHero leader)
        {
            followLeader = leader;
            aniState = AniState.Walk;
            SendMessageToView("Move", null);
        }

        public void Update(int deltaTime)
        {
            // Follow mode returns early, so road walking, pauses and the cheer timer do not run
            // for followers.
            if (followLeader != null)
            {
                posTarget = followLeader.GetFollowPos();
                // A follower moves only while it is more than 25 units from the trailing point.
                if (Vector3.Distance(posCur, posTarget) > followDistance)
                {
                    AdjustDir();
                    posCur = Vector3.MoveTowards(posCur, posTarget, spd * deltaTime / 1000);                    
                }
                return;
            }

            if (stopSeconds > 0)
            {
                // Counts down with Unity's frame time in seconds, not the deltaTime argument.
                // Reaching zero resumes walking toward the same posTarget.
                stopSeconds -= Time.deltaTime;
                if (stopSeconds <= 0 )
                {
                    Move();
                }
            }

            if (bMoving)
            {
                // spd is in units per second and deltaTime is in milliseconds, so spd 70 with
                // deltaTime 50 moves 3.5 units.
                posCur = Vector3.MoveTowards(posCur, posTarget, spd*deltaTime/1000);
                aniState = AniState.Walk;

                // Within 3 units the hero snaps onto the point. Then either the path is finished
                // or the next queued point becomes the target.
                if (Vector3.Distance(posCur, posTarget) < 3)
                {
                    posCur = posTarget;
                    if (road.Count == 0)
                    {
                        bMoving = false;
                        aniState = AniState.Stand;
                        OnTargetReached();
                    }
                    else
                    {
                        posTarget = mapRoad.roadPoints[road[0]];
                        curPoint = road[0];
                        road.RemoveAt(0);
                        AdjustDir();
                    }
                }
            }

            aniStateTime += deltaTime;

            if (aniState == AniState.Cheer && aniStateTime >= cheerTime)
            {
                OnCheerOver();
            }
        }
        
        public void AdjustDir()
        {
            int oldDir = dir;
            dir = StaticData.CalcDir(posCur, posTarget);
            // The view hears only real changes; a result of 0 is stored but not sent.
            if (oldDir != dir && dir != 0)
            {
                SendMessageToView("SetDir", dir);
            }
        }

      
        public void ForwardStep(int step, MoveTargetReachedCallback callback, object param)
        {
            targetReachedCallback = callback;
            callbackParam = param;
            road =  mapRoad.GetOrderRoad(curPoint, step);
            MoveOnRoad();
        }

        public void MoveToPoint(int pointId,MoveTargetReachedCallback callback,object param)
        {
            targetReachedCallback = callback;
            callbackParam = param;
            // MoveOnRoad reads road[0], so the returned path must hold at least one point.
            road = mapRoad.FindRoad(curPoint, pointId);
            MoveOnRoad();
        }

        public void MoveToSimplePosition(Vector3 tarPos, MoveTargetReachedCallback callback, object param)
        {
            targetReachedCallback = callback;
            callbackParam = param;
            // With the queue empty, reaching tarPos ends the move and calls OnTargetReached
            // directly.
            road.Clear();
            posTarget = tarPos;
            bMoving = true;
            AdjustDir();
            aniState = AniState.Walk;
            SendMessageToView("Move", null);
        }

        private void MoveOnRoad()
        {
            posTarget = mapRoad.roadPoints[road[0]];
            curPoint = road[0];
            road.RemoveAt(0);
            bMoving = true;
            aniState = AniState.Walk;
            SendMessageToView("Move", null);
            AdjustDir();
        }

        public void Cheer()
        {
            aniState = AniState.Cheer;
            aniStateTime = 0;
            SendMessageToView("Cheer", null);
        }


        public virtual void OnCheerOver()
        {
           Stand();
        }

        public void Stand()
        {
            aniState = AniState.Stand;
            aniStateTime = 0;
            bMoving = false;
            SendMessageToView("Stand", null);
        }

        public void Move()
        {
            aniState = AniState.Walk;
            aniStateTime = 0;
            bMoving = true;
            SendMessageToView("Move", null);
        }

        public void Delete(float val)
        {
            SendMessageToView("Delete", val);
        }

        public virtual void OnTargetReached()
        {
            // Stand runs before the callback, so a callback that starts a new move is not undone
            // by it.
            Stand();
            try
            {
                if (targetReachedCallback!=null)
                {
                    targetReachedCallback(callbackParam);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the callback are logged by message and not rethrown, so Update
                // carries on.
                mmo.Client.ClientObject.PrintLog(e.Message);
            }
        }

        public void StopSeconds(float secs)
        {
            stopSeconds = secs;
            Stand();
        }
    }
}

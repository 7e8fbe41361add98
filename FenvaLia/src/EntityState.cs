/*
 * A per-entity state machine for fights. Each state is bound to a FightEntity by AttachEntity,
 * which runs OnStateAttach and then makes the state the owner's curState. Heartbeat advances one
 * tick, and a state moves on by building a new state and attaching it. Idle wanders or heads to a
 * move point; a leader's Move can detect a meet and switch every fighter to a goFight Move; that
 * Move, like PVPIdle followed by PVPMove, ends in Fight. Most steps also add a node (Turn, Move,
 * Meet, Chase, Hold, MonsterTalk) to owner.fightData, stamped with FetchHeartBeat.
 */
using System;
using System.Collections.Generic;
using FenvaLia;
using UnityEngine;
using Math = System.Math;

namespace FenvaLia
{
    public class EntityState
    {
        /// <summary>
        /// Counts heartbeats since this instance was attached. Each transition creates a new
        /// instance, so the count restarts at 0 in the new state.
        /// </summary>
        public int curStateTime = 0;
        public FightEntity owner;
        /// <summary>
        /// OnStateAttach runs before curState is replaced, so an override still sees the previous
        /// state in owner.curState.
        /// </summary>
        public void AttachEntity(FightEntity fe)
        {
            owner = fe;
            OnStateAttach();

            owner.curState = this;            
        }

        public virtual void OnStateAttach()
        {
        }

        /// <summary>
        /// Subclasses call this first to advance the timer. Move skips it once the owner is ready
        /// for fight, Fight skips it while the owner is dead, and Hold never calls it.
        /// </summary>
        public virtual void Heartbeat()
        {
            curStateTime++;
        }
    }

    public class EntityStateIdle : EntityState
    {
        /// <summary>
        /// Number of heartbeats to wait before moving; the check is curStateTime &gt; idleTick.
        /// </summary>
        public int idleTick;

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            // A hero gets 0 and so starts moving on its first heartbeat, when curStateTime becomes
            // 1.
            if (owner.bIsHero)
            {
                idleTick = 0;
            }
            else
            {
                // For a monster, a roll of 5 gives 35, so it starts moving on heartbeat 36.
                idleTick = 30 + owner.fightData.FetchRandomValue(1, 20);
            }

            //just monster need this#
            if (!owner.bIdleMove)
            {
                // Records the current facing at this heartbeat. Heartbeat returns early for these
                // same entities, so they stay in Idle.
                FightNodeTurn node = FightNode.Create((int)FightNodeType.Turn, owner.fightData.FetchHeartBeat()) as FightNodeTurn;
                node.runtimeId = owner.runtimeId;
                node.dir = owner.GetFaceDir();
                owner.fightData.AddNode(node);
            }
        }

        public override void Heartbeat()
        {
            base.Heartbeat();

            if (!owner.bIdleMove)
                return;

            if (curStateTime > idleTick)
            {
                EntityStateMove state = new EntityStateMove();
                // Only a hero leader follows the route of move points. Other heroes and all
                // monsters take the else branch.
                if (owner.bIsHero && owner.bLeader)
                {
                    Vector3 pos = owner.fightData.GetMovePoint();
                    state.posTarget = pos;
                    state.AttachEntity(owner);
                }
                else
                {
                    if (owner.fightData.type == FightType.FAR)
                    {
                        // In FAR fights every such entity heads for the same fixed position.
                        state.posTarget = StaticData.farMonsterPosition;
                    }
                    else
                    {
                        // The monster alternates between two moves: from initPos it wanders to a
                        // random nearby point, and from anywhere else it returns to initPos.
                        // Vector3.Equals is an exact comparison.
                        if (owner.pos.Equals(owner.initPos))
                        {
                            // Rolls of 10 and 45 give dx = -20 and dy = 15. The z of posTarget
                            // stays at its default of 0.
                            int dx = owner.fightData.FetchRandomValue(0, 60) - 30;
                            int dy = owner.fightData.FetchRandomValue(0, 60) - 30;

                            state.posTarget.x = owner.pos.x + dx;
                            state.posTarget.y = owner.pos.y + dy;
                        }
                        else
                            state.posTarget = owner.initPos;
                    }

                    state.AttachEntity(owner);
                }
            }
        }
    }

    public class EntityStatePVPIdle : EntityState
    {
        /// <summary>
        /// With 10, the forward step starts on the 11th heartbeat.
        /// </summary>
        public int idleTick = 10;

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            FightNodeTurn node = FightNode.Create((int)FightNodeType.Turn, owner.fightData.FetchHeartBeat()) as FightNodeTurn;
            node.runtimeId = owner.runtimeId;
            node.dir = owner.GetFaceDir();
            owner.fightData.AddNode(node);
        }

        public override void Heartbeat()
        {
            base.Heartbeat();

            if (curStateTime > idleTick)
            {
                Vector3 forwardStep;
                if (owner.fightData.type == FightType.ROB ||
                    owner.fightData.type == FightType.SHOW)
                {
                    // ROB and SHOW fights use the negated rob delta scaled by robEnterPixel; every
                    // other type uses ladderFightDelta unscaled.
                    forwardStep = -StaticData.robEnterDelta * StaticData.robEnterPixel;
                }
                else
                {
                    forwardStep = StaticData.ladderFightDelta;
                }

                Vector3 nextMove;
                // Attackers add the step and defenders subtract it, so the two sides move in
                // opposite directions along one vector.
                if (owner.bIsAttacker)
                {
                    nextMove = owner.pos + forwardStep;
                }
                else
                {
                    nextMove = owner.pos - forwardStep;
                }

                EntityStatePVPMove pvpSt = new EntityStatePVPMove();
                pvpSt.posTarget = nextMove;
                pvpSt.AttachEntity(owner);
            }
        }
    }

    public class EntityStatePVPMove : EntityState
    {
        public Vector3 posTarget;

        private void TargetReached()
        {
            // Resets moveEntityCount and marks the owner ready. AttachEntity then sets curState
            // back to the new Fight state.
            owner.fightCalc.moveEntityCount = 0;
            owner.bReadyForFight = true;
            owner.curState = null;

            EntityStateFight state = new EntityStateFight();
            state.AttachEntity(owner);
        }

        public override void Heartbeat()
        {
            base.Heartbeat();

            // Moves at most spd / 10 per heartbeat; for example, a spd of 30 gives 3 units.
            owner.pos = Vector3.MoveTowards(owner.pos, posTarget, owner.spd / 10);
            // The Vector3 arguments convert to Vector2, so z is ignored. Being within 2 units
            // counts as arrival.
            if (Vector2.Distance(owner.pos, posTarget) < 2f)
            {
                TargetReached();
            }
        }

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            // Mirrors the target onto the owner, where Follow reads it through
            // followTarget.posTarget.
            owner.posTarget = posTarget;

            FightNodeMove moveNode = FightNode.Create((int)FightNodeType.Move, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeMove;
            moveNode.roleId = owner.runtimeId;
            moveNode.targetPos = posTarget;
            owner.fightData.AddNode(moveNode);
        }
    }

    public class EntityStateMove : EntityState
    {
        public Vector3 posTarget;
        /// <summary>
        /// Set only at a meet, to the attacker's fight position, which is also copied into
        /// standPostion.
        /// </summary>
        public Vector3 arriveGoPos;
        public bool arriveGo = false;
        /// <summary>
        /// When true, arrival switches to Fight instead of carrying on with the route or returning
        /// to Idle.
        /// </summary>
        public bool goFight;

        private void TargetReached()
        {
            // The attacking leader advances the route index on every arrival, whether or not
            // goFight is set.
            if (owner.bIsAttacker && owner.bLeader)
            {
                owner.fightData.curMovePoint++;
            }
            if (!goFight)
            {
                if (owner.bIsHero)
                {
                    EntityStateMove state = new EntityStateMove();
                    // Heroes chain straight into the next Move toward GetMovePoint. For the
                    // leader, this reads the index just advanced.
                    state.posTarget = owner.fightData.GetMovePoint();
                    state.AttachEntity(owner);
                }
                else
                {
                    if (owner.fightData.type == FightType.FAR)
                    {
                        EntityStateMove state = new EntityStateMove();
                        // FAR monsters go to their fight position for the current fightStep.
                        state.posTarget = owner.GetFightPos(owner.fightData.fightStep);
                        state.AttachEntity(owner);
                    }
                    else
                    {
                        // Other monsters return to Idle, which later starts the next wander or
                        // return.
                        EntityStateIdle state = new EntityStateIdle();
                        state.AttachEntity(owner);
                    }
                }
            }
            else
            {
                owner.fightCalc.moveEntityCount = 0;
                owner.bReadyForFight = true;
                owner.curState = null;

                EntityStateFight state = new EntityStateFight();
                state.AttachEntity(owner);
            }
        }

        public override void Heartbeat()
        {
            // Once the owner is ready for fight, this state does nothing, not even advance
            // curStateTime.
            if(owner.bReadyForFight)
            {
                return;
            }
            base.Heartbeat();

            owner.pos = Vector3.MoveTowards(owner.pos, posTarget, owner.spd / 10);
            if ( Vector2.Distance(owner.pos, posTarget) < 2f)
            {
                // Execution continues into the meet search below on this same heartbeat, even
                // though a new state is now attached.
                TargetReached();
            }

            // Only a leader without a target searches, and only while the current move point is a
            // fight step.
            if (owner.targetEntity == null && owner.bLeader && owner.fightData.IsFightMoveStep(owner.fightData.curMovePoint))
            {
                //find fitting target#
                FightEntity targetEntity = null;
                float nearestDistance = 99999;

                foreach (FightEntity e in owner.fightCalc.defenders.Values)
                {
                    float distance = Vector3.Distance(e.pos, owner.pos);

                    // Aggro range is 400 in WORLDBOSS fights and 200 otherwise, and
                    // CheckMonsterAggroRange may adjust it for each defender.
                    float aggroRange;
                    if (owner.fightData.type == FightType.WORLDBOSS)
                    {
                        aggroRange = 400f;
                    }
                    else
                    {
                        aggroRange = 200;
                    }

                    FightEvent.CheckMonsterAggroRange(e, ref aggroRange);

                    // The nearest defender inside its own range wins. With defenders at 150 and
                    // 250 and range 200, the one at 150 is chosen. In WORLDBOSS, both qualify and
                    // the nearer still wins. On a tie, the one enumerated first is kept.
                    if (distance < aggroRange)
                    {
                        if (distance < nearestDistance)
                        {                            
                            targetEntity = e;
                            nearestDistance = distance;
                        }
                    }
                }

                if (targetEntity != null)
                {
                    if(owner.bLeader)
                    {
                        //record meet for other client#
                        FightNodeMeet meetNode = FightNode.Create((int)FightNodeType.Meet, owner.fightData.FetchHeartBeat()) as FightNodeMeet;
                        meetNode.runtimeId = owner.runtimeId;
                        meetNode.targetId = targetEntity.runtimeId;
                        // The flag becomes true if any non-hero defender has alarm set in its
                        // monsterinfo.
                        meetNode.alarm = false;
                        foreach(FightEntity defender in owner.fightCalc.defenders.Values)
                        {
                            if (!defender.bIsHero && defender.monsterinfo.alarm)
                            {
                                meetNode.alarm = true;                                
                            }
                        }
                        owner.fightData.AddNode(meetNode);

                        foreach(FightEntity e in owner.fightCalc.attackers.Values)
                        {
                            // Attackers with no current state are skipped, and so is the leader,
                            // which is handled after these loops.
                            if ( e.curState != null && e != owner)
                            {
                                EntityStateMove arriveState = new EntityStateMove();
                                arriveState.arriveGoPos = e.GetFightPos(owner.fightData.fightStep);
                                // Each follower first walks to the leader's current position, and
                                // its fight position is recorded in arriveGoPos and standPostion.
                                arriveState.posTarget = owner.pos;
                                arriveState.arriveGo = true;
                                arriveState.goFight = true;
                                e.standPostion = arriveState.arriveGoPos;
                                arriveState.AttachEntity(e);
                            }                            
                        }

                        foreach(FightEntity defender in owner.fightCalc.defenders.Values)
                        {
                            EntityStateMove arriveState = new EntityStateMove();
                            // Every defender is sent to its fight position for the current
                            // fightStep, with goFight set.
                            arriveState.posTarget = defender.GetFightPos(owner.fightData.fightStep);
                            defender.standPostion = arriveState.posTarget;
                            arriveState.goFight = true;
                            arriveState.AttachEntity(defender);

                            if(!defender.bIsHero)
                            {
                                // Only monsters whose monsterinfo has an appearTalk above 0 record
                                // a talk node.
                                if(defender.monsterinfo != null && defender.monsterinfo.appearTalk > 0)
                                {
                                    FightNodeMonsterTalk talkNode = FightNode.Create((int)FightNodeType.MonsterTalk, owner.fightData.FetchHeartBeat()) as FightNodeMonsterTalk;
                                    talkNode.runtimeId = defender.runtimeId;
                                    talkNode.messageId = defender.monsterinfo.appearTalk;
                                    owner.fightData.AddNode(talkNode);
                                }
                            }
                        }
                    }

                    // Targets the leader's current position, so on the next heartbeat the distance
                    // is 0 (under 2), and TargetReached with goFight moves the leader into Fight.
                    EntityStateMove state = new EntityStateMove();
                    state.posTarget = owner.pos;
                    owner.standPostion = state.posTarget;
                    state.goFight = true;
                    state.AttachEntity(owner);

                    //hook#
                    FightEvent.OnFightMeet(owner);
                }
            }
        }

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            // Every Move attach records a Move node, including the goFight moves created at a
            // meet.
            owner.posTarget = posTarget;

            FightNodeMove moveNode = FightNode.Create((int)FightNodeType.Move, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeMove;
            moveNode.roleId = owner.runtimeId;
            moveNode.targetPos = posTarget;
            owner.fightData.AddNode(moveNode);
        }
    }

    public class EntityStateFollow : EntityState
    {
        public FightEntity followTarget;
        /// <summary>
        /// Desired gap to the followed entity. The Heartbeat thresholds use this value plus or
        /// minus 10.
        /// </summary>
        private float followDistance = 50f;
        private Vector3 targetPos;
        /// <summary>
        /// Hysteresis flag. While standing, the owner starts moving only beyond 60 units. While
        /// moving, it pauses inside 40 units, leaving stand false.
        /// </summary>
        public bool stand;
        /// <summary>
        /// Delay in heartbeats before following begins; it is also added to the heartbeat of the
        /// first Move node.
        /// </summary>
        public int idleTick;

        /// <summary>
        /// Computed only at attach and on arrival, not on every heartbeat.
        /// </summary>
        private Vector3 GetPosFollow()
        {
            if (owner.bSecondLeader)
            {                
                // A second leader closer than 50 simply aims at the followed entity's position.
                if (Vector3.Distance(followTarget.pos, owner.pos) < followDistance)
                {
                    return followTarget.pos;
                }
                else
                {                
                    float x = followTarget.posTarget.x - owner.pos.x;
                    float y = followTarget.posTarget.y - owner.pos.y;

                    // Rotates the vector from the owner to the leader's target by 90 degrees, then
                    // steps at most 50 from that target. With the owner at (0,0) and the target at
                    // (100,0), the offset is (0,-100) and the result is (100,-50).
                    Vector3 offset = new Vector3(y, -x, 0);
                    Vector3 target = followTarget.posTarget + offset;
                    Vector3 rateTarget = Vector3.MoveTowards(followTarget.posTarget, target, followDistance);

                    return rateTarget;
                }
            }
            else
            {
                // For other followers, this is the point 50 units from the followed entity toward
                // the owner, or the owner's own position if it is closer. With the leader at (0,0)
                // and the owner at (100,0), the result is (50,0).
                Vector3 target = Vector3.MoveTowards(followTarget.pos, owner.pos, followDistance);            
                return target;
            }
        }

        private void TargetReached()
        {
            stand = true;
            targetPos = GetPosFollow();

            // Copies the followed entity's target, not targetPos, into owner.posTarget.
            owner.posTarget = followTarget.posTarget;

            FightNodeMove moveNode = FightNode.Create((int)FightNodeType.Move, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeMove;
            moveNode.roleId = owner.runtimeId;
            moveNode.targetPos = targetPos;
            owner.fightData.AddNode(moveNode);
        }

        public override void Heartbeat()
        {
            base.Heartbeat();

            // Following starts once curStateTime reaches idleTick.
            if (curStateTime < idleTick)
                return;

            float distToFollowTarget = Vector3.Distance(followTarget.pos, owner.pos);
            if (!stand && distToFollowTarget < (followDistance - 10.0f))
            {
                return;
            }

            if (stand && distToFollowTarget < (followDistance + 10.0f))
            {
                return;
            }

            owner.pos = Vector3.MoveTowards(owner.pos, targetPos, owner.spd / 10);

            stand = false;
            // Being within 10 units of targetPos counts as arrival; TargetReached then picks a
            // fresh point and sets stand back to true.
            if (Vector3.Distance(targetPos, owner.pos) < 10.0f)
            {
                TargetReached();
            }
        }

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            stand = true;
            targetPos = GetPosFollow();
            owner.posTarget = followTarget.posTarget;

            FightNodeMove moveNode = FightNode.Create((int)FightNodeType.Move, owner.fightCalc.fightData.FetchHeartBeat() + idleTick) as FightNodeMove;
            moveNode.roleId = owner.runtimeId;
            moveNode.targetPos = targetPos;
            owner.fightData.AddNode(moveNode);
        }
    }

    public class EntityStateFight : EntityState
    {
        /// <summary>
        /// Starts true, so the first heartbeat issues a chase toward the position chosen on attach.
        /// </summary>
        public bool needChase = true;
        private bool chasing = false;
        private Vector3 posTarget;
        private int actState = 0;
        /// <summary>
        /// Heartbeats to wait before chase movement starts; it is also added to the heartbeat of
        /// each Chase node.
        /// </summary>
        private int chaseIdleTick = 0;
        /// <summary>
        /// Set by the first FindFightTarget in PVP-style fights, and consumed on the next
        /// heartbeat.
        /// </summary>
        private bool firstEnemyNotMelee = false;
        private bool firstAttach = true;

        private void TargetReached()
        {
            chasing = false;
            owner.pos = posTarget;

            // The ChaseEnd node is created as a Turn node so that it carries the final facing.
            FightNodeTurn node = FightNode.Create((int)FightNodeType.ChaseEnd, owner.fightData.FetchHeartBeat()) as FightNodeTurn;
            node.runtimeId = owner.runtimeId;
            node.dir = owner.GetFaceDir();
            owner.fightData.AddNode(node);
        }

        private void ChaseTargetNode()
        {
            chasing = true;

            // Unity's Vector3 != compares approximately. Asking again for the same spot records no
            // duplicate Chase node.
            if (owner.posTarget != posTarget)
            {
                owner.posTarget = posTarget;

                FightNodeMove chaseNode = FightNode.Create((int)FightNodeType.Chase, owner.fightCalc.fightData.FetchHeartBeat() + chaseIdleTick) as FightNodeMove;
                chaseNode.roleId = owner.runtimeId;
                chaseNode.targetPos = posTarget;
                owner.standPostion = posTarget;
                owner.fightData.AddNode(chaseNode);
            }
        }

        private void ChaseTarget()
        {
            owner.pos = Vector3.MoveTowards(owner.pos, posTarget, owner.spd / 10);
            if ( Vector2.Distance(owner.pos, posTarget) < 2f)
            {
                TargetReached();
            }
        }

        public override void Heartbeat()
        {
            // A dead owner does nothing, and curStateTime stops.
            if (owner.IsDead())
                return;

            base.Heartbeat();

            if (owner.bManualSkillNow)
            {
                // The manual flag is consumed only when there is a live target; otherwise it stays
                // set until there is one.
                if (owner.targetEntity != null && !owner.targetEntity.IsDead())
                {
                    if ( owner.curSkill != null)
                    {
                        // Ends the owner's current skill before the active skill is cast, passing
                        // this state's OnSkillDone as the callback.
                        owner.OnSkillDone();
                    }
                    owner.CastActiveSkill(OnSkillDone);
                    owner.bManualSkillNow = false;
                }
            }
            
            if (owner.targetEntity != null && !owner.targetEntity.IsDead())
            {
                if (owner.actState == (int)ENTITY_ACT_STATE.IDLE)
                {
                    // While hurtTime is positive, it counts down and actTime does not grow.
                    if (owner.hurtTime > 0)
                    {
                        owner.hurtTime--;
                    }
                    else
                    {
                        owner.actTime++;
                        // Clamped at actInterval, so actTime waits there until a cast resets it.
                        owner.actTime = Math.Min(owner.actTime, owner.actInterval);

                        // Fires exactly 10 ticks before the interval; with an actInterval of 60,
                        // it fires at actTime 50.
                        if (owner.actTime == owner.actInterval - 10)
                        {
                            owner.CheckCastSkillTalk();
                        }

                        // While held, actTime still accumulates, but no skill is cast.
                        if (!owner.bHold)
                        {                     
                            if (owner.actTime >= owner.actInterval)
                            {
                                bool canCast = owner.CastSkill(OnSkillDone);
                                if (canCast)
                                {
                                    owner.roundTick++;
                                    owner.actTime = 0;
                                }
                                else
                                {
                                    // A failed cast leaves actTime at actInterval, so the cast is
                                    // retried on every heartbeat. CheckSkillRange may write a new
                                    // posTarget, and when it returns true a chase is requested.
                                    if (owner.CheckSkillRange(owner.targetEntity, ref posTarget))
                                    {
                                        needChase = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Retargeting happens only when the owner is idle and its target is missing or dead.
            if (owner.actState == (int)ENTITY_ACT_STATE.IDLE && (owner.targetEntity == null || owner.targetEntity.IsDead()) )
            {
                FindFightTarget(false);
                // A team-1 owner facing a non-team-1 target chases it, unless bFightNoChase is
                // set.
                if (owner.bFightNoChase == false && owner.targetEntity != null && owner.teamindex == 1 && owner.targetEntity.teamindex != 1)
                {
                    posTarget = owner.GetChaseTargetPos(owner.targetEntity);
                    owner.standPostion = posTarget;
                    needChase = true;
                }

                // Can overwrite the chase position just set above.
                if (owner.CheckSkillRange(owner.targetEntity, ref posTarget))
                {
                    needChase = true;
                }
            }

            if(firstEnemyNotMelee)
            {
                // The flag is set only when a target was found, so targetEntity is non-null here.
                posTarget = owner.GetChaseTargetPos(owner.targetEntity);
                owner.standPostion = posTarget;
                needChase = true;
                firstEnemyNotMelee = false;
            }

            if (owner.actState == (int)ENTITY_ACT_STATE.IDLE)
            {
                // needChase is cleared only when a chase is issued, so it stays pending while
                // bFightNoChase is set.
                if (needChase && owner.bFightNoChase == false)
                {
                    ChaseTargetNode();
                    needChase = false;
                }
                if (chasing)
                {
                    // Movement waits until chaseIdleTick has counted down to 0.
                    if (chaseIdleTick > 0)
                    {
                        chaseIdleTick--;
                    }
                    else
                    {
                        ChaseTarget();
                    }
                }
            }            
        }

        /// <summary>
        /// Callback given to CastSkill and CastActiveSkill. If a chase is in progress, it records
        /// the Chase node again, even when owner.posTarget has not changed.
        /// </summary>
        public void OnSkillDone()
        {
            if(chasing)
            {
                FightNodeMove chaseNode = FightNode.Create((int)FightNodeType.Chase, owner.fightCalc.fightData.FetchHeartBeat() + chaseIdleTick) as FightNodeMove;
                chaseNode.roleId = owner.runtimeId;
                chaseNode.targetPos = posTarget;
                owner.standPostion = posTarget;
                owner.fightData.AddNode(chaseNode);
            }
        }

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            // Setup runs only on this instance's first attach.
            if(firstAttach)
            {
                FindFightTarget(true);             

                chaseIdleTick = 0;
                // Starts from the fight position for the current fightStep. Heroes may then have
                // it adjusted by CheckSkillRange.
                posTarget = owner.GetFightPos(owner.fightData.fightStep);
                owner.standPostion = posTarget;
                if (owner.bIsHero)
                {
                    owner.CheckSkillRange(owner.targetEntity, ref posTarget);
                }

                needChase = true;

                firstAttach = false;
            }
        }

        private void FindFightTarget(bool firstTime)
        {
            // Attackers target defenders and defenders target attackers. The values are copied
            // into a list for FindTarget.
            Dictionary<int, FightEntity> listEnemy;
            if (owner.bIsAttacker)
            {
                listEnemy = owner.fightCalc.defenders;
            }
            else
            {
                listEnemy = owner.fightCalc.attackers;
            }
            List<FightEntity> enemyCamp = new List<FightEntity>(listEnemy.Values);

            owner.targetEntity = owner.FindTarget(enemyCamp);
            // On the first call the target position is recorded for any target found; nothing is
            // recorded when no enemy remains.
            if (owner.targetEntity != null && ((owner.teamindex == 1 && owner.targetEntity.teamindex != 1) || firstTime))
            {
                // Keeps the previous recorded position before storing the target's standPostion.
                owner.lastTargetEntityPosition = owner.targetEntityPosition;
                owner.targetEntityPosition = owner.targetEntity.standPostion;
            }

            if(firstTime)
            {
                if (owner.fightData.type == FightType.ROB || owner.fightData.type == FightType.SHOW ||
                    owner.fightData.type == FightType.LADDER || owner.fightData.type == FightType.RTPVP)
                {
                    // Only team-1 owners facing a non-team-1 target in ROB, SHOW, LADDER or RTPVP
                    // fights get the override below and the first-heartbeat chase.
                    if (owner.teamindex == 1 && owner.targetEntity != null && owner.targetEntity.teamindex != 1)
                    {
                        if (owner.fightData.type == FightType.LADDER || owner.fightData.type == FightType.RTPVP)
                        {
                            // Overrides lastTargetEntityPosition with a computed position for the
                            // opposite side, using !bIsAttacker.
                            owner.lastTargetEntityPosition = FightData.CalLadderFightPos(!owner.bIsAttacker, 1, 1, 1);
                        }
                        else
                        {
                            owner.lastTargetEntityPosition = FightData.CalRobFightPos(!owner.bIsAttacker, 1, 1, 1, StaticData.robFightPixel);
                        }
                        firstEnemyNotMelee = true;
                    }
                }
            }
        }
    }

    public class EntityStateHold : EntityState
    {
        /// <summary>
        /// Heartbeats left before nextState is attached. A value of 0 or less means this state
        /// never hands over.
        /// </summary>
        public int tick;
        public EntityState nextState;

        public override void OnStateAttach()
        {
            base.OnStateAttach();

            // The Hold node carries the owner's runtimeId as its value, and the owner's current
            // position becomes its standPostion.
            FightNodeSimpleInt lockNode = FightNode.Create((int)FightNodeType.Hold, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeSimpleInt;
            lockNode.value = owner.runtimeId;

            owner.standPostion = owner.pos;
            owner.fightData.AddNode(lockNode);          
        }

        /// <summary>
        /// With a tick of 3, nextState is attached on the third heartbeat. nextState must be set
        /// whenever tick is positive. base.Heartbeat is not called, so curStateTime stays at 0.
        /// </summary>
        public override void Heartbeat()
        {
            if (tick > 0)
            {
                tick--;
                if (tick == 0)
                {
                    nextState.AttachEntity(owner);
                }
            }
        }
    }
}

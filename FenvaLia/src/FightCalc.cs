/*
 * Runs a tick-based battle between the attackers and defenders dictionaries and records what
 * happens as nodes in a FightData report. A battle alternates move phases set up by CalcMove and
 * fight phases set up by Calc. Each phase either runs its ticks at once or leaves them to
 * DynamicHeartBeat, DynamicHeartBeatPVP or ShowBattleDynamicHeartBeat, called once per tick.
 * Hearbeat advances one tick: it admits queued entities, ticks every entity, and in fight ticks
 * drives legion, gem and hero skills. CheckResultBeforeTime and CheckResultOnTime end fight steps
 * and write the result, the star rating and state-change nodes. attackers and defenders must be
 * assigned before either phase starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using UnityEngine;

namespace FenvaLia
{
    public class FightCalc
    {
        /// <summary>
        /// Maximum ticks in one fight step; when a step reaches it, CheckResultOnTime ends the step
        /// and counts it a loss if defenders remain.
        /// </summary>
        const int fightLength = 900;
        //战报节点
        public FightData fightData;
        //攻击方
        public Dictionary<int, FightEntity> attackers;
        //防守方
        public Dictionary<int, FightEntity> defenders;
        //尸体
        public Dictionary<int, FightEntity> corpses = new Dictionary<int, FightEntity>();
        // 其他非战斗单位
        public List<FightEntity> others = new List<FightEntity>();
        //待加入战场
        public Dictionary<FightEntity, int> addQueue = new Dictionary<FightEntity, int>();

        //心跳
        public int heartBeat = 0;
        //存活单位数量
        public int moveEntityCount = 0;
        //战斗是否结束
        public bool bResult = false;

        public byte dynamicStep = 0; // 用于动态计算步骤，每个步骤算完战斗和移动之后加一
        public HEARTBEATTYPE dynamicStepType = HEARTBEATTYPE.None; // 动态步骤类型

        /// <summary>
        /// Set when the current dynamic phase has finished, so that the next DynamicHeartBeat call
        /// switches phase before it ticks.
        /// </summary>
        bool bChangeStep = false;
        int dyFightHeartBeat = 0; //用于动态计算，当前已算心跳长度
        int dyMoveHeartBeat = 0; //用于动态计算，当前已算心跳长度

        /// <summary>
        /// Legion skills that have been cast but not yet applied, with the newest at index 0.
        /// </summary>
        List<LegionSkill> legionSkills = new List<LegionSkill>();

        public FightCalc(FightData fd)
        {
            fightData = fd;
        }

        /// <summary>
        /// Dictionary.Remove ignores an id that is not present.
        /// </summary>
        public void RemoveFightEntity(bool isAtk, int runtimeId)
        {
            if (isAtk)
            {
                attackers.Remove(runtimeId);
            }
            else
            {
                defenders.Remove(runtimeId);
            }
        }

        /// <summary>
        /// Pauses a single entity by id, while ResumeEntity clears the pause for every entity on
        /// that side.
        /// </summary>
        public void PauseEntity(bool atker, int id)
        {
            if (atker)
            {
                if (attackers.ContainsKey(id))
                {
                    FightEntity fe = attackers[id];
                    fe.gemPause = true;
                }
            }
            else
            {
                if (defenders.ContainsKey(id))
                {
                    FightEntity fe = defenders[id];
                    fe.gemPause = true;
                }
            }
        }

        public void ResumeEntity(bool atker)
        {
            if (atker)
            {
                foreach (FightEntity fe in attackers.Values)
                {
                    fe.gemPause = false;
                }
            }
            else
            {
                foreach (FightEntity fe in defenders.Values)
                {
                    fe.gemPause = false;
                }
            }
        }

        /// <summary>
        /// Starts one fight step: it resets corpses, pending legion skills and bResult, then writes
        /// one FIGHT state-change node listing the entities taking part. With calresult set, it
        /// also runs the whole step right away.
        /// </summary>
        public void Calc(FightData fd, byte step, bool calresult)
        {
            fightData = fd;
            corpses.Clear();
            legionSkills.Clear();
            bResult = false;

            FightNodeState node = FightNode.Create((int)FightNodeType.FightStateChange, fightData.FetchHeartBeat()) as FightNodeState;
            node.state = (int)STATETYPE.FIGHT;

            // Dead attackers are skipped, so they are neither reset nor listed in the node;
            // defenders are not checked for death.
            foreach (int id in attackers.Keys)
            {
                if (attackers[id].IsDead())
                    continue;
                attackers[id].ResetFightData(true, false);
                attackers[id].InitialInherentBuffs();

                // ROB, SHOW, LADDER and RTPVP fights attach a PVP idle state; other fight types
                // leave the entity's current state in place.
                if (fightData.type == FightType.ROB || fightData.type == FightType.SHOW || fightData.type == FightType.LADDER || fightData.type == FightType.RTPVP)
                {
                    EntityStatePVPIdle idle = new EntityStatePVPIdle();
                    idle.AttachEntity(attackers[id]);
                }
                node.entitys.Add(attackers[id].runtimeId);
            }

            foreach (int id in defenders.Keys)
            {
                defenders[id].ResetFightData(true, false);
                defenders[id].InitialInherentBuffs();
                if (fightData.type == FightType.ROB || fightData.type == FightType.SHOW || fightData.type == FightType.LADDER || fightData.type == FightType.RTPVP)
                {
                    EntityStatePVPIdle idle = new EntityStatePVPIdle();
                    idle.AttachEntity(defenders[id]);
                }
                node.entitys.Add(defenders[id].runtimeId);
            }

            foreach (FightEntity fe in others)
            {
                EntityStateIdle idle = new EntityStateIdle();
                idle.AttachEntity(fe);
            }

            // The state-change node is added before any OnEnterFight call.
            fightData.AddNode(node);

            foreach (FightEntity fe in attackers.Values)
            {
                fe.OnEnterFight();
            }
            foreach (FightEntity fe in defenders.Values)
            {
                fe.OnEnterFight();
            }

            if (calresult)
            {
                for (int i = 0; i < fightLength; ++i)
                {
                    // The step ends early when one side is empty, and CheckResultOnTime then runs
                    // once whether the loop broke early or ran all 900 ticks.
                    Hearbeat(HEARTBEATTYPE.HBFight); 
                    if (CheckResultBeforeTime())
                        break;
                }

                CheckResultOnTime();
            }
        }

        /// <summary>
        /// Starts a move phase: the first living attacker leads with an idle state, and each later
        /// one follows an earlier one. Each processed attacker is inserted at the front of
        /// movelist, so movelist[0] is the attacker processed just before and movelist[1] the one
        /// before that.
        /// </summary>
        public void CalcMove(FightData fd, byte step, bool bCalResult)
        {
            fightData = fd;
            addQueue.Clear();
           
            bool longPosition = false;
            if (attackers.Count > 6)
            {
                longPosition = true;
            }

            //移动队列
            List<FightEntity> movelist = new List<FightEntity>();

            foreach (int id in attackers.Keys)
            {
                bool bIsRelive = false;

                if (attackers[id].IsDead())
                    continue;

                attackers[id].ResetFightData(false, false);
                attackers[id].ClearFightData();

                // The leader is the first living attacker in dictionary enumeration order.
                if (movelist.Count == 0)
                {
                    attackers[id].bLeader = true;
                }

                if (bIsRelive)
                {
                    FightNodeRelive reliveNode = FightNode.Create((int)FightNodeType.RoleRelive, fightData.FetchHeartBeat()) as FightNodeRelive;
                    reliveNode.runtimeId = attackers[id].runtimeId;
                    fightData.AddNode(reliveNode);
                }

                attackers[id].BuildRefreshPropertyNode();

                if (attackers[id].bLeader)
                {
                    EntityStateIdle idle = new EntityStateIdle();
                    idle.AttachEntity(attackers[id]);
                    // A FAR fight holds the leader for 45 ticks before it moves; any other type
                    // holds it for 20.
                    if (fd.type == FightType.FAR)
                        idle.idleTick = 45;
                    else
                        idle.idleTick = 20;

                    //出击牌矿区多走一个格子
                    if (step > 0)
                    {
                        FightNodeSimple snode = FightNode.Create((int)FightNodeType.NextWalkGo, fightData.FetchHeartBeat() + 20) as FightNodeSimple;
                        fightData.AddNode(snode);
                    }

                }
                else
                {
                    EntityStateFollow follow = new EntityStateFollow();
                    if (bIsRelive)
                    {
                        follow.idleTick = 5;
                    }
                    else
                    {
                        follow.idleTick = 0;
                    }

                    // The test is on the runtime id key 2, not on the attacker's place in the
                    // column.
                    if (longPosition && id == 2)
                    {
                        attackers[id].bSecondLeader = true;
                    }
                    // With living attackers A, B, C, D, E and more than 6 attackers in all, B and
                    // C follow A, D follows B and E follows C, which gives two columns; with 6 or
                    // fewer, each attacker follows the one processed just before it, which gives
                    // one chain.
                    if (!longPosition)
                    {
                        follow.followTarget = movelist[0];
                    }
                    else
                    {
                        if (movelist.Count > 1)
                        {
                            follow.followTarget = movelist[1];
                        }
                        else
                        {
                            follow.followTarget = movelist[0];
                        }
                    }
                    follow.AttachEntity(attackers[id]);
                }
                movelist.Insert(0, attackers[id]);
            }

            int posn = 0;
            foreach (int id in defenders.Keys)
            {
                defenders[id].ResetFightData(false, false);
                defenders[id].ClearFightData();

                EntityStateIdle idle = new EntityStateIdle();
                idle.AttachEntity(defenders[id]);
                // In a FAR fight, defenders wait 30, 35, 40 and more ticks in enumeration order;
                // in other types they keep the idle state's default wait.
                if (fd.type == FightType.FAR)
                {
                    idle.idleTick = 30 + posn * 5;
                    posn++;
                }
            }

            foreach (FightEntity fe in others)
            {
                EntityStateIdle idle = new EntityStateIdle();
                idle.AttachEntity(fe);
            }

            // The count includes dead attackers skipped above; the move loop ends when it reaches
            // 0 or after 9000 ticks.
            moveEntityCount = attackers.Count + defenders.Count;

            if (bCalResult)
            {
                for (int i = 0; i < 9000; ++i)
                {
                    Hearbeat(HEARTBEATTYPE.HBMove);
                    if (moveEntityCount <= 0)
                        break;
                }
            }
        }

        /// <summary>
        /// Advances a multi-step battle by one tick per call, in the order move step 0, fight step
        /// 0, move step 1, fight step 1, and so on. Each phase is set up through FightData's
        /// progress calls when bChangeStep is set. Nothing happens once bResult is true.
        /// </summary>
        public void DynamicHeartBeat()
        {
            if (bResult)
                return;
            if (bChangeStep)
            {
                if (dynamicStepType == HEARTBEATTYPE.HBMove)
                {
                    dynamicStepType = HEARTBEATTYPE.HBFight;
                    fightData.CalcFightProgress(dynamicStep, false);
                    legionSkills.Clear();
                }
                else if (dynamicStepType == HEARTBEATTYPE.HBFight)
                {
                    dynamicStepType = HEARTBEATTYPE.HBMove;
                    ++dynamicStep;
                    fightData.CalcMoveProgress(dynamicStep, false);
                }
                else
                {
                    dynamicStepType = HEARTBEATTYPE.HBMove;
                    fightData.CalcMoveProgress(dynamicStep, false);
                }
                bChangeStep = false;
            }

            if (dynamicStepType == HEARTBEATTYPE.HBFight)
            {
                Hearbeat(dynamicStepType);
                ++dyFightHeartBeat;

                // An early end: CheckResultOnTime advances fightStep and writes the WAIT node, and
                // surviving entities get HP and MP back before the next step.
                if (CheckResultBeforeTime())
                {
                    CheckResultOnTime();
                    bChangeStep = true;
                    // The tick counter is reset only when FightData allows it between steps.
                    if (fightData.ClearHeartBeatBetweenStep())
                        dyFightHeartBeat = 0;
                    RestoreBetweenFightStep();
                }

                // A time-out end does not restore HP or MP.
                if (dyFightHeartBeat >= fightLength)
                {
                    CheckResultOnTime();
                    bChangeStep = true;
                    if (fightData.ClearHeartBeatBetweenStep())
                        dyFightHeartBeat = 0;
                }

            }
            else
            {
                // When the phase type is still None, Hearbeat returns at once; with
                // moveEntityCount at 0, this first call only sets bChangeStep.
                Hearbeat(dynamicStepType);
                ++dyMoveHeartBeat;
                // The move phase ends after 9000 ticks or once no moving entities remain, and its
                // counter is always reset.
                if (dyMoveHeartBeat >= 9000 || moveEntityCount <= 0)
                {
                    bChangeStep = true;
                    dyMoveHeartBeat = 0;
                }
            }
        }

        /// <summary>
        /// Runs a real-time PVP battle as one fight phase with no move phases, set up on the first
        /// call while dynamicStep is 0. The steps after that tick and check the result in the same
        /// way as DynamicHeartBeat's fight phase.
        /// </summary>
        public void DynamicHeartBeatPVP()
        {
            if (bResult)
                return;
            if (dynamicStep == 0)
            {
                dynamicStepType = HEARTBEATTYPE.HBFight;
                fightData.CalcRTPVPFightProgress();
                legionSkills.Clear();
                ++dynamicStep;
            }

            Hearbeat(dynamicStepType);
            ++dyFightHeartBeat;

            if (CheckResultBeforeTime())
            {
                CheckResultOnTime();
                if (fightData.ClearHeartBeatBetweenStep())
                    dyFightHeartBeat = 0;
                RestoreBetweenFightStep();
            }

            if (dyFightHeartBeat >= fightLength)
            {
                CheckResultOnTime();
                if (fightData.ClearHeartBeatBetweenStep())
                    dyFightHeartBeat = 0;
            }
        }

        /// <summary>
        /// Ticks a show battle without checking bResult; the counter resets on each step end, and
        /// HP and MP are never restored.
        /// </summary>
        public void ShowBattleDynamicHeartBeat()
        {
            Hearbeat(HEARTBEATTYPE.HBFight);
            ++dyFightHeartBeat;
            if (CheckResultBeforeTime())
            {
                CheckResultOnTime();
                dyFightHeartBeat = 0;
            }

            if (dyFightHeartBeat >= fightLength)
            {
                CheckResultOnTime();
                dyFightHeartBeat = 0;
            }

            return;
        }

        /// <summary>
        /// Returns true when either side is empty. A win and stars are recorded only on the last
        /// step; an empty defender side on an earlier step just ends that step.
        /// </summary>
        private bool CheckResultBeforeTime()
        {
            if (defenders.Count <= 0)
            {
                //存储为：时间戳段 备用 ，用于服务器
                fightData.lastFightHeartBeat = fightData.heartbeatFightCount - fightData.sumLast;
                fightData.sumLast += fightData.lastFightHeartBeat;

                if (fightData.fightStep >= fightData.totalStep - 1 && !bResult)
                {
                    // The result node is scheduled 20 ticks after the current tick; nResult 0 goes
                    // with finalWin true and 1 with finalWin false.
                    FightNodeResult result = FightNode.Create((int)FightNodeType.Result, fightData.FetchHeartBeat() + 20) as FightNodeResult;
                    result.nResult = 0;
                    fightData.AddNode(result);

                    fightData.finalWin = true;

                    bResult = true;

                    int death = 0;
                    int total = attackers.Count;
                    foreach (FightEntity fe in corpses.Values)
                    {
                        if (fe.bIsAttacker)
                            death++;
                    }
                    total += death;
                    // Stars depend on dead attackers. With 8 attackers: 0 or 1 dead gives 3 stars,
                    // 2 to 5 dead gives 2 stars, and 6 or more gives 1 star. total counts living
                    // attackers plus those in corpses.
                    if (death == 0 || death * 4 < total)
                    {
                        fightData.star = 3;
                    }
                    else if (death * 3 < total * 2)
                    {
                        fightData.star = 2;
                    }
                    else
                    {
                        fightData.star = 1;
                    }

                }
                return true;
            }
            else if (attackers.Count <= 0 && !bResult)
            {
                FightNodeResult result = FightNode.Create((int)FightNodeType.Result, fightData.FetchHeartBeat() + 20) as FightNodeResult;
                result.nResult = 1;
                fightData.AddNode(result);

                fightData.finalWin = false;

                bResult = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always advances fightStep and writes a WAIT node listing all attackers, defenders and
        /// corpses. If defenders remain and no result exists yet, the attackers lose, and a
        /// WORLDBOSS fight gets a CRSkill node first.
        /// </summary>
        private void CheckResultOnTime()
        {
            ++fightData.fightStep;
            if (defenders.Count > 0 && !bResult)
            {
                if (fightData.type == FightType.WORLDBOSS)
                {
                    FightNodeSimple sn = FightNode.Create((int)FightNodeType.CRSkill, fightData.FetchHeartBeat()) as FightNodeSimple;
                    fightData.AddNode(sn);
                }
                FightNodeResult result = FightNode.Create((int)FightNodeType.Result, fightData.FetchHeartBeat() + 20) as FightNodeResult;
                result.nResult = 1;
                fightData.AddNode(result);

                //存储为：时间戳段 备用 ，用于服务器
                fightData.lastFightHeartBeat = fightData.heartbeatFightCount - fightData.sumLast;
                fightData.sumLast += fightData.lastFightHeartBeat;

                fightData.finalWin = false;

                bResult = true;
            }

            FightNodeState node = FightNode.Create((int)FightNodeType.FightStateChange, fightData.FetchHeartBeat()) as FightNodeState;
            node.state = (int)STATETYPE.WAIT;
            foreach (int id in attackers.Keys)
            {
                node.entitys.Add(attackers[id].runtimeId);
            }
            foreach (int id in defenders.Keys)
            {
                node.entitys.Add(defenders[id].runtimeId);
            }
            foreach (int id in corpses.Keys)
            {
                node.entitys.Add(corpses[id].runtimeId);
            }
            fightData.AddNode(node);
        }

        /// <summary>
        /// Move and fight ticks have separate counters; any other type returns without ticking
        /// anything.
        /// </summary>
        public void Hearbeat(HEARTBEATTYPE hbt)
        {
            if (hbt == HEARTBEATTYPE.HBMove)
            {
                ++fightData.heartbeatMoveCount;
            }
            else if(hbt == HEARTBEATTYPE.HBFight)
            {
                ++fightData.heartbeatFightCount;
            } else
                return;

            if (hbt == HEARTBEATTYPE.HBFight && addQueue.Count > 0)
            {
                // The queue is copied because entries are removed inside the loop. An entity joins
                // when its scheduled tick is strictly below the current heartbeat, and adding a
                // runtime id that is already present throws.
                Dictionary<FightEntity, int> tmplist = new Dictionary<FightEntity, int>(addQueue);
                foreach (KeyValuePair<FightEntity, int> kv in tmplist)
                {
                    if (kv.Value < fightData.FetchHeartBeat())
                    {
                        if (kv.Key.bIsAttacker)
                            attackers.Add(kv.Key.runtimeId, kv.Key);
                        else
                            defenders.Add(kv.Key.runtimeId, kv.Key);

                        addQueue.Remove(kv.Key);
                        kv.Key.OnEntityPushToFight();
                    }
                }
            }

            // The key snapshot lets entity callbacks change the dictionaries during the loop, and
            // ContainsKey skips ids removed earlier in the same tick.
            List<int> tmpkeys = new List<int>(attackers.Keys);
            foreach (int id in tmpkeys)
            {
                if (attackers.ContainsKey(id))
                {
                    attackers[id].OnHearbeat();
                }
            }

            tmpkeys = new List<int>(defenders.Keys);
            foreach (int id in tmpkeys)
            {
                if (defenders.ContainsKey(id))
                {
                    defenders[id].OnHearbeat();
                }
            }

            foreach (FightEntity fe in others)
            {
                fe.OnHearbeat();
            }

            //战斗心跳处理主公技能
            if (hbt == HEARTBEATTYPE.HBFight)
            {
                // At most one new legion skill is started per tick.
                LegionSkill nls = fightData.GetLegionSkill();
                if (nls != null && nls.CanCast())
                {
                    legionSkills.Insert(0, nls);
                    nls.Cast();
                }

                // The list is walked from the end, so removing the skill just applied does not
                // skip the next one.
                for (int j = legionSkills.Count; j > 0; --j)
                {
                    LegionSkill ls = legionSkills[j - 1];
                    if (ls.TryToEffect())
                    {
                        ls.Effect();
                        ls.OnCastEnd();
                        legionSkills.Remove(ls);
                    }
                }

                fightData.CheckGemSkillOver();
                CastLegionSkill gls = fightData.GetGemSkill();
                if (gls != null)
                {
                    //宝石技能生效
                    if (gls.interact)
                        fightData.PauseFightEntity(false, gls.skillID);
                    else
                        fightData.ResumeFightEntity(false);
                }

                CastLegionSkill chs = fightData.GetCastHeroSkill();
                if (chs != null)
                {
                    fightData.CastHeroActiveSkill(chs.skillID);
                }
            }
            else
            {
                // A move tick ends every pending legion skill with OnCastEnd and does not apply
                // its effect.
                if (legionSkills.Count > 0)
                {
                    foreach (LegionSkill ls in legionSkills)
                    {
                        ls.OnCastEnd();
                    }
                    legionSkills.Clear();
                }
            }
        }

        /// <summary>
        /// Refills HP and MP for each living entity on both sides; null entries are skipped.
        /// </summary>
        void RestoreBetweenFightStep()
        {
            foreach (FightEntity attacker in attackers.Values)
            {
                if(attacker != null && !attacker.IsDead())
                    attacker.RestoreHpMp();
            }
            foreach(FightEntity defender in defenders.Values)
            {
                if(defender != null && !defender.IsDead())
                    defender.RestoreHpMp();
            }
        }
    }
}

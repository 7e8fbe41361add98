/*
 * Holds the whole state of one battle and drives it. An Init method for the fight type sets
 * `type`, builds `myRandom` from `randomSeed`, picks the stage, road and skills, and creates the
 * `FightCalc` in `fc`. `CreateAtkAndDef` must come after that, because every new `FightEntity` is
 * built with `fc`. It fills `attackers` and the per-step `stepDefenders` and queues creation nodes
 * in the time-ordered `nodeQueue`, which `Heartbeat` drains. Player inputs are stamped with a
 * heartbeat and queued for the calculator to poll. The `Calc*Progress` methods pass the living
 * entities of the current step to `fc`. Packing, damage totals and star checks work from the same
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using mmo;


namespace FenvaLia
{
    public class FightData
    {
        /// <summary>
        /// Pending nodes, kept sorted by `execTime` in ascending order by `AddNode`.
        /// `GetNodeToExecute` only takes from the front.
        /// </summary>
        public List<FightNode> nodeQueue = new List<FightNode>();
        /// <summary>
        /// The time bound for the next `Heartbeat`. Nodes whose `execTime` is strictly below it are
        /// run, and then it grows by one.
        /// </summary>
        public int heartbeatExe = 0;
        /// <summary>
        /// `heartbeatMoveCount` and `heartbeatFightCount` add up to the current time returned by
        /// `FetchHeartBeat`. `AddCreateNode` raises the move count when a creation is queued with
        /// `inQueue`.
        /// </summary>
        public int heartbeatMoveCount = 0;
        public int heartbeatFightCount = 0;
        public int lastFightHeartBeat = 0;
        public int sumLast = 0;

        /// <summary>
        /// `fightStep` is the index of the step being fought. It indexes `stepDefenders`,
        /// `interactSkillID` and `interActSkills`. `totalStep` is the number of steps in the fight.
        /// </summary>
        public byte fightStep = 0;
        public byte totalStep = 0;
        public bool finalWin = false;

        public int star = 1;

        public FightType type;

        public int curMovePoint = 1;

        public StageInfo stagedata;
        public MapInfo mapInfo;

        public MapRoad myFightRoad;

        public int standMethod = (int)mmo.STAND_METHOD.STAND_BESIDE;            /*站地方式*/

        /// <summary>
        /// The default seed is the millisecond part of the current time, from 0 to 999. `Restore`
        /// and `RestoreWithDrop` overwrite it, and each Init method seeds `myRandom` from whatever
        /// value it holds at that moment.
        /// </summary>
        public int randomSeed = System.DateTime.Now.Millisecond;
        public MyRandom myRandom;

        /// <summary>
        /// Drop lists keyed by an int id. `PackWithDrop` writes them and `RestoreWithDrop` reads
        /// them back.
        /// </summary>
        public Dictionary<int, List<PVEDropUnit>> dropItemData = new Dictionary<int, List<PVEDropUnit>>();

        public int dropGold;
        public int interActGold;

        public int awardExp;

        public List<int> cdLimitItems = new List<int>();

        /// <summary>
        /// When false, `OnDamage` records nothing. `atkDmgList` and `defDmgList` sum damage per
        /// source id, and the two totals sum it per side.
        /// </summary>
        public bool sumDamage = true;
        public long atkTotalDmg;
        public long defTotalDmg;
        public Dictionary<int, int> atkDmgList = new Dictionary<int, int>();
        public Dictionary<int, int> defDmgList = new Dictionary<int, int>();

        public int multiGold;

        /// <summary>
        /// Attacking entities keyed by `runtimeId`, dead ones included. The progress methods copy
        /// only the living ones into `fc.attackers`.
        /// </summary>
        public Dictionary<int, FightEntity> attackers = new Dictionary<int, FightEntity>();        //act
        /// <summary>
        /// Defenders for each step, indexed by step number. There are five dictionaries, so a step
        /// index of 0 to 4 is the usable range. The PvP and single-step modes use only index 0.
        /// </summary>
        public Dictionary<int, FightEntity>[] stepDefenders = new Dictionary<int, FightEntity>[] { new Dictionary<int, FightEntity>(),
                                                                                                  new Dictionary<int, FightEntity>(),
                                                                                                   new Dictionary<int, FightEntity>(),
                                                                                                  new Dictionary<int, FightEntity>(),
                                                                                                  new Dictionary<int, FightEntity>()};  //defend

        public FightCalc fc;

        /// <summary>
        /// A cast is added to both lists. `GetLegionSkill` consumes `queueLegionSkill` from the
        /// front, while `listLegionSkill` is only appended to here.
        /// </summary>
        public List<CastLegionSkill> queueLegionSkill = new List<CastLegionSkill>();
        public List<CastLegionSkill> listLegionSkill = new List<CastLegionSkill>();

        public Dictionary<int, LegionSkill> legionSkills = new Dictionary<int, LegionSkill>();
        /// <summary>
        /// Shared counter for `runtimeId`. Heroes and monsters of both sides take pre-incremented
        /// values from it, so ids are unique within one `FightData`, and the first one is 1.
        /// </summary>
        public int runtimeId = 0;
        public int legionEnerge = 0;
        public int legionEnergeMax = 1000;

        public Vector3 currentCenterPos;

        public int fightEventFlag = 0;

        public bool bAutoCast = false;

        public int atkGuildSkillId = 0;
        public int defGuildSkillId = 0;

        public UserData player;
        public UserData pvpDefender;


        /// <summary>
        /// Three interactive skill slots, one per fight step. A slot whose `itemId` is 0 is empty.
        /// `InitLegionSkill` builds the matching `interActSkills` entry from each filled slot.
        /// </summary>
        public ItemData[] interactSkillID = new ItemData[3];
        public LegionSkill[] interActSkills = new LegionSkill[3];

        public FightNodeExecutor nodeExecutor = new FightNodeExecutor();
        public EntityManager entityMgr = new EntityManager();

        /// <summary>
        /// Per-slot monster values for a guild fight. `InitGuildPveFight` replaces this array with
        /// the caller's array, keeping the same reference rather than a copy.
        /// </summary>
        private int[] guildHP = new int[3];

        public FightData()
        {
            // The three slots get empty `ItemData` objects up front, so that `RestoreWithDrop`,
            // `PackWithDrop` and `InitLegionSkill` always find an object in each slot.
            for (int i = 0; i < interactSkillID.Length; i++)
            {
                interactSkillID[i] = new ItemData();
            }
            atkGuildSkillId = 0;
            defGuildSkillId = 0;
        }

        /// <summary>
        /// Nodes stamped with the current count run on the following call. With `heartbeatExe` at
        /// 0, only nodes with a negative time run. On the next call, with 1, the nodes stamped 0
        /// run. Then the counter advances.
        /// </summary>
        public void Heartbeat()
        {
            ExecuteNodes(heartbeatExe);
            heartbeatExe++;
        }

        public int GetNodeCount()
        {
            return nodeQueue.Count;
        }

        /// <summary>
        /// Scans from the back and inserts right after the first node it meets whose execTime is
        /// not later. A node whose time is not below the last node's is appended, so nodes with
        /// equal times keep the order they were added in. Returns the index where the node was
        /// placed.
        /// </summary>
        public int AddNode(FightNode node)
        {
            for (int i = nodeQueue.Count - 1; i >= 0; i--)
            {
                if (node.execTime >= nodeQueue[i].execTime)
                {
                    nodeQueue.Insert(i + 1, node);
                    return i + 1;
                }
            }
            nodeQueue.Insert(0, node);
            return 0;
        }

        /// <summary>
        /// Returns the front node only if its time is strictly before `execTime`, and removes it
        /// from the queue. It returns null when the queue is empty or the front node is not yet
        /// due.
        /// </summary>
        public FightNode GetNodeToExecute(int execTime)
        {
            FightNode node = null;
            if (nodeQueue.Count > 0 && nodeQueue[0].execTime < execTime)
            {
                node = nodeQueue[0];
                nodeQueue.RemoveAt(0);
            }

            return node;
        }

        public void ExecuteNodes(int execTime)
        {
            while(true)//如果执行一个Node带来了新的Node(本次)，needExecList里可能还有东西
            {
                FightNode node = GetNodeToExecute(execTime);
                if (node != null)
                    nodeExecutor.ExecuteNode(node);
                else
                    break;
            }
        }


        public void NewATestFight()
        {

        }

        /// <summary>
        /// Needs `myRandom`, which exists only after one of the Init methods has run.
        /// </summary>
        public int FetchRandomValue(int min, int max)
        {
            return myRandom.Next(min, max);
        }


        /// <summary>
        /// On an unknown stage or map this logs and returns early, without setting up the road or
        /// skills and without assigning `fc`. `type`, `myRandom` and `player` are already set by
        /// then.
        /// </summary>
        public void InitPVEFight(int stageId, UserData ud)
        {
            type = FightType.PVE;
            myRandom = new MyRandom(randomSeed);
            player = ud;

            if (!StageInfo.table.ContainsKey(stageId))
            {
                System.Console.WriteLine("InitPVEFight fail, stage not exsit {0}", stageId);
                return;
            }
            stagedata = StageInfo.table[stageId];

            if (!MapInfo.table.ContainsKey(stagedata.mapId))
            {
                System.Console.WriteLine("InitPVEFight fail, map not exsit {0}", stagedata.mapId);
                return;
            }
            mapInfo = MapInfo.table[stagedata.mapId];

            // Counts the positive entries of `monsterPoint`. For example, the points {12, 20, 0}
            // give two steps.
            totalStep = 0;
            for (int i = 0; i < stagedata.monsterPoint.Length; i++)
            {
                if (stagedata.monsterPoint[i] > 0)
                    totalStep++;
            }

            myFightRoad = mapInfo.myMapRoad;
            curMovePoint = stagedata.startPoint;

            // Reads `interactSkillID`, so `RandomInterActSkill` has to run before this method for
            // the interactive skills to exist.
            InitLegionSkill();

            fc = new FightCalc(this);
        }

        /// <summary>
        /// Calls `ResetCount` on every legion skill that is not null. The interactive skills in
        /// `interActSkills` are not touched.
        /// </summary>
        public void ResetLegionSkill()
        {
            foreach (LegionSkill v in legionSkills.Values)
            {
                if (v != null)
                    v.ResetCount();
            }
        }

        /// <summary>
        /// Builds both sides according to `type`. PVE and world-boss fights use the stage's
        /// monsters. Rob and show fights use a second player's heroes with up to 10 per side. FAR
        /// and GUILD fights use stored monster state.
        /// </summary>
        public void CreateAtkAndDef()
        {
            if (type == FightType.PVE || type == FightType.WORLDBOSS)
            {
                CreatePVEAttackHeroes(player, stagedata.stageId, false);
                CreatePVEMonsters(stagedata.stageId);
            }
            else if (type == FightType.ROB || type == FightType.SHOW)
            {
                CreateRobHeros(); 
            }
            else if (type == FightType.LADDER)
            {
                CreateLadderHeros();
            }
            else if (type == FightType.FAR)
            {
                CreatePVEAttackHeroes(player, stagedata.stageId, true);
                CreateFarMonsters(player, stagedata.stageId);
            }
            else if (type == FightType.GUILD)
            {
                CreatePVEAttackHeroes(player, stagedata.stageId, false);
                CreateGuildPVEMonsters();           
            }
            else if (type == FightType.RTPVP)
            {
                CreatePvpHeroes(0, 0, 5);
            }

            // Created at the time reached after all creation nodes have been queued. Because
            // `AddNode` places nodes with equal times in the order they were added, this node runs
            // after the last creation node.
            FightNodeSimple node = FightNode.Create((int)FightNodeType.CreateHeroFinish, FetchHeartBeat()) as FightNodeSimple;
            AddNode(node);
        }

        /// <summary>
        /// Falls back to the origin, and logs, when the road has no waypoint at `curMovePoint`.
        /// </summary>
        public Vector3 GetMovePoint()
        {
            Vector3 worldPosForMe = new Vector3();
            if (!myFightRoad.GetPositionByIndex(curMovePoint, ref worldPosForMe))
            {
                System.Console.WriteLine("WayPoint Not Exist {0} {1}", mapInfo.mapId, curMovePoint);
                return new Vector3(0.0f, 0.0f, 0.0f);
            }
            else
                return worldPosForMe;
        }

        /// <summary>
        /// True when `moveStep` equals any entry of the stage's `monsterPoint` array.
        /// </summary>
        public bool IsFightMoveStep(int moveStep)
        {
            for (int i = 0; i < stagedata.monsterPoint.Length; i++)
            {
                int fightPoint = stagedata.monsterPoint[i];
                if (fightPoint == moveStep)
                    return true;
            }
            return false;
        }

        public int FetchHeartBeat()
        {
            return (heartbeatMoveCount + heartbeatFightCount);
        }

        public int FetchFightHeartBeat()
        {
            return heartbeatFightCount;
        }

        public void DynamicHeartBeat()
        {
            fc.DynamicHeartBeat();
        }

        public void DynamicHeartBeatPVP()
        {
            fc.DynamicHeartBeatPVP();
        }

        public void ShowBattleDynamicHeartBeat()
        {
            fc.ShowBattleDynamicHeartBeat();           
        }


        /// <summary>
        /// In real-time PvP the unit may belong to either side. In other modes it must be an
        /// attacker. The request is only queued, stamped for the next heartbeat, and only if the
        /// unit reports `SUCCESS` from `CanCastActiveSkill`.
        /// </summary>
        public bool UserCastHeroActiveSkill(int runtimeId) //消耗，到点执行
        {
            FightEntity attacker = null;
            if (type == FightType.RTPVP)
            {
                if (fc.attackers.ContainsKey(runtimeId))
                {
                    attacker = fc.attackers[runtimeId];
                }
                else if (fc.defenders.ContainsKey(runtimeId))
                {
                    attacker = fc.defenders[runtimeId];
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!fc.attackers.ContainsKey(runtimeId))
                {
                    return false;
                }
                attacker = fc.attackers[runtimeId];
            }

            if ((int)ENTITY_CAST_RES.SUCCESS != attacker.CanCastActiveSkill())
            {
                return false;
            }

            CastLegionSkill s = new CastLegionSkill();
            s.skillID = runtimeId;
            s.heartbeat = FetchHeartBeat() + 1;
            s.interact = false;

            // `queueHeroSkill` is polled and emptied by `GetCastHeroSkill`. `listHeroSkill` keeps
            // every accepted request.
            queueHeroSkill.Add(s);
            listHeroSkill.Add(s);

            return true;
        }

        /// <summary>
        /// Runs the same lookup and `CanCastActiveSkill` check as `UserCastHeroActiveSkill`.
        /// Instead of queueing a request, it adds a prewarm node at the current heartbeat carrying
        /// the unit's `runtimeId`, and flags the unit as casting manually.
        /// </summary>
        public void CastHeroActiveSkill(int runtimeId)
        {
            FightEntity attacker = null;
            if (type == FightType.RTPVP)
            {
                if (fc.attackers.ContainsKey(runtimeId))
                {
                    attacker = fc.attackers[runtimeId];
                }
                else if (fc.defenders.ContainsKey(runtimeId))
                {
                    attacker = fc.defenders[runtimeId];
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (!fc.attackers.ContainsKey(runtimeId))
                {
                    return;
                }
                attacker = fc.attackers[runtimeId];
            }

            if ((int)ENTITY_CAST_RES.SUCCESS != attacker.CanCastActiveSkill())
            {
                return;
            }

            FightNodeAttack node = FightNode.Create((int)FightNodeType.LegionSkillPrewarm, FetchHeartBeat()) as FightNodeAttack;
            node.runtimeId = attacker.runtimeId;
            AddNode(node);

            attacker.bManualSkillNow = true;
        }


        /// <summary>
        /// Fails when the skill is not among the player's legion skills or its `CanCast` is false.
        /// When it succeeds, it queues the cast for the next heartbeat and adds a prewarm node at
        /// the current one.
        /// </summary>
        public bool UserCastLegionSkill(int skillID)
        {
            if (!CanUseLegionSkill(skillID))
            {
                return false;
            }

            CastLegionSkill s = new CastLegionSkill();
            s.skillID = skillID;
            s.heartbeat = FetchHeartBeat() + 1;
            s.interact = false;

            queueLegionSkill.Add(s);
            listLegionSkill.Add(s);

            FightNodeAttack node = FightNode.Create((int)FightNodeType.LegionSkillPrewarm, FetchHeartBeat()) as FightNodeAttack;
            AddNode(node);

            return true;
        }


        //Respond to interactive event
        public bool UserCastInterActSkill()
        {
            // One interactive skill exists per step, so a step beyond the three slots, or an empty
            // slot, cannot cast. It also fails unless `fc` is in its fight phase.
            if (fightStep >= interactSkillID.Length)
                return false;

            if (interactSkillID[fightStep].itemId == 0)
                return false;

            if (fc.dynamicStepType != HEARTBEATTYPE.HBFight)
                return false;

            int skillId = 0;
            // A slot with a nonzero count is cast as the drop-item skill, following the same rule
            // `InitLegionSkill` used to build `interActSkills`.
            if (interactSkillID[fightStep].count == 0)
            {
                skillId = interactSkillID[fightStep].itemId; 
            }
            else
            {
               skillId = (int)LegionSkillType.SPIRIT_DROP_ITEM;
            }

            CastLegionSkill s = new CastLegionSkill();
            s.skillID = skillId;
            s.heartbeat = FetchHeartBeat() + 1;
            // With `interact` set, `GetLegionSkill` ignores `skillID` and returns
            // `interActSkills[fightStep]`.
            s.interact = true;

            queueLegionSkill.Add(s);
            listLegionSkill.Add(s);

            FightNodeAttack node = FightNode.Create((int)FightNodeType.LegionSkillPrewarm, FetchHeartBeat()) as FightNodeAttack;
            AddNode(node);
            return true;
        }

        /// <summary>
        /// Gem skill bookkeeping. `gemSkillCount` and `gemCostTotal` grow in `PauseFightEntity`.
        /// `gemSkillCastTime` and `gemSkillCastEndTime` hold the heartbeats when casting started
        /// and stopped. `gemSkillCasting` is true between a pause and the following resume.
        /// </summary>
        public int gemSkillCount = 0;
        public int gemCostTotal = 0;
        public int gemSkillCastTime = 0;
        public int gemSkillCastEndTime = 0;
        public bool gemSkillCasting = false;
        public List<CastLegionSkill> queueGemSkill = new List<CastLegionSkill>();
        public List<CastLegionSkill> listGemSkill = new List<CastLegionSkill>();

        public List<CastLegionSkill> queueHeroSkill = new List<CastLegionSkill>();
        public List<CastLegionSkill> listHeroSkill = new List<CastLegionSkill>();

        /// <summary>
        /// Acts as a toggle. A start request is only accepted while not casting, and a stop request
        /// only while casting, so a repeated request returns false.
        /// </summary>
        public bool UserCastGemSkill(bool cast, int id)
        {
            if (cast == gemSkillCasting)
                return false;

            int heartbeat = FetchHeartBeat();        
            int nextCost = StaticData.GetGemSkillCost(gemSkillCount);

            if (cast)
            {
                // The cooldown only applies once a previous cast has ended. The configured value
                // is divided by 100 before it is added to the end heartbeat. For example, with an
                // end at 40 and a result of 20, a new cast is refused while the heartbeat is below
                // 60.
                if(gemSkillCastEndTime > 0 && gemSkillCastEndTime+StaticData.GetConstVal("paid_skill_1_cd")/100 > heartbeat)
                    return false;

                // The next cost is taken from the number of casts so far, and the check includes
                // everything already spent. Nothing is deducted here, because `PauseFightEntity`
                // updates the running total.
                if(nextCost + gemCostTotal > player.gem)
                    return false;        
            }

            CastLegionSkill s = new CastLegionSkill();
            s.skillID = id;
            s.heartbeat = heartbeat + 1;
            // `interact` carries the start or stop flag for this queue.
            s.interact = cast;

            queueGemSkill.Add(s);
            listGemSkill.Add(s);

            // A manual stop records the end heartbeat, which the cooldown check above measures
            // from.
            if (!cast)
            {
                gemSkillCastEndTime = heartbeat; //refresh    
            }

            MakeGemSkillNode(cast, id);

            return true;
        }

        /// <summary>
        /// Queues a `GemSkill` node at the current heartbeat with `flag` 1 for start and 0 for
        /// stop. An id of 0 targets a snapshot of every key now in `fc.defenders`, and any other id
        /// targets just that entity.
        /// </summary>
        public void MakeGemSkillNode(bool cast, int id)
        {
            FightNodeGemSkill node = FightNode.Create((int)FightNodeType.GemSkill, FetchHeartBeat()) as FightNodeGemSkill;
            node.flag = cast ? 1 : 0;
            if (id == 0)
            {
                node.ids = new List<int>(fc.defenders.Keys);
            }
            else
            {
                node.ids = new List<int>();
                node.ids.Add(id);
            }
            AddNode(node);
        }

        /// <summary>
        /// Returns 0 for a skill the player does not have.
        /// </summary>
        public int GetLegionSkillCD(int skillID)
        {
            if (!legionSkills.ContainsKey(skillID))
                return 0;
            return legionSkills[skillID].GetCD();
        }

        //检查军团技能条件
        public bool CanUseLegionSkill(int skillID)
        {
            if (!legionSkills.ContainsKey(skillID))
                return false;

            if (!legionSkills[skillID].CanCast())
                return false;

            return true;
        }


        /// <summary>
        /// The cast is returned only once the heartbeat has reached its stamp. It is dropped, with
        /// null returned, if it is more than 10 heartbeats late. For example, a cast stamped 6 and
        /// polled at 17 is removed because 6 is less than 7. Only the front entry is examined per
        /// call.
        /// </summary>
        public LegionSkill GetLegionSkill()
        {
            if (queueLegionSkill.Count == 0)
                return null;

            CastLegionSkill s = queueLegionSkill.First();
            int heartbeat = FetchHeartBeat();

            if (s.heartbeat > heartbeat)
                return null;

            queueLegionSkill.RemoveAt(0);
            if (s.heartbeat < heartbeat - 10)
                return null;

            if (s.interact)
            {
                return interActSkills[fightStep];
            }
            else
            {
                return legionSkills[s.skillID];
            }
        }

        /// <summary>
        /// Uses the same due and stale rules as `GetLegionSkill`, but returns the queued request
        /// itself.
        /// </summary>
        public CastLegionSkill GetGemSkill()
        {
            if (queueGemSkill.Count == 0)
                return null;

            CastLegionSkill s = queueGemSkill.First();
            int heartbeat = FetchHeartBeat();

            if (s.heartbeat > heartbeat)
                return null;

            queueGemSkill.RemoveAt(0);
            if (s.heartbeat < heartbeat - 10)
                return null;

            return s;
        }

        /// <summary>
        /// Uses the same due and stale rules for hero active-skill requests.
        /// </summary>
        public CastLegionSkill GetCastHeroSkill()
        {
            if (queueHeroSkill.Count == 0)
                return null;

            CastLegionSkill s = queueHeroSkill.First();
            int heartbeat = FetchHeartBeat();

            if (s.heartbeat > heartbeat)
                return null;

            queueHeroSkill.RemoveAt(0);
            if (s.heartbeat < heartbeat - 10)
                return null;

            return s;
        }



        /// <summary>
        /// Hands the calculator fresh dictionaries holding only the living units: attackers from
        /// `attackers` and defenders from step 0. It then runs step 0.
        /// </summary>
        public void CalcRTPVPFightProgress()
        {
            fc.attackers = new Dictionary<int, FightEntity>();
            foreach (FightEntity act in attackers.Values)
            {
                if (!act.IsDead())
                {
                    fc.attackers.Add(act.runtimeId, act);
                }
            }

            fc.defenders = new Dictionary<int, FightEntity>();
            foreach (FightEntity defender in stepDefenders[0].Values)
            {
                if (!defender.IsDead())
                {
                    fc.defenders.Add(defender.runtimeId, defender);
                }
            }

            fc.Calc(this, 0, false);
        }



        /// <summary>
        /// Ignored unless `step` is the current `fightStep`. For PVE types it first recomputes the
        /// stand method from the road.
        /// </summary>
        public void CalcFightProgress(byte step, bool bCalResult)
        {
            if (step != fightStep)
                return;

            if (step < totalStep)
            {
                if (StaticData.IsPVEFight(type))
                {
                    CalStandMethod(step);
                }

                fc.attackers = new Dictionary<int, FightEntity>();
                foreach (FightEntity act in attackers.Values)
                {
                    if (!act.IsDead())
                    {
                        fc.attackers.Add(act.runtimeId, act);
                    }
                }

                if (StaticData.IsPVEFight(type))
                {
                    // The defender melee and range counts are rebuilt on each call. They count
                    // every defender of this step, dead or alive, by `teamindex`: 1 is melee and
                    // any other value is range.
                    meleeDefHeroCount = 0;
                    rangeDefHeroCount = 0;
                }

                fc.defenders = new Dictionary<int, FightEntity>();
                foreach (FightEntity defender in stepDefenders[step].Values)
                {
                    if (!defender.IsDead())
                    {
                        fc.defenders.Add(defender.runtimeId, defender);
                    }

                    

                    if (StaticData.IsPVEFight(type))
                    {
                        if (defender.teamindex == 1)
                        {
                            meleeDefHeroCount++;
                        }
                        else
                        {
                            rangeDefHeroCount++;
                        }
                    }
                }

                // `fc.others` receives every defender of the later steps, whether alive or not, so
                // the calculator can also see enemies it has not reached yet.
                fc.others.Clear();
                for (int i = step + 1; i < totalStep; i++)   
                {
                    fc.others.AddRange(stepDefenders[i].Values);
                }


                fc.Calc(this, step, bCalResult);
            }
            else
            {
                System.Console.WriteLine("Wrong Fight Step.{0}", stagedata.stageId); 
            }
        }

        /// <summary>
        /// Builds the same attacker, defender and `others` sets as `CalcFightProgress` without
        /// recounting defenders, and runs the movement calculation instead.
        /// </summary>
        public void CalcMoveProgress(byte step, bool bCalResult)
        {
            if (step != fightStep)
                return;

            if (step < totalStep)
            {
                if (StaticData.IsPVEFight(type))
                {
                    CalStandMethod(step);
                }

                fc.attackers = new Dictionary<int, FightEntity>();
                foreach (FightEntity act in attackers.Values)
                {
                    if (!act.IsDead())
                    {
                        fc.attackers.Add(act.runtimeId, act);
                    }
                }

                fc.defenders = new Dictionary<int, FightEntity>();
                foreach (FightEntity defender in stepDefenders[step].Values)
                {
                    if (!defender.IsDead())
                    {
                        fc.defenders.Add(defender.runtimeId, defender);
                    }
                }

                fc.others.Clear();
                for (int i = step + 1; i < totalStep; i++)   
                {
                    fc.others.AddRange(stepDefenders[i].Values);
                }

                fc.CalcMove(this, step, bCalResult);
            }
            else
            {
                System.Console.WriteLine("Wrong Move Step.{0}", stagedata.stageId);
            }
        }


        /// <summary>
        /// Copies the 15 team slots into an array of 18, so slots 15 to 17 stay null. It then sorts
        /// each of the first two sub-teams within its own range of slots. `ud.CalcHeroTeam` is
        /// called first so that `heroInTeam` and the sub-team limits are current.
        /// </summary>
        public static HeroData[] CalFightOrder(UserData ud, int index, bool useSupporter)
        {
            ud.CalcHeroTeam();

            int mainLimit = 5;

            HeroData[] heroOrder = new HeroData[18];


            for (int i = 0; i < 15; i++)
            {
                heroOrder[i] = ud.heroInTeam[index, i];
            }

            for (int teamIdx = 0; teamIdx < 2; teamIdx++)
            {
                mainLimit = ud.GetSubTeamLimit(index, teamIdx);
                // Sub-team start positions are 1-based, so 1 is subtracted to get the array index.
                int startPos = ud.GetSubTeamPosIndexStart(teamIdx) - 1;
                for (int i = 0; i < mainLimit; i++)
                {
                    for (int j = i + 1; j < mainLimit; j++)
                    {
                        HeroData source, dest;
                        source = heroOrder[startPos + i];
                        dest = heroOrder[startPos + j];
                        // An empty slot at position i takes the hero from position j, which pushes
                        // gaps toward the end of the sub-team. `source` is read again for every j,
                        // so the new occupant is compared with the rest.
                        if (source == null)
                        {
                            heroOrder[startPos + i] = dest;
                            heroOrder[startPos + j] = null;
                        }
                        else if (dest != null)
                        {
                            HeroInfo infoSource, infoDest;
                            infoSource = HeroInfo.table[source.heroId]; infoDest = HeroInfo.table[dest.heroId];
                            // Orders by `fightPosParam` descending, then level descending, then
                            // quality descending. For example, a hero with param 2 ahead of one
                            // with param 3 is swapped behind it. Equal heroes stay in place.
                            if ( infoSource.fightPosParam < infoDest.fightPosParam ||
                                (infoSource.fightPosParam == infoDest.fightPosParam && source.level < dest.level) ||
                                (infoSource.fightPosParam == infoDest.fightPosParam && source.level == dest.level && source.quality < dest.quality))
                            {
                                var temp = source;
                                heroOrder[startPos + i] = dest;
                                heroOrder[startPos + j] = temp;
                            }
                        }
                    }

                }
            }

            return heroOrder;
        }


        /// <summary>
        /// Copies the entity's position, stats, facing and ownership into a `CreateRole` node at
        /// the current heartbeat.
        /// </summary>
        public void AddCreateNode(FightEntity hero, bool inQueue)
        {
            FightNodeCreateRole node = FightNode.Create((int)FightNodeType.CreateRole, FetchHeartBeat()) as FightNodeCreateRole;
            node.initPos[0] = hero.pos[0];
            node.initPos[1] = hero.pos[1];
            node.initPos[2] = hero.pos[2];

            node.roleId = hero.runtimeId;
            node.bIsHero = hero.bIsHero;
            node.roleType = hero.visualType;
            node.hp = hero.hp;
            node.mp = hero.mp;
            node.maxHp = hero.GetMaxHp();
            node.maxMp = hero.GetMaxMp();
            node.speed = hero.actInterval;

            node.bIsLeader = hero.bLeader;

            node.dir = hero.GetFaceDir();
            node.iniActTime = hero.initActTime;
            node.ownerSerial = hero.owner_serial;

            node.bIsAttacker = hero.bIsAttacker;
            node.hurtHp = hero.hurtHp;

            // The heartbeat is read before this increment. As a result, creations queued with
            // `inQueue` land one heartbeat apart, at 0, 1, 2 and so on, and later nodes come after
            // them.
            if(inQueue)
                heartbeatMoveCount++;

            AddNode(node);
        }

        /// <summary>
        /// Places attacking heroes around the start waypoint at step 0, or around the previous
        /// step's monster point later on. The facing from that point to the next waypoint chooses a
        /// starting offset index.
        /// </summary>
        private Vector3 GetAttackerHeroCreatePos(int total, int curIndex)
        {
            Vector3 monsterPos = Vector3.zero;
            Vector3 monsterNextPos = Vector3.zero;

            if (fightStep == 0)
            {
                // If a waypoint is missing, the position keeps its `Vector3.zero` value.
                myFightRoad.GetPositionByIndex(stagedata.startPoint, ref monsterPos);
                myFightRoad.GetPositionByIndex(stagedata.startPoint + 1, ref monsterNextPos);
            }
            else
            {
                myFightRoad.GetPositionByIndex(stagedata.monsterPoint[fightStep - 1], ref monsterPos);
                myFightRoad.GetPositionByIndex(stagedata.monsterPoint[fightStep - 1] + 1, ref monsterNextPos);
            }

            int monsterDir = StaticData.CalcDir(monsterPos, monsterNextPos);

            int heroDir;
            if (monsterDir == 0x01)
            {
                heroDir = 0x01;
            }
            else if (monsterDir == 0x03)
            {
                heroDir = 0x08;
            }
            else if (monsterDir == 0x05)
            {
                heroDir = 0x06;
            }
            else
            {
                heroDir = 0x03;
            }

            // Creation index 1, the leader, stands on the point itself. The others take offsets
            // from `pveEnterPoint`, stepping two entries at a time when there are five heroes and
            // one otherwise. For example, with `heroDir` 1, five heroes and index 3, the index is
            // (1 + 2) modulo the table length.
            if (curIndex == 1)
            {
                return monsterPos;
            }
            else
            {
                int posIdx;
                if (total == 5)
                {
                    posIdx = (heroDir + (curIndex - 2) * 2) % StaticData.pveEnterPoint.Length;
                    return monsterPos + StaticData.pveEnterPoint[posIdx];
                }
                else
                {
                    posIdx = (heroDir + (curIndex - 2)) % StaticData.pveEnterPoint.Length;
                    return monsterPos + StaticData.pveEnterPoint[posIdx];
                }
            }
        }

        /// <summary>
        /// The attacker counts are only added to during creation and are not reset. The defender
        /// counts are reset per step in PVE. `GetFightPos` and the ranged layouts read these counts
        /// as group sizes.
        /// </summary>
        public int meleeAtkHeroCount = 0;
        public int rangeAtkHeroCount = 0;
        public int meleeDefHeroCount = 0;
        public int rangeDefHeroCount = 0;


        /// <summary>
        /// Creates up to the map's hero limit from the sorted team. `createdCount` starts at 1, so
        /// the limit L allows creations 1 through L, and the first one becomes the leader.
        /// </summary>
        private void CreatePVEAttackHeroes(UserData ud, int stageId, bool checkFarState)
        {
            if (!StageInfo.table.ContainsKey(stageId))
                return;

            int mapHeroLimit = MapInfo.GetMapHeroLimit(stagedata.mapId);
            int attackTeamIdx = MapInfo.GetMapAttackTeamIdx(stagedata.mapId);

            HeroData[] heroInTeam = CalFightOrder(ud, attackTeamIdx, false);

            int heroIdx = 0;
            int createdCount = 1;
            while (heroIdx < 15 && createdCount < mapHeroLimit + 1)
            {
                if (heroInTeam[heroIdx] != null)
                {
                    // In a FAR fight, heroes with a `far_state` of 0 are skipped. The heroes that
                    // are created take their HP rate and starting mana from their saved far state
                    // before their fight data is reset.
                    if (checkFarState)
                    {
                        if (heroInTeam[heroIdx].far_state == 0)
                        {
                            heroIdx++;
                            continue;
                        }
                    }

                    FightEntity act = new FightEntity(fc);
                    act.runtimeId = ++runtimeId;
                    if (createdCount == 1)
                    {
                        act.bLeader = true;
                    }

                    act.bIsAttacker = true;
                    // The hero keeps its team slot number (`heroIdx` + 1), while its spawn point
                    // follows the creation order.
                    act.CreateHero(heroInTeam[heroIdx], heroIdx + 1, GetAttackerHeroCreatePos(mapHeroLimit, createdCount), player.serial);
                    if (heroInTeam[heroIdx].info.fightPosIndex == 0)
                        meleeAtkHeroCount++;
                    else
                        rangeAtkHeroCount++;

                    if (checkFarState)
                    {
                        act.hpMaxRate = heroInTeam[heroIdx].far_state;
                        act.mpInit = heroInTeam[heroIdx].far_mana;
                        act.ResetFightData(true, true);
                    }

                    attackers[act.runtimeId] = act;
                    AddCreateNode(act, true);
                    createdCount++;
                }

                heroIdx++;
            }
        }


        /// <summary>
        /// Creates every step's monsters up front, up to three per step. A zero id and ids missing
        /// from `MonsterInfo` are skipped. Each monster is queued at the current heartbeat without
        /// advancing it.
        /// </summary>
        private void CreatePVEMonsters(int stageId)
        {
            if(StageInfo.table.ContainsKey(stageId))
            {
                MonsterInfo monster;
                for(byte stepIdx = 0; stepIdx < totalStep; stepIdx++)   
                {
                    for(int i = 0; i < 3; i++)
                    {
                        int monsterId = stagedata.monsterId[stepIdx, i];
                        if (monsterId == 0)
                            continue;

                        if(MonsterInfo.table.ContainsKey(monsterId))
                        {
                            FightEntity act = new FightEntity(fc);
                            monster = MonsterInfo.table[monsterId];

                            // Slot i maps to position index i*5+1, giving 1, 6 and 11, and the
                            // `MonsterInfo` position helpers resolve those to a sub-team and an
                            // index.
                            Vector3 pos = GetFightPos(stepIdx, false, (i*5)+1);

                            if (monster.idleMove == true)
                            {
                                // Monsters with `idleMove` get an offset from `myRandom` that is
                                // shifted down by 50 to center it on zero, so `FetchRandomValue`
                                // is consumed once per axis.
                                int deltaX = FetchRandomValue(0, 100) - 50;
                                int deltaY = FetchRandomValue(0, 100) - 50;
                                pos.x += deltaX;
                                pos.y += deltaY;
                            }
                            FightEvent.CheckMonsterInitPos(stageId, stepIdx, monsterId, ref pos);
                            act.CreateMonster(monster, i,pos);

                            act.runtimeId = ++runtimeId;
                            stepDefenders[stepIdx][act.runtimeId] = act;
                            AddCreateNode(act, false);
                        }
                    }

                }
            }
            else
            {
                System.Console.WriteLine("CreateMonster Invalid mapid {0}", stageId);
            }
        }


        /// <summary>
        /// Reads only the seed and the fight type back through `Restore`. Any exception is logged
        /// and reported as false.
        /// </summary>
        public bool LoadFightFromFile(string fileName)
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Open);
                BinaryReader br = new BinaryReader(fs);
                Restore(br);
                br.Close();
                fs.Close();
                return true;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("LoadFightToFile {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the seed and type through `Pack`, replacing any existing file. Any exception is
        /// logged and reported as false.
        /// </summary>
        public bool SaveFightToFile(string fileName)
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                Pack(bw);
                bw.Close();
                fs.Close();
                return true;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("SaveFightToFile {0}", e.Message);
                return false;
            }
        }

        //站地位置上一步跑地
        public void CalStandMethod(int step)
        {
            // Picks the stand method from the direction of travel between the waypoint before the
            // step's monster point and the monster point itself. For example, going from (0,0) to
            // (10,10) gives `STAND_RIGHT`. If either waypoint is missing, both `standMethod` and
            // `currentCenterPos` keep their previous values.
            int stopIndex;
            Vector3 lastPos = new Vector3();
            int monsterPoint = stagedata.monsterPoint[step];


            stopIndex = monsterPoint - 1;
            if (!myFightRoad.GetPositionByIndex(stopIndex, ref lastPos))
                return;

            Vector3 currentPos = new Vector3();
            if (!myFightRoad.GetPositionByIndex(monsterPoint, ref currentPos))
                return;

            currentCenterPos = currentPos;
            if (lastPos.x < currentPos.x)
            {
                if (lastPos.y < currentPos.y)
                {
                    standMethod = (int)mmo.STAND_METHOD.STAND_RIGHT;
                }
                else
                {
                    standMethod = (int)mmo.STAND_METHOD.STAND_BESIDE;
                }
            }
            else
            {
                if (lastPos.y < currentPos.y)
                {
                    standMethod = (int)mmo.STAND_METHOD.STAND_BEHIND;
                }
                else
                {
                    standMethod = (int)mmo.STAND_METHOD.STAND_LEFT;
                }
            }
        }

        /// <summary>
        /// In this method `currentPos` is the waypoint before the monster point and `lastPos` is
        /// the monster point. Every position is measured from `lastPos`.
        /// </summary>
        public Vector3 CalPVEFightPos(int step, bool bIsAttacker, int teamIndex, int idxInTeam)
        {
            float monsterEnterAngle = 0;

            Vector3 currentPos = new Vector3();
            if(!myFightRoad.GetPositionByIndex(stagedata.monsterPoint[step] - 1, ref currentPos))
                return Vector3.zero;

            Vector3 lastPos = new Vector3();
            if(!myFightRoad.GetPositionByIndex(stagedata.monsterPoint[step], ref lastPos))
                return Vector3.zero;

            float distance = StaticData.meleeDistance;
            float rangedistance = StaticData.rangeDistance;
            // `dir` is the angle of the vector from the monster point back toward the previous
            // waypoint. A difference in x of 0 gives pi/2 whatever the sign of y, and a negative x
            // adds pi. For example, a difference of (-10, 0) gives atan(0) + pi = pi.
            Vector3 differ = currentPos - lastPos;
            float dir;
            if (differ.x == 0)
            {
                dir = (float)(Math.PI / 2);
            }
            else if (differ.x > 0)
            {
                dir = (float)Math.Atan(differ.y / differ.x);

            }
            else
            {
                dir = (float)Math.Atan(differ.y / differ.x) + (float)Math.PI;

            }
            if (type == FightType.WORLDBOSS)
            {
                monsterEnterAngle = 0;
                rangedistance = 250f;
            }
            else
            {
                // Outside world-boss fights the ranged arc and the monster offsets are rotated to
                // `dir` minus 135 degrees. World-boss fights use absolute angles with a 250 range
                // radius.
                monsterEnterAngle = dir - (float)(135 / 180.0 * Math.PI);
            }

            if (bIsAttacker)
            {
                if (teamIndex == 1)     //melee
                {
                    float anglenear;
                    if (type == FightType.WORLDBOSS)
                    {
                        anglenear = (float)(45 / 180.0 * Math.PI);
                    }
                    else
                    {
                        anglenear = (float)(75 / 180.0 * Math.PI);
                    }
                    float[] dirs = new float[2] { dir + anglenear, dir - anglenear };

                    // For world-boss fights, a flank angle falling between 0 and pi is replaced by
                    // twice the offset on the other side of `dir`.
                    if (type == FightType.WORLDBOSS)
                    {
                        if (dirs[0] >= 0 && dirs[0] <= Math.PI)
                        {
                            dirs[0] = dir - anglenear * 2;
                        }
                        if (dirs[1] > 0 && dirs[1] <= Math.PI)
                        {
                            dirs[1] = dir + anglenear * 2;
                        }
                    }

                    // Melee slot 1 moves from the monster point toward the previous waypoint by
                    // the melee distance. Slots 2 and 3 stand on the two flank angles at that
                    // distance. Any later slot uses a negative distance, which moves it away from
                    // the previous waypoint.
                    if (idxInTeam == 1)
                        return Vector3.MoveTowards(lastPos, currentPos, distance);
                    else if (idxInTeam == 2)
                        return lastPos + new Vector3((float)(distance * Math.Cos(dirs[0])), (float)(distance * Math.Sin(dirs[0])), 0);
                    else if (idxInTeam == 3)
                        return lastPos + new Vector3((float)(distance * Math.Cos(dirs[1])), (float)(distance * Math.Sin(dirs[1])), 0);
                    else
                        return Vector3.MoveTowards(lastPos, currentPos, -distance);
                }
                else
                {
                    // The ranged layout depends on how many ranged attackers there are. A count
                    // not listed in the table leaves both angles at 0, which puts every ranged
                    // hero at the same angle.
                    int startAngle = 0, deltaAngle = 0;
                    if (type == FightType.WORLDBOSS)
                    {
                        switch (rangeAtkHeroCount)
                        {
                            case 1:
                                startAngle = -90;
                                deltaAngle = 0;
                                break;
                            case 2:
                                startAngle = -60;
                                deltaAngle = -60;
                                break;
                            case 3:
                                startAngle = -45;
                                deltaAngle = -45;
                                break;
                            case 4:
                                startAngle = -30;
                                deltaAngle = -40;
                                break;
                            case 5:
                                startAngle = -30;
                                deltaAngle = -30;
                                break;
                            case 6:
                                startAngle = -15;
                                deltaAngle = -30;
                                break;
                            case 7:
                                startAngle = -30;
                                deltaAngle = -20;
                                break;
                            case 8:
                                startAngle = -20;
                                deltaAngle = -20;
                                break;
                            case 9:
                                startAngle = -30;
                                deltaAngle = -15;
                                break;
                            case 10:
                                startAngle = -18;
                                deltaAngle = -16;
                                break;
                        }
                    }
                    else
                    { 
                        switch (rangeAtkHeroCount)
                    {
                        case 1:
                            startAngle = 135;
                            deltaAngle = 0;
                            break;
                        case 2:
                            startAngle = 120;
                            deltaAngle = 30;
                            break;
                        case 3:
                            startAngle = 110;
                            deltaAngle = 25;
                            break;
                        case 4:
                            startAngle = 105;
                            deltaAngle = 20;
                            break;
                        case 5:
                            startAngle = 95;
                            deltaAngle = 20;
                            break;
                    }
                    }
                    // Hero k stands at the start angle plus (k-1) times the step. For example, in
                    // a normal fight with three ranged heroes, hero 2 is at 110 + 25 = 135
                    // degrees. Adding the entry angle of `dir` minus 135 degrees lands it exactly
                    // along `dir`.
                    float posAngle = ((startAngle + deltaAngle * (idxInTeam - 1)) / 180.0f) * (float)Math.PI + monsterEnterAngle;
                    Vector3 v = new Vector3(rangedistance * (float)Math.Cos(posAngle), rangedistance * (float)Math.Sin(posAngle), 0);
                    
                    // Dividing y by 1.4 flattens the circle vertically. The same factor is used
                    // for monsters below and in `CalLadderFightPos`.
                    return lastPos + new Vector3(v.x, v.y / 1.4f, v.z);
                }
            }
            else
            {
                // Monster sub-team 1 stands on the monster point. Sub-team 2 stands 180 units away
                // at -90 degrees plus the entry angle, and any other sub-team at the entry angle
                // itself.
                rangedistance = 180f;
                Vector3 v;
                if(teamIndex == 1)
                {
                    v = Vector3.zero;
                }
                else if (teamIndex == 2)
                {
                    float posAngle = -((float)(Math.PI / 2)) + monsterEnterAngle;
                    v = new Vector3(rangedistance * (float)Math.Cos(posAngle), rangedistance * (float)Math.Sin(posAngle), 0);
                }
                else
                {
                    float posAngle = monsterEnterAngle;
                    v = new Vector3(rangedistance * (float)Math.Cos(posAngle), rangedistance * (float)Math.Sin(posAngle), 0);
                }
                return lastPos + new Vector3(v.x, v.y / 1.4f, v.z);
            }
        }


        /// <summary>
        /// Starts from a grid cell in `robFightPoint`, which is indexed by 1-based team and slot,
        /// then shifts the group diagonally along (1,-1) by `gridShift` cells. The result is
        /// mirrored for defenders and scaled from grid units to pixels.
        /// </summary>
        public static Vector3 CalRobFightPos(bool bIsAttacker, int teamIndex, int idxInTeam, int checkCount, int pixelPerGrid)
        {
            int maxHeroCount = 5;
            float delta = 1.0f;
            Vector3 v = StaticData.robFightPoint[teamIndex - 1][idxInTeam - 1];
            Vector3 center = Vector3.zero;
            int remainder = checkCount % maxHeroCount;
            int gridShift = 0;

            // Melee groups shift by one cell only when there are exactly two melee heroes.
            if (teamIndex == 1)
            {
                if (checkCount == 2)
                {
                    gridShift = 1;
                }
            }
            else
            {
                // Ranged slots beyond five form a second row, shifted by (5 - count % 5) % 5. For
                // example, a count of 7 gives 3, and a count of 10 gives 0. The first row shifts
                // by 5 - count when the count is below five, so a count of 3 gives 2.
                if (idxInTeam > maxHeroCount)
                {
                    gridShift = (maxHeroCount - remainder)%maxHeroCount;
                }
                else
                {
                    if (checkCount < maxHeroCount)
                    {
                        gridShift = maxHeroCount - checkCount;
                    }
                }
            }
            center = new Vector3(delta * gridShift, -delta*gridShift, 0);

            v += center;

            if (bIsAttacker)
            {
                // Attackers halve y. Defenders swap and negate the axes, (x, y) becoming (-y,
                // -x/2). The final offset of -0.5 puts the point at the cell's center before the
                // pixel scale is applied.
                v = new Vector3(v.x, v.y/2, v.z);
            }
            else
            {
                v = new Vector3(-v.y, -v.x/2, v.z);
            }

            return (v + new Vector3(-0.5f, -0.5f, 0)) * pixelPerGrid;
        }


        /// <summary>
        /// Melee heroes use three fixed offsets with S = 25: (-25,-25), (-75,25) and (25,-75).
        /// Slots past 3 share the third offset, and a pair of melee heroes is shifted by (S,-S).
        /// </summary>
        public static Vector3 CalLadderFightPos(bool bIsAttacker, int teamIndex, int idxInTeam, int checkCount)
        {
            Vector3 v;
            float distance = 180f;
            int startAngle = 0, deltaAngle = 0;

            if (teamIndex == 1)
            {
                Vector3 refPos1, refPos2, refPos3;
                float S = 25f;
                refPos1 = new Vector3(-S, -S, 0);
                refPos2 = refPos1 + new Vector3(-2 * S, 2 * S, 0);
                refPos3 = refPos1 + new Vector3(2 * S, -2 * S, 0);
                Vector3 delta = Vector3.zero;
                if (checkCount == 2)
                {
                    delta = new Vector3(S, -S, 0);
                }
                if (idxInTeam > 3)
                {
                    idxInTeam = 3;
                } 
                Vector3[] refPos = { refPos1, refPos2, refPos3 };
                v = refPos[idxInTeam - 1] + delta;
            }   
            else
            {
                // Ranged heroes sit on a 180-unit arc whose start and step depend on the count.
                // For example, two heroes stand at 210 and 240 degrees. A count outside 1 to 5
                // leaves every angle at 0.
                switch (checkCount)
                {
                    case 1: startAngle = 225; deltaAngle = 0; break;
                    case 2: startAngle = 210; deltaAngle = 30; break;
                    case 3: startAngle = 200; deltaAngle = 25; break;
                    case 4: startAngle = 195; deltaAngle = 20; break;
                    case 5: startAngle = 185; deltaAngle = 20; break;
               }
                float posAngle = ((startAngle + deltaAngle * (idxInTeam - 1)) / 180.0f) * (float)Math.PI;
                v = new Vector3(distance * (float)Math.Cos(posAngle), distance * (float)Math.Sin(posAngle), 0);
            }
            // Defenders are mirrored by swapping and negating the axes, and the position is then
            // placed around `RobFightPosition`.
            if (!bIsAttacker)
            {
                v = new Vector3(-v.y, -v.x, 0);
            }
            return StaticData.RobFightPosition + new Vector3(v.x, v.y / 1.4f, v.z);

        }





        /// <summary>
        /// `totalIndex` is the 1-based position in the team. PVE fights need the step's monster
        /// point to exist and return the origin if it does not. Rob and show fights, and ladder and
        /// real-time PvP fights, use the current melee and range counts as group sizes, so those
        /// counts must be filled before this is called. Other fight types get the origin.
        /// </summary>
        public Vector3 GetFightPos(byte step, bool bIsAttacker, int totalIndex)
        {
            Vector3 v = new Vector3();

            if (StaticData.IsPVEFight(type))
            {
                if(!myFightRoad.GetPositionByIndex(stagedata.monsterPoint[step], ref v))
                {
                    System.Console.WriteLine("Cannot Find Fight Pos map:{0}, step{1}",stagedata.stageId, step);
                    return new Vector3(0.0f, 0.0f, 0.0f);
                }else{
                    int teamIndex;
                    int indexInTeam;

                    if (bIsAttacker)
                    {
                        teamIndex = UserData.GetSubTeamByPosition(totalIndex);
                        indexInTeam = UserData.GetIndexInSubTeamByPosition(totalIndex);
                    }
                    else
                    {
                        teamIndex = MonsterInfo.GetSubTeamByPosition(totalIndex);
                        indexInTeam = MonsterInfo.GetIndexInSubTeamByPosition(totalIndex);
                    }

                    return CalPVEFightPos(step, bIsAttacker, teamIndex, indexInTeam);
                }
            }
            else if (type == FightType.ROB || type == FightType.SHOW)
            {

                int teamIndex;
                int indexInTeam;

                int total;

                teamIndex = UserData.GetSubTeamByPosition(totalIndex);
                indexInTeam = UserData.GetIndexInSubTeamByPosition(totalIndex);

                if (bIsAttacker)
                {
                    if (teamIndex == 1)
                        total = meleeAtkHeroCount;
                    else
                        total = rangeAtkHeroCount;
                }
                else
                {
                    if (teamIndex == 1)
                        total = meleeDefHeroCount;
                    else
                        total = rangeDefHeroCount;
                }

                Vector3 pos = CalRobFightPos(bIsAttacker, teamIndex, indexInTeam, total, StaticData.robFightPixel);
                return pos;
            }
            else if (type == FightType.LADDER || type == FightType.RTPVP)
            {
                int teamIndex;
                int indexInTeam;

                int total;


                teamIndex = UserData.GetSubTeamByPosition(totalIndex);
                indexInTeam = UserData.GetIndexInSubTeamByPosition(totalIndex);

                if (bIsAttacker)
                {
                    if (teamIndex == 1)
                        total = meleeAtkHeroCount;
                    else
                        total = rangeAtkHeroCount;
                }
                else
                {
                    if (teamIndex == 1)
                        total = meleeDefHeroCount;
                    else
                        total = rangeDefHeroCount;
                }

                return CalLadderFightPos(bIsAttacker, teamIndex, indexInTeam, total);
            }
            else
                return new Vector3(0, 0, 0);
        }


        /// <summary>
        /// Moves `self`'s stand position by the distance the target has travelled since
        /// `lastTargetEntityPosition` was recorded. For example, a target at (30,0) with a recorded
        /// (10,0) and a stand position of (5,5) gives (25,5).
        /// </summary>
        public Vector3 GetLadderChasePos(FightEntity self, FightEntity target)
        {
            Vector3 v = target.standPostion - self.lastTargetEntityPosition + self.standPostion;
            return v;                 
        }

        static int NodePackVersion = 1;

        /// <summary>
        /// Writes two int32 values, seed then type, in the same order `Restore` reads them.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            bw.Write(randomSeed);
            bw.Write((int)type);
        }

        public void Restore(BinaryReader br)
        {
            randomSeed = br.ReadInt32();
            type = (FightType)br.ReadInt32();
        }

        /// <summary>
        /// The layout is the seed, the type, `multiGold`, both guild skill ids, the number of drop
        /// lists, then each key with its list count and units, then the three interactive slots.
        /// `RestoreWithDrop` reads in exactly this order.
        /// </summary>
        public void PackWithDrop(BinaryWriter bw)
        {
            bw.Write(randomSeed);
            bw.Write((int)type);

            bw.Write(multiGold);
            bw.Write(atkGuildSkillId);
            bw.Write(defGuildSkillId);

            bw.Write(dropItemData.Count);
            foreach (int key in dropItemData.Keys)
            {
                bw.Write(key);
                bw.Write(dropItemData[key].Count);
                foreach (PVEDropUnit drop in dropItemData[key])
                {
                    drop.Pack(bw);
                }
            }

            for (int i = 0; i < 3; i++)
            {
                interactSkillID[i].PackTo(bw);
            }
        }

        public void RestoreWithDrop(BinaryReader br)
        {
            randomSeed = br.ReadInt32();
            type = (FightType)br.ReadInt32();

            multiGold = br.ReadInt32();
            atkGuildSkillId = br.ReadInt32();
            defGuildSkillId = br.ReadInt32();

            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int monsterId = br.ReadInt32();

                // `Dictionary.Add` throws on a key that is already present, so restoring expects
                // `dropItemData` not to hold these ids yet.
                dropItemData.Add(monsterId, new List<PVEDropUnit>());
                int len = br.ReadInt32();
                for (int j = 0; j < len; j++)
                {
                    PVEDropUnit drop = new PVEDropUnit();
                    drop.Restore(br);
                    dropItemData[monsterId].Add(drop);
                }
            }

            for (int i = 0; i < 3; i++)
            {
                // Restores into the `ItemData` objects created by the constructor rather than
                // replacing them.
                interactSkillID[i].RestoreFrom(br);
            }
        }

        /// <summary>
        /// Writes the version, the count, and then each node in queue order, which is already
        /// sorted by time.
        /// </summary>
        public void PackNodes(BinaryWriter bw)
        {
            bw.Write(NodePackVersion);
            bw.Write(nodeQueue.Count);
            foreach (FightNode node in nodeQueue)
            {
                node.PrepareForPack(bw);
                node.Pack(bw);
            }
        }

        /// <summary>
        /// On a version mismatch nothing is restored. Each node is expected to start with an int32
        /// type id that `FightNode.CreateById` resolves. An unknown id is logged and that node is
        /// not added.
        /// </summary>
        public void RestoreNodes(BinaryReader br)
        {
            int nodePackVersion = br.ReadInt32();
            if (nodePackVersion != NodePackVersion)
            {
                return;
            }

            int nodeCount = br.ReadInt32();
            for (int i = 0; i < nodeCount; i++)
            {
                int type = br.ReadInt32();
                FightNode node = FightNode.CreateById(type);
                if (null == node)
                {
                    System.Console.WriteLine("Unregister fightnode[{0}].",type);
                }
                else
                {
                    node.PrepareForRestore(br);
                    node.Restore(br);
                    // Nodes are appended as read rather than placed through `AddNode`, so the
                    // saved order becomes the queue order.
                    nodeQueue.Add(node);                
                }
            }
        }


        /// <summary>
        /// Real-time PvP needs no stage or road. It is a single step with automatic casting off.
        /// </summary>
        public void InitRTPVPFight(UserData atk, UserData def)
        {
            type = FightType.RTPVP;
            standMethod = StaticData.ladderStandMethod;
            myRandom = new MyRandom(randomSeed);
            player = atk;
            pvpDefender = def;

            bAutoCast = false;

            totalStep = 1;

            fc = new FightCalc(this);
        }


        /// <summary>
        /// A single-step fight on the home road with automatic casting on. The defender is a second
        /// player.
        /// </summary>
        public void InitRobFight(UserData self, UserData other)
        {
            type = FightType.ROB;
            standMethod = StaticData.robStandMethod;
            myRandom = new MyRandom(randomSeed);
            player = self;
            pvpDefender = other;

            bAutoCast = true;

            totalStep = 1;

            myFightRoad = StaticData.homeRoad;

            fc = new FightCalc(this);
        }



        public void CreateRobHeros()
        {
            CreatePvpHeroes(1, StaticData.robDefTeamIndex, 10);
        }

        /// <summary>
        /// Counts melee and range heroes for both sides first, up to `limit` per side, because
        /// `GetFightPos` reads those counts to lay out each group. It then creates the entities.
        /// The counters are added to here, not reset.
        /// </summary>
        public void CreatePvpHeroes(int teamIndexAtk, int teamIndexDef, int limit)
        {
            HeroData[] heroInTeam = CalFightOrder(player, teamIndexAtk, false);
            HeroData[] heroInTeamDef = CalFightOrder(pvpDefender, teamIndexDef, false);
            int heroIdx = 0;
            int createdCount = 0;

            for (heroIdx = 0, createdCount = 0; heroIdx < 15 && createdCount < limit; heroIdx++)
            {
                if (heroInTeam[heroIdx] != null)
                {
                    if (heroInTeam[heroIdx].info.fightPosIndex == 0)
                        meleeAtkHeroCount++;
                    else
                        rangeAtkHeroCount++;
                    createdCount++;
                }
            }
            for (heroIdx = 0, createdCount = 0; heroIdx < 15 && createdCount < limit; heroIdx++)
            {
                if (heroInTeamDef[heroIdx] != null)
                {
                    if (heroInTeamDef[heroIdx].info.fightPosIndex == 0)
                        meleeDefHeroCount++;
                    else
                        rangeDefHeroCount++;
                    createdCount++;
                }
            }



            Vector3 delta;

            // Rob and show fights use an entry offset built from the rob constants, and other
            // fights use the ladder offset. Attackers subtract it and defenders add it, pushing
            // the sides apart in opposite directions.
            if (type == FightType.ROB || type == FightType.SHOW)
            {
                delta = - StaticData.robEnterDelta * StaticData.robEnterPixel;
            }
            else
                delta = StaticData.ladderFightDelta;

            for (heroIdx = 0, createdCount = 0; heroIdx < 15 && createdCount < limit; heroIdx++)
            {
                if (heroInTeam[heroIdx] != null)
                {
                    FightEntity act = new FightEntity(fc);
                    Vector3 pos;
                    act.runtimeId = ++runtimeId;
                    pos = GetFightPos(0, true, heroIdx + 1) - delta;
                    act.bIsAttacker = true;
                    act.CreateHero(heroInTeam[heroIdx], heroIdx + 1, pos, player.serial);
                    attackers[act.runtimeId] = act;
                    createdCount++;
                    AddCreateNode(act, false);
                }
            }

            for (heroIdx = 0, createdCount = 0; heroIdx < 15 && createdCount < limit; heroIdx++)
            {
                if (heroInTeamDef[heroIdx] != null)
                {
                    FightEntity act = new FightEntity(fc);
                    Vector3 pos;
                    act.runtimeId = ++runtimeId;
                    pos = GetFightPos(0, false, heroIdx + 1) + delta;
                    act.bIsAttacker = false;
                    act.CreateHero(heroInTeamDef[heroIdx], heroIdx + 1, pos, pvpDefender.serial);
                    // Defender heroes all go into step 0, which is the only step these modes
                    // fight.
                    stepDefenders[0][act.runtimeId] = act;
                    createdCount++;
                    AddCreateNode(act, false);
                }
            }
        }


        public void InitLadderFight(UserData self, UserData other)
        {
            type = FightType.LADDER;
            standMethod = StaticData.ladderStandMethod;
            myRandom = new MyRandom(randomSeed);
            player = self;
            pvpDefender = other;

            totalStep = 1;

            bAutoCast = true;

            fc = new FightCalc(this);
        }

        public void CreateLadderHeros()
        {
            CreatePvpHeroes(0, StaticData.ladderDefTeamIndex, StaticData.ladderFightMemberCount);
        }

        //初始化主动技能
        private void InitLegionSkill()
        {
            // An empty slot is skipped. A slot with a count becomes the drop-item skill, and its
            // `drop` points at that same `ItemData`.
            for (int i = 0; i < 3; i++)
            {
                int skillID = interactSkillID[i].itemId;
                if (skillID == 0)
                {
                    continue;
                }

                if (interactSkillID[i].count != 0)
                {
                    skillID = (int)LegionSkillType.SPIRIT_DROP_ITEM;
                }

                LegionSkill ls = LegionSkill.CreateByID(skillID);
                if (interactSkillID[i].count != 0)
                {
                    LegionSkillSprite_DropItem ls2 = ls as LegionSkillSprite_DropItem;
                    ls2.drop = interactSkillID[i];
                }

                if (ls != null)
                {
                    ls.InitInterAct(player, skillID, this, true);
                    interActSkills[i]= ls;
                }
            }

            // The legion skills the player has chosen, keyed by type as UserCastLegionSkill takes them.
            foreach (int type in player.legionSkillUsed)
            {
                LegionSkill ls = LegionSkill.CreateByID(type);
                if (ls == null || LegionSkill.GetLegionSkillID(player, type) == 0)
                    continue;
                ls.Init(player, type, this, true);
                legionSkills[type] = ls;
            }
        }

        /// <summary>
        /// Fills all three interactive slots. Slot 0 gets a fixed item for a level-1 player on
        /// stage 2002, and every other case takes a stage event. Any slot already set is replaced.
        /// </summary>
        public void RandomInterActSkill(int stageId, UserData player)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == 0 && player.level == 1 && stageId == 2002)
                {
                    ItemData data = new ItemData();
                    data.itemId = 50001;
                    data.count = 200;
                    interactSkillID[i] = data;
                }
                else
                {
                    interactSkillID[i] = StageEventInfo.GetStageEvent();
                }
            }
        }


        /// <summary>
        /// Sets `totalStep` and a fixed stand method before the stage check, so a failed lookup
        /// still leaves those set while `fc` is not created.
        /// </summary>
        public void InitFarFight(int stageId, UserData ud)
        {
            type = FightType.FAR;
            myRandom = new MyRandom(randomSeed);
            player = ud;
            totalStep = 1;
            standMethod =(int)mmo.STAND_METHOD.STAND_RIGHT;
 
            if (!StageInfo.table.ContainsKey(stageId))
            {
                System.Console.WriteLine("InitFarFight fail, stage not exsit {0}", stageId);
                return;
            }
            stagedata = StageInfo.table[stageId];

            if (!MapInfo.table.ContainsKey(stagedata.mapId))
            {
                System.Console.WriteLine("InitFarFight fail, map not exsit {0}", stagedata.mapId);
                return;
            }
            mapInfo = MapInfo.table[stagedata.mapId];

            myFightRoad = mapInfo.myMapRoad;
            curMovePoint = stagedata.startPoint;

            InitLegionSkill();

            fc = new FightCalc(this);
        }

        /// <summary>
        /// Creates only the slots whose saved `monsterHp` is nonzero. They all appear at one fixed
        /// birth point, and each takes its saved value as `hpMaxRate` before its fight data is
        /// reset.
        /// </summary>
        private void CreateFarMonsters(UserData player, int stageId)
        {
            if (StageInfo.table.ContainsKey(stageId))
            {
                MonsterInfo monster;
                for(byte stepIdx = 0; stepIdx < totalStep; stepIdx++) 
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (player.farData.monsterHp[i] == 0)
                            continue;

                        int monsterId = player.farData.monsterIds[player.farData.curStageId, i];
                        if(MonsterInfo.table.ContainsKey(monsterId))
                        {
                            FightEntity act = new FightEntity(fc);
                            monster = MonsterInfo.table[monsterId];
                            Vector3 pos = StaticData.farMonsterBornPos;
                            act.CreateMonster(monster, i, pos);
                            
                            act.runtimeId = ++runtimeId;

                            act.hpMaxRate = player.farData.monsterHp[i];
                            act.ResetFightData(true, true);

                            stepDefenders[stepIdx][act.runtimeId] = act;
                            AddCreateNode(act, false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// `fightStep` is forced to 0 before the road point is chosen, so the fight starts at the
        /// stage start point. The calculator's `dynamicStep` is set to match.
        /// </summary>
        public void InitGuildPveFight(int stageId, UserData ud, byte stageStep, int[] hps)
        {
            type = FightType.GUILD;
            myRandom = new MyRandom(randomSeed);
            player = ud;
            fightStep = 0;
            guildHP = hps;

            if (!StageInfo.table.ContainsKey(stageId))
            {
                System.Console.WriteLine("InitGuildPveFight fail, stage not exsit {0}", stageId);
                return;
            }
            stagedata = StageInfo.table[stageId];

            if (!MapInfo.table.ContainsKey(stagedata.mapId))
            {
                System.Console.WriteLine("InitGuildPveFight fail, map not exsit {0}", stagedata.mapId);
                return;
            }
            mapInfo = MapInfo.table[stagedata.mapId];

            totalStep = 1;

            myFightRoad = mapInfo.myMapRoad;
            if(fightStep == 0)
                curMovePoint = stagedata.startPoint;
            else
                curMovePoint = stagedata.monsterPoint[fightStep-1];

            InitLegionSkill();

            fc = new FightCalc(this);
            fc.dynamicStep = fightStep;
        }

        /// <summary>
        /// On the current step, a slot whose `guildHP` entry is 0 is not created, and the living
        /// slots take their `guildHP` value as `hpMaxRate`. Monsters on later steps use 10000.
        /// `guildHP` needs at least three entries.
        /// </summary>
        private void CreateGuildPVEMonsters()
        {
            for (byte stepIdx = fightStep; stepIdx < totalStep; stepIdx++)
            {
                for (int i = 0; i < 3; i++)
                {
                    int monsterId = stagedata.monsterId[stepIdx, i];
                    if(!MonsterInfo.table.ContainsKey(monsterId))
                    {
                        continue;
                    }

                    if(stepIdx == fightStep && guildHP[i] == 0) //dead
                    {
                        continue;
                    }

                    FightEntity act = new FightEntity(fc);
                    MonsterInfo monster = MonsterInfo.table[monsterId];
                    Vector3 pos = GetFightPos(stepIdx, false, (i * 5) + 1);
                    if (monster.idleMove == true)
                    {
                        int deltaX = FetchRandomValue(0, 100) - 50;
                        int deltaY = FetchRandomValue(0, 100) - 50;
                        pos.x += deltaX;
                        pos.y += deltaY;
                    }
                    act.CreateMonster(monster, i, pos);

                    act.runtimeId = ++runtimeId;

                    if (stepIdx == fightStep)
                    {
                        act.hpMaxRate = guildHP[i];
                    }
                    else
                    {
                        act.hpMaxRate = 10000;
                    }
                    act.ResetFightData(true, true);
                    

                    stepDefenders[stepIdx][act.runtimeId] = act;
                    AddCreateNode(act, false);
                }
            }
        }



        /// <summary>
        /// Hero and monster sources share one dictionary per side, so monster ids are moved up by
        /// 1000000 to keep them apart. For example, monster source 5 is stored as 1000005.
        /// </summary>
        public void OnDamage(bool attacker, int value, bool sourceHero, int sourceID)
        {
            if (!sumDamage)
                return;
            if (!sourceHero)
            {
                sourceID += 1000000; //1000001 is the first monster.
            }
            
            if (attacker)
            {
                atkTotalDmg += value;
                if (atkDmgList.ContainsKey(sourceID))
                    atkDmgList[sourceID] += value;
                else
                    atkDmgList.Add(sourceID, value);
            }
            else
            {
                defTotalDmg += value;
                if (defDmgList.ContainsKey(sourceID))
                    defDmgList[sourceID] += value;
                else
                    defDmgList.Add(sourceID, value);
            }

        }

        /// <summary>
        /// Finds the last positive monster point of the previous stage. A teleport is needed when
        /// that point is not this stage's start point. With no previous stage the answer is false.
        /// </summary>
        public bool NeedTeleportOnStart()
        {
            StageInfo stg = stagedata.prevStage;
            if (stg == null)
                return false;

            int lastEnemyPoint = 0;
            for (int i = stg.monsterPoint.Length-1; i >= 0; i--)
            {
                if (stg.monsterPoint[i] > 0)
                {
                    lastEnemyPoint = stg.monsterPoint[i];
                    break;
                }
            }

            if (lastEnemyPoint != stagedata.startPoint)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Guild fights keep their heartbeat between steps, and every other type clears it.
        /// </summary>
        public bool ClearHeartBeatBetweenStep()
        {
            if (type == FightType.GUILD)
                return false;
            return true;
        }

        public void RemoveFightEntity(bool isAtk, int runtimeId)
        {
            fc.RemoveFightEntity(isAtk, runtimeId);
        }

        /// <summary>
        /// Charges the next gem cast: the cost for the current count is added to the total, the
        /// count advances, and the start heartbeat is recorded. For example, with a count of 0 the
        /// charge is `GetGemSkillCost(0)`, and the count becomes 1.
        /// </summary>
        public void PauseFightEntity(bool atker, int id)
        {
            int nextCost = StaticData.GetGemSkillCost(gemSkillCount);
            gemSkillCount++;
            gemCostTotal += nextCost;
            gemSkillCastTime = FetchHeartBeat();
            gemSkillCasting = true;
            fc.PauseEntity(atker, id);
        }

        public void ResumeFightEntity(bool atker)
        {
            gemSkillCasting = false;
            fc.ResumeEntity(atker);
        }

        /// <summary>
        /// Ends the cast once the heartbeat passes the start plus the configured duration divided
        /// by 100. For example, with a start of 100 and a result of 30, it ends at heartbeat 131.
        /// Ending records the end time, queues a stop node for all defenders, and resumes the
        /// defender side.
        /// </summary>
        public bool CheckGemSkillOver()
        {
            if (gemSkillCasting && gemSkillCastTime + StaticData.GetConstVal("paid_skill_1_duration")/100 < FetchHeartBeat())
            {
                gemSkillCastEndTime = FetchHeartBeat(); //refresh
                MakeGemSkillNode(false, 0);

                ResumeFightEntity(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// `monsterId` must exist in `MonsterInfo.table`, whose indexer throws otherwise. The slot
        /// index is one more than the living count on that side. The entity is only scheduled in
        /// `fc.addQueue`, due at the current heartbeat plus `delay`, and is not placed in
        /// `attackers` or `stepDefenders` here.
        /// </summary>
        public FightEntity AddFightEntity(bool bIsAtker , int monsterId, Vector3 pos, int delay)
        {         
            FightEntity act = new FightEntity(fc);
            MonsterInfo monster = MonsterInfo.table[monsterId];

            int index;

            if (bIsAtker)
            {
                index = fc.attackers.Count + 1;
            }
            else
            {
                index = fc.defenders.Count + 1;
            }

            act.CreateMonster(monster, index, pos);

            act.runtimeId = ++runtimeId;
            
            fc.addQueue.Add(act, FetchHeartBeat() + delay);           
            
            return act;
        }

        /// <summary>
        /// Condition 1 always passes. Condition 2 fails if any attacker has died. Conditions 3 and
        /// 5 compare the fight heartbeat count and `lastFightHeartBeat` against `param` times 10,
        /// so a `param` of 30 fails above 300. Unknown conditions fail.
        /// </summary>
        public bool CheckStarCondition(int cond, int param)
        {
            switch (cond)
            {
                case 1:
                    return true;
                case 2:
                    {
                        int deathCount = 0;
                        foreach (FightEntity e in fc.corpses.Values)
                        {
                            if (e.bIsAttacker)
                                deathCount++;
                        }
                        if (deathCount > 0)
                        {
                            return false;
                        }
                        return true;
                    }
                case 3:
                    if (heartbeatFightCount > param * 10)
                    {
                        return false;
                    }
                    return true;
                // Fails on any dead attacker or any living attacker below `param` percent of max
                // HP. For example, 450 of 1000 HP is 45 percent, which fails a `param` of 50. It
                // also needs at least one attacker.
                case 4:
                    {
                        foreach (FightEntity e in fc.corpses.Values)
                        {
                            if (e.bIsAttacker)
                                return false;
                        }
                        foreach (FightEntity e in fc.attackers.Values)
                        {
                            float hpPer = (float)e.hp / (float)e.GetMaxHp();
                            if (hpPer * 100 < param)
                            {
                                return false;
                            }
                        }
                        return fc.attackers.Count > 0;
                    }
                case 5:
                    if (lastFightHeartBeat > param * 10)
                    {
                        return false;
                    }
                    return true;
                // Conditions 6 to 8 pass when at least `param` heroes in the attack team have
                // `iconType` 0, 1 or 2 respectively.
                case 6:
                    {
                        int count = 0;
                        List<HeroData> team = player.GetTeam((int)TeamIdx.Attack);
                        foreach (HeroData d in team)
                        {
                            if (d.info.iconType == 0)
                            {
                                count++;
                            }
                        }
                        if (count >= param)
                        {
                            return true;
                        }
                        return false;
                    }
                case 7: 
                    {
                        int count = 0;
                        List<HeroData> team = player.GetTeam((int)TeamIdx.Attack);
                        foreach (HeroData d in team)
                        {
                            if (d.info.iconType == 1)
                            {
                                count++;
                            }
                        }
                        if (count >= param)
                        {
                            return true;
                        }
                        return false;
                    }
                case 8: 
                    {
                        int count = 0;
                        List<HeroData> team = player.GetTeam((int)TeamIdx.Attack);
                        foreach (HeroData d in team)
                        {
                            if (d.info.iconType == 2)
                            {
                                count++;
                            }
                        }
                        if (count >= param)
                        {
                            return true;
                        }
                        return false;
                    }
            }
            return false;
        }

        /// <summary>
        /// Only the team-composition conditions 6 to 8 can be judged here. They return 1 when met
        /// and -1 when not, and every other condition returns 0.
        /// </summary>
        public int CheckShowStar(int cond, int param)
        {
            switch (cond)
            {
                case 6:
                case 7:
                case 8:
                    if (CheckStarCondition(cond, param))
                    {
                        return 1;
                    }
                    return -1;
                default :
                    return 0;
            }
        }
    }
}

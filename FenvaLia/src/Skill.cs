/*
 * Runs combat skills for a tick-based fight simulation. Init binds a Skill to a caster and a
 * SkillInfo table row, and CanCast gates it on kind, energy, cooldown and silence. Cast then picks
 * targets through SelectTarget, emits an Attack node, works out per-target hit delays from
 * projectile speed and grants energy. Update is then called once per tick: on each damage tick it
 * runs CalDamage, applies healing or damage, triggers buffs and damage return, and records results
 * in a Damage node. The cast ends when every target is dead or its lifetime plus the longest delay
 * has passed. Subclasses override CanCast, Effect, CalDamage or CalDamageBeforeDefence to add
 * one-use limits, revival, self-healing and other damage formulas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace FenvaLia
{
	/// <summary>
	/// Per-skill state: castTime, targetList and dmgDelayTimeList describe the current cast only,
	/// while usedFightTick carries over between casts until ResetData clears it.
	/// </summary>
	public class Skill
	{
		/// <summary>
		/// Filled by SelectTarget during Cast; when Cast records one delay per target, Update pairs
		/// targetList[i] with dmgDelayTimeList[i], so the order must not change while the cast
		/// runs.
		/// </summary>
		public List<FightEntity>					targetList = new List<FightEntity>();
		
		/// <summary>
		/// Multiplier applied in CalDamage after defence when the crit roll succeeds, so a critical
		/// hit or heal deals double.
		/// </summary>
		private static float	baseCriticalDmg = 2f;
		/// <summary>
		/// Ticks since Cast; Update increments it before any check, so the first Update sees 1;
		/// OnCastEnd resets it to 0.
		/// </summary>
		private int				castTime = 0;
		/// <summary>
		/// owner.fightTick at the last Cast; 0 means not cast since the last reset, and CanCast
		/// then skips the real-time cooldown check.
		/// </summary>
		private	int				usedFightTick = 0;
		
		
		public FightEntity		owner;
		public FightEntity		targetSelect;
		public SkillInfo		skillBase;
		/// <summary>
		/// Largest hit delay computed by Cast; Update ends the cast once castTime exceeds
		/// skillBase.lifetime plus this value.
		/// </summary>
		private int				maxDelayTime = 0;
		public	int				skillLevel;
		
		/// <summary>
		/// Hit ticks measured against castTime: either one entry shared by all targets, or one
		/// entry per target in targetList order.
		/// </summary>
		private	List<int>		dmgDelayTimeList	= new List<int>();
		
		
		/// <summary>
		/// Rate grows linearly with level and is later read as a percent of attack, e.g. dmgRate
		/// 120, dmgRateGrow 5, level 3 gives 135, meaning 135% of attack.
		/// </summary>
		public int GetDamageRate()
		{
			return (int)(skillBase.dmgRate + skillBase.dmgRateGrow * skillLevel);
		}
		
		/// <summary>
		/// Flat damage added after the rate, e.g. fixDmg 30 and fixDmgGrow 10 at level 2 give 50.
		/// </summary>
		public int GetDamageFix()
		{
			return skillBase.fixDmg + skillBase.fixDmgGrow * skillLevel;
		}
		
		public int GetBuffRate()
		{
			return skillBase.buffRate;
		}
		
		public int GetBuffID()
		{
			return skillBase.buffId;
		}
		
		public int GetBuffTargetType()
		{
			return skillBase.buffTargetType;
		}
	
		/// <summary>
		/// Buff level grows with skill level, e.g. buffLevel 1, buffLevelGrow 1, level 4 gives 5.
		/// </summary>
		public int GetBuffLevel()
		{
			return skillBase.buffLevel + skillBase.buffLevelGrow * skillLevel;
		}
		
		/// <summary>
		/// Skill-side crit bonus in whole percent; CalDamage multiplies it by 0.01.
		/// </summary>
		public int GetCritRate()
		{
			return skillBase.criticalRate;
		}
		
		public string GetDescStr()
		{
			return SkillInfo.GetSkillDesc(skillBase.skillId,skillLevel);
		}
		
		/// <summary>
		/// An index past the end of specailParams gives 0, so a subclass reading an unconfigured
		/// parameter computes zero rather than throwing.
		/// </summary>
		public float GetSpecialParam(int index)
		{
			if(index >= skillBase.specailParams.Count)
			{
				return 0;
			}
			return (float)(skillBase.specailParams[index] + skillBase.specailParamsGrow[index] * skillLevel);
		}
		
		/// <summary>
		/// For the listed fight types the configured range is replaced by 10000, so range never
		/// limits targeting there.
		/// </summary>
		public int GetRange()
		{
			if(owner.fightData.type == FightType.ROB || owner.fightData.type == FightType.SHOW
				|| owner.fightData.type == FightType.LADDER|| owner.fightData.type == FightType.RTPVP
				|| owner.fightData.type == FightType.WORLDBOSS)
			{
				return 10000;
			}else{
				return skillBase.range;
			}
		}

		/// <summary>
		/// For HurtOrHeal skills the side decides the effect: an opposing-side target is hurt and a
		/// same-side target is healed, so IsHurtSkill and IsHealSkill never both hold for one
		/// target. Effect types other than these three make both false.
		/// </summary>
		public bool IsHurtSkill(FightEntity target)
		{
			if(skillBase.effectType == (int)SkillEffectType.Hurt)
			{
				return true;
			}
			else if(skillBase.effectType == (int)SkillEffectType.HurtOrHeal 
				&& owner.bIsAttacker != target.bIsAttacker)
			{
				return true;
			}
			return false;
		}
	
		public bool IsHealSkill(FightEntity target)
		{
			if(skillBase.effectType == (int)SkillEffectType.Heal)
			{
				return true;
			}
			else if(skillBase.effectType == (int)SkillEffectType.HurtOrHeal 
				&& owner.bIsAttacker == target.bIsAttacker)
			{
				return true;
			}
			return false;			
		}
	
		/// <summary>
		/// Must run before any other member is used, since nearly every method reads owner or
		/// skillBase.
		/// </summary>
		public void Init(int id, int level, FightEntity caster)
		{
			owner			= caster;
			skillBase		= SkillInfo.table[id];
			skillLevel		= level;
		}
		
		/// <summary>
		/// Clearing usedFightTick removes the real-time cooldown; OnCastEnd(false) then clears the
		/// cast state without emitting an AttackEnd node.
		/// </summary>
		public virtual void ResetData()
		{
			usedFightTick = 0;
			OnCastEnd(false);
		}

		/// <summary>
		/// Detaches the skill from the owner (curSkill null, animation-end state); with send true
		/// it also appends an AttackEnd node stamped with the next heartbeat.
		/// </summary>
		public virtual void OnCastEnd(bool send)
		{
			castTime = 0;
			targetSelect = null;
			owner.curSkill = null;
			owner.actState = FightEntity.FightActState.STATE_ANIMATION_END;
			
			if(send)
			{
				FightNodeAttackEnd node = FightNode.Create((int)FightNodeType.AttackEnd,
				                                           owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeAttackEnd;
				node.runtimeId = owner.runtimeId;
				node.skillId = skillBase.skillId;
				owner.fightData.AddNode(node);
			}
		}
		
		/// <summary>
		/// Per-target hook that Update calls only when the target was neither missed nor immune,
		/// just before owner.OnDealDamage; the base does nothing.
		/// </summary>
		public virtual void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
		
		}
		
		/// <summary>
		/// Hook called once by Update when the cast finishes, before owner.OnSkillDone.
		/// </summary>
		public virtual void EffectOnEnd()
		{
		
		}
		
		/// <summary>
		/// Advances the cast by one tick: it decides whether this tick is a damage tick, resolves
		/// each due target into a Damage node, then checks whether the cast should finish.
		/// </summary>
		public virtual void Update()
		{
			castTime++;
			
			//是否到达伤害计算时间
			bool bTimeToCalDmg = false;
			
			//找到要显示第一次伤害的时间
			int showFirstDamageTime = 0;
			// With no recorded delays the current tick is treated as the first damage tick.
			if(dmgDelayTimeList.Count > 0)
			{
				showFirstDamageTime = dmgDelayTimeList[0];
			}else{
				showFirstDamageTime = castTime;
			}
			
			List<FightEntity> calTargetList = new List<FightEntity>();
			//有飞行过程的技能
			if(dmgDelayTimeList.Count > 1)
			{
				// Per-target delays: each target gets its own hit tick, and the target is resolved
				// only on that tick or on later multiples of triggerTime.
				for (int i = 0; i < dmgDelayTimeList.Count; i ++ )
				{
					int t = dmgDelayTimeList[i];
					// A hit repeats every triggerTime ticks after its first tick, e.g. delay 3 and
					// triggerTime 2 hit on ticks 3, 5, 7 and so on until the cast ends;
					// triggerTime 0 means a single hit.
					if(castTime == t || (skillBase.triggerTime > 0  && castTime > t && (castTime - t) % skillBase.triggerTime == 0)) //多段伤害
					{
						showFirstDamageTime = t;
						bTimeToCalDmg = true;
						calTargetList.Add(targetList[i]);
					}
				}
			}
			else
			{
				// A single shared delay (melee, or one flying target) resolves the whole
				// targetList together on the same schedule.
				if(castTime == showFirstDamageTime || (skillBase.triggerTime > 0  && castTime > showFirstDamageTime && (castTime - showFirstDamageTime) % skillBase.triggerTime == 0)) //多段伤害
				{
					bTimeToCalDmg = true;
					calTargetList = targetList;
				}
			}

			//如果到达了技能伤害计算确认时间
			if(bTimeToCalDmg)
			{
				// One Damage node collects the results for every target resolved this tick; it is
				// added to fightData only if it ends up with entries.
				FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage,
				                                        owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
				
				node.atkruntimeId = owner.runtimeId;
				node.skillId = skillBase.skillId;
				node.buffId = 0;

				bool anyHit	= false;
				bool bCritical = false;
				FightEntity calTarget;
				
				foreach (FightEntity item in calTargetList)
				{
					calTarget = item;
					
					if(calTarget == null)
					{
						continue;
					}
					
					// Dead targets are skipped unless this object's exact runtime type is
					// SkillRelive, which must reach corpses; a class derived from SkillRelive
					// would not match.
					if(calTarget.IsDead())
					{
						if(typeof(SkillRelive) != GetType())
						{
							continue;
						}
					}
					
					//难度计算最后的damage
					bool bIsMiss = false;
					bool bIsCritical = false;
					bool bIsResist = false;
					bool bAbsorb = false;
					int realDmg	= 0;
					// Only hurt or heal targets get a damage roll; for other effect types realDmg
					// stays 0 and no dmgpack is added for them.
					if(IsHurtSkill(calTarget) || IsHealSkill(calTarget))
					{
						realDmg	= CalDamage(calTarget,ref bIsMiss,ref bIsCritical);
					}
					
					if(IsHealSkill(calTarget))
					{
						calTarget.AddHp(realDmg);
					}else if(IsHurtSkill(calTarget))
					{
						// Immunity matching the skill's school (magic or physical) cancels the
						// damage and marks the pack immune; otherwise TakeDmg applies it and
						// reports whether it was absorbed.
						if((skillBase.bIsMagic && calTarget.IsImmuneMagic())||
							(!skillBase.bIsMagic && calTarget.IsImmunePhy()))
						{
							realDmg = 0;
							bIsResist = true;
						}else{
							bAbsorb = calTarget.TakeDmg(realDmg, skillBase.bIsMagic, true, owner.visualType);
						}

					}
					
					// anyHit is set when a target is not missed, so it marks that at least one
					// target was hit. It is not read after the loop.
					if(!bIsMiss)
					{
						anyHit = true;
					}
					if(bIsCritical)
					{
						bCritical = true;
					}
					
					//填写伤害结构
					if(realDmg > 0 && calTarget.hp <= 0)
					{
						//玩家死亡。游戏逻辑需要
						calTarget.OnDead(owner);
					}
					
					// Filled after damage and any death handling, so newHp is the target's HP
					// after this hit.
					FightNodeDamage.dmgpack hurtInfo;
					hurtInfo.runtimeId = calTarget.runtimeId;
					hurtInfo.dmgValue = realDmg;
					hurtInfo.newHp = calTarget.hp;
					hurtInfo.bMiss = bIsMiss;
					hurtInfo.bCritical = bIsCritical;
					hurtInfo.bIsHeal = IsHealSkill(calTarget);
					hurtInfo.bAbsorb = bAbsorb;
					hurtInfo.bImmune = bIsResist;
					hurtInfo.bMagic = skillBase.bIsMagic;
					hurtInfo.bResist = false;

					if(IsHealSkill(calTarget) || IsHurtSkill(calTarget))
					{
						node.dmgList.Add(hurtInfo);
					}
						
					//触发buff
					if(castTime == showFirstDamageTime)
					{
						// Buffs trigger only on the tick equal to showFirstDamageTime, so hits
						// repeated by triggerTime do not reapply the buff.
						Buff buff = TriggerBuff(calTarget,node);

						//把伤害写进去
						if(buff != null)
						{
							// Exact type matches: a DoT buff deals this hit's damage per tick and
							// a HoT buff heals this hit's heal amount.
							if(buff.GetType() == typeof(BuffDot))
							{
								BuffDot buffDot = (BuffDot)buff;
								buffDot.damage = realDmg;
							}
							
							if(buff.GetType() == typeof(BuffHot))
							{
								BuffHot buffHot = (BuffHot)buff;
								buffHot.heal    = realDmg;
							}
						}
					}
					
					//触发荆棘之刺伤害返回功能
					if(IsHurtSkill(calTarget) && realDmg > 0)
					{
						// The return rate is in parts of CONST.TEN_THOUSAND, e.g. with realDmg
						// 1000 and a rate of 15% of that scale, 150 damage goes back to the
						// caster.
						float dmgReturnRate = 0;
						if(skillBase.bIsMagic)
						{
							//魔法
							dmgReturnRate = calTarget.GetMagicDamageReturn();
						}else{
							//物理
							dmgReturnRate = calTarget.GetPhyDamageReturn();
						}
						
						if(dmgReturnRate > 0)
						{
							// Convert.ToInt32 rounds to the nearest integer, with .5 going to the
							// even neighbour.
							int dmgReturn = Convert.ToInt32(realDmg * (dmgReturnRate / CONST.TEN_THOUSAND));
							
							if((skillBase.bIsMagic && calTarget.IsImmuneMagic())||
								(!skillBase.bIsMagic && calTarget.IsImmunePhy()))
							{
								dmgReturn = 0;
								bIsResist = true;
							}else{
								bAbsorb = owner.TakeDmg(dmgReturn, skillBase.bIsMagic, true, calTarget.visualType);
							}
							
							if(dmgReturn > 0 && owner.hp <= 0)
							{
								//玩家死亡。游戏逻辑需要
								owner.OnDead(calTarget);
							}
							
							//填写伤害结构
							FightNodeDamage.dmgpack returnInfo;
							returnInfo.runtimeId = owner.runtimeId;
							returnInfo.dmgValue = dmgReturn;
							returnInfo.newHp = owner.hp;
							returnInfo.bMiss = false;
							returnInfo.bCritical = false;
							returnInfo.bIsHeal = false;
							returnInfo.bAbsorb = bAbsorb;
							returnInfo.bImmune = bIsResist;
							returnInfo.bMagic = skillBase.bIsMagic;
							returnInfo.bResist = false;
							node.dmgList.Add(returnInfo);
						}
					}
					
					// Skill-specific follow-up (revival, self-healing, one-use flags) runs only
					// for hits that landed and were not stopped by immunity.
					if(!bIsMiss && !bIsResist)
					{
						//根据伤害计算结果额外的处理部分
						Effect(calTarget,hurtInfo);
						owner.OnDealDamage(this,calTarget,node,hurtInfo);
					}
				}
			
				if(node.dmgList.Count > 0)
				{
					owner.fightData.AddNode(node);
				}
			}
			
			//检查自己是否已经没有活着的敌人了
			bool bAllTargetDead = true;
			// An empty targetList counts as all dead, so a cast with no targets finishes on its
			// first Update, unless the skill is SkillRelive.
			foreach (FightEntity item in targetList)
			{
				FightEntity calTarget = item;
				if(!calTarget.IsDead())
				{
					bAllTargetDead = false;
					break;
				}
			}

			//检查是否技能放完毕或者复活技能时所有人都存活，说明没有人需要复活
			if((bAllTargetDead && typeof(SkillRelive) != GetType()) || castTime > skillBase.lifetime+maxDelayTime)
			{
				// Ends the cast, e.g. lifetime 10 and maxDelayTime 4 finish at castTime 15 if
				// targets are still alive; OnCastEnd is not called here.
				EffectOnEnd();
				
				owner.OnSkillDone();
				

			}
		}
		
		/// <summary>
		/// A range of 0 means unlimited; otherwise reach is range plus both radii plus 2, e.g.
		/// range 5 with radii 1 and 1 reaches distance 9.
		/// </summary>
		public bool IsInRange(FightEntity target)
		{
			if (target == null)
			{
				return false;
			}
			if(GetRange() == 0)
			{
				return true;
			}

			return GetRange() + target.GetRadius() + owner.GetRadius() + 2f >= Vector3.Distance(owner.pos, target.pos);			
		}
		
		public bool IsManualSkill()
		{
			return skillBase.kind == (int)SkillKind.Manual;
		}

		public bool IsCircleSkill()
		{
			return skillBase.kind == (int)SkillKind.Auto;
		}

		public bool IsPassiveSkill()
		{
			return skillBase.kind == (int)SkillKind.Property || skillBase.kind == (int)SkillKind.Passive;
		}
		
		/// <summary>
		/// Checks run in order: passive or aura skills never cast, and an owner flagged bCastNow
		/// skips the energy, cooldown and silence checks. A manual skill needs full MP, and the
		/// cooldown is round-based or tick-based by cdType.
		/// </summary>
		public virtual bool CanCast(bool preTest)
		{
			if(IsPassiveSkill())
			{
				return false;
			}
			if(skillBase.effectType == (int)SkillEffectType.Aura)
			{
				return false;
			}
			if(owner.bCastNow)
			{
				return true;
			}
			if(IsManualSkill() && owner.mp < owner.GetMaxMp())
			{
				return false;
			}

			int roundTick = owner.roundTick;
			int fightTick = owner.fightTick;

			// preTest asks whether the skill will be castable one round or 10 fight ticks from
			// now.
			if(preTest)
			{
				//回合制提前1个回合考虑
				roundTick ++;
				
				//即时战斗制，提前0.1秒考虑
				fightTick += 10;
			}
			
			if(skillBase.cdType == 0)
			{
				//回合制
				if(roundTick < skillBase.startRound) return false;
				
				// Round-based skills fire on startRound and every cd rounds after, e.g. startRound
				// 2 and cd 3 allow rounds 2, 5, 8.
				if((roundTick - skillBase.startRound) % skillBase.cd != 0)return false;
			}else{
				//及时CD
				if (fightTick < skillBase.startRound / 100)
				{
					// For tick-based cooldowns startRound and cd are divided by 100 with integer
					// division, e.g. cd 500 means 5 fight ticks after the last cast.
					return false;
				}

				//用过，检查是否到时间
				if (usedFightTick > 0 && fightTick - usedFightTick < skillBase.cd / 100)
				{
					return false;
				}
			}

			// Silence blocks only magic skills, and only after the cooldown has passed.
			if(skillBase.bIsMagic && owner.bSilence)
			{
				return false;
			}
			
			return true;
		}

		public virtual void AfterSelectTarget()
		{
			
		}
		
		/// <summary>
		/// Order matters: targets are chosen first, then the Attack node lists their ids, then the
		/// hit delays are computed from their positions. usedFightTick is updated last and energy
		/// is granted.
		/// </summary>
		public virtual void Cast(FightEntity hurtTarget)
		{
			targetSelect = hurtTarget;

			// Reads targetSelect, so it must be set first; AfterSelectTarget then lets subclasses
			// adjust targetList before anything uses it.
			SelectTarget();
			AfterSelectTarget();

			FightNodeAttack node = FightNode.Create((int)FightNodeType.Attack, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeAttack;
			node.runtimeId = owner.runtimeId;
			node.skillId = skillBase.skillId;
			
			foreach (FightEntity item in targetList)
			{
				FightEntity tmp = item;
				node.targetList.Add(tmp.runtimeId);
			}
			
			node.attackPos = owner.pos;
            // With no targets the node keeps its default targetPos.
            if (targetList.Count > 0)
            {
                node.targetPos = targetList[0].pos;
            }
			owner.fightData.AddNode(node);
			
			if(owner.bCastNow)
			{
				owner.bCastNow = false;
			}
		

			// Delays from a previous cast must not leak into this one, since Update indexes this
			// list alongside targetList.
			dmgDelayTimeList.Clear();

			//计算怎么过来的时间
			if(skillBase.flySpeed > 0 && targetList.Count == 1)
			{
				// Flight time is distance over flySpeed times 10 plus the fixed delay, e.g.
				// distance 6, flySpeed 2 and delayTime 2 give 32 ticks; the result is clamped to
				// at least 1 because castTime is already 1 on the first Update.
				int delayTic = Convert.ToInt32(Vector3.Distance(node.attackPos, node.targetPos) / skillBase.flySpeed *10) + skillBase.delayTime;
				
				if(delayTic < 1)
				{
					delayTic = 1;
				}
				
				dmgDelayTimeList.Add(delayTic);
				maxDelayTime = delayTic;
			}
			else if(skillBase.flySpeed > 0 && targetList.Count >1)
			{
				//远程多目标情况
				foreach (FightEntity item in targetList)
				{
					FightEntity tmp = item;
					// One delay per target in targetList order, so Update can pair them by index;
					// maxDelayTime is raised whenever a target's delay exceeds it.
					int delayTic = Convert.ToInt32(Vector3.Distance(node.attackPos, tmp.pos) / skillBase.flySpeed *10) + skillBase.delayTime;

					if(delayTic < 1)
					{
						delayTic = 1;
					}
					
					dmgDelayTimeList.Add(delayTic);
					if(delayTic > maxDelayTime)
					{
						maxDelayTime = delayTic;
					}
				}
			}
			else
			{
				//近战情况
				dmgDelayTimeList.Add(skillBase.delayTime);
				// Melee uses delayTime as is, with no clamp to 1.
				maxDelayTime = skillBase.delayTime;
			}

			// Starts the tick-based cooldown checked in CanCast.
			usedFightTick = owner.fightTick;

			/*
			 * 激情作战特殊处理.第0章,第20个引导(星陨光线)之前发的法球更多
			 */
			int skillPoint = skillBase.hitEnerge;
			// The energy gain is multiplied by 4 while the fight's stage is 2001 and the player's
			// stages do not contain 2001.
			if(owner.fightData.stagedata != null && 
				owner.fightData.stagedata.stageId==2001 &&
				!owner.fightData.player.stages.ContainsKey(2001))
			{
				//第0章的引导2001
				skillPoint*=4;
			}
			owner.AddMp(skillPoint);
		}

		/// <summary>
		/// Rebuilds targetList from scratch according to skillBase.targetType, using the owner's
		/// side to decide which dictionary holds allies and which holds enemies. It then trims the
		/// list to targetLimit, shuffling first unless the case produced an ordered list.
		/// </summary>
		public virtual void SelectTarget()
		{
			targetList.Clear();
			
			Dictionary<int,FightEntity> AllyList;
			Dictionary<int,FightEntity> EnemyList;
			
			if(owner.bIsAttacker)
			{
				AllyList = owner.fightCalc.attackers;
				EnemyList = owner.fightCalc.defenders;
			}else{
				AllyList = owner.fightCalc.defenders;
				EnemyList = owner.fightCalc.attackers;
			}
			
			bool bShuffule = true;
			
			switch((SkillTargetType)skillBase.targetType)
			{
			case SkillTargetType.Target:
				// A dead or missing selected target leaves the list empty, which makes the cast
				// end on its first Update.
				if(targetSelect != null && !targetSelect.IsDead())
				{
					targetList.Add(targetSelect);
				}
				break;
			case SkillTargetType.Self:
				targetList.Add(owner);
				break;
			case SkillTargetType.TargetTeam:
				if(targetSelect != null)
				{
					foreach (FightEntity item in EnemyList.Values)
					{
						FightEntity tmp = item;
						if(tmp != null && !tmp.IsDead() && tmp.teamindex == targetSelect.teamindex)
						{
							targetList.Add(tmp);
						}
					}
				}				
				break;
			case SkillTargetType.SelfTeam:
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead() && tmp.teamindex == owner.teamindex)
					{
						targetList.Add(tmp);
					}
				}
				break;
			case SkillTargetType.AllEnemy:
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						targetList.Add(tmp);
					}
				}
				break;
			case SkillTargetType.AllFriends:
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						targetList.Add(tmp);
					}
				}
				break;
			// Insertion sort by missing HP, largest first; equal values go after existing ones,
			// e.g. missing 50 and 20 with a new 30 gives 50, 30, 20.
			case SkillTargetType.MostHurtTeamMember:
				bShuffule = false;
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(targetList.Count == 0)
						{
							targetList.Add(tmp);
						}else{
							int tmpIndex = 0;
							for(; tmpIndex < targetList.Count; tmpIndex ++)
							{
								if(targetList[tmpIndex].GetMaxHp() - targetList[tmpIndex].hp < tmp.GetMaxHp() - tmp.hp)
								{
									break;
								}
							}
							targetList.Insert(tmpIndex,tmp);
						}
					}
				}			
				break;
			// Only the first corpse from the owner's side is taken.
			case SkillTargetType.DeadTeamMember:
				foreach (FightEntity item in owner.fightCalc.corpses.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && tmp.bIsAttacker == owner.bIsAttacker)
					{
						targetList.Add(tmp);
						break;
					}
				}			
				break;
			// Finds the ally missing the most HP, then targets every living ally sharing that
			// ally's teamindex.
			case SkillTargetType.MostHurtAndSameTeam:
				bShuffule = false;
				FightEntity hurtTarget = null;
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(hurtTarget == null)
						{
							hurtTarget = tmp;
						}else{
							if(hurtTarget.GetMaxHp() - hurtTarget.hp < tmp.GetMaxHp() - tmp.hp)
								hurtTarget = tmp;
						}
					}
				}
				if(hurtTarget != null)
				{
					foreach (FightEntity item in AllyList.Values)
					{
						FightEntity tmp = item;
						if(tmp != null && !tmp.IsDead() &&  tmp.teamindex == hurtTarget.teamindex)
						{
							targetList.Add(tmp);
						}
					}
				}
				break;
			// Picks the lowest HP fraction among living enemies and then allies, including the
			// owner; the strict comparison keeps the earlier one on ties, so enemies win ties.
			case SkillTargetType.MostHurtAll:
				bShuffule = false;
				FightEntity hurtTargetAll = null;
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(hurtTargetAll == null)
						{
							hurtTargetAll = tmp;
						}else{
							if((float)hurtTargetAll.hp / (float)hurtTargetAll.GetMaxHp() > (float)tmp.hp / (float)tmp.GetMaxHp())
								hurtTargetAll = tmp;
						}
					}
				}
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(hurtTargetAll == null)
						{
							hurtTargetAll = tmp;
						}else{
							if((float)hurtTargetAll.hp / (float)hurtTargetAll.GetMaxHp() > (float)tmp.hp / (float)tmp.GetMaxHp())
								hurtTargetAll = tmp;
						}
					}
				}
				if(hurtTargetAll != null)
				{
					targetList.Add(hurtTargetAll);
				}
				break;
			// Picks the living enemy with the highest magic attack; ties keep the first one found.
			case SkillTargetType.EnemyHighestInt:
				bShuffule = false;
				FightEntity intTarget = null;
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(intTarget == null)
						{
							intTarget = tmp;
						}else{
							if(tmp.GetMagicAttack() > intTarget.GetMagicAttack())
								intTarget = tmp;
						}
					}
				}
				if(intTarget != null)
				{
					targetList.Add(intTarget);
				}
				break;
			case SkillTargetType.MostHurtEnemy:
				bShuffule = false;
				FightEntity hurtTargetEnemy = null;
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead())
					{
						if(hurtTargetEnemy == null)
						{
							hurtTargetEnemy = tmp;
						}else{
							if((float)hurtTargetEnemy.hp / (float)hurtTargetEnemy.GetMaxHp() > (float)tmp.hp / (float)tmp.GetMaxHp())
								hurtTargetEnemy = tmp;
						}
					}
				}
				if(hurtTargetEnemy != null)
				{
					targetList.Add(hurtTargetEnemy);
				}
				break;
			// Dead enemies are not filtered here; entries with teamindex other than 1 are
			// preferred, and teamindex 1 entries are used only when there are none of those.
			case SkillTargetType.EnemyTeamRangeFirst:
				List<FightEntity> teamIndex1 = new List<FightEntity>();
                List<FightEntity> teamIndex2 = new List<FightEntity>();
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null)
					{
						if(tmp.teamindex == 1)
						{
							teamIndex1.Add(tmp);
						}
						else
						{
							teamIndex2.Add(tmp);
						}
					}
				}
                if (teamIndex2.Count > 0)
                {
                    targetList.AddRange(teamIndex2);
                }
                else
                {
                    targetList.AddRange(teamIndex1);
                }
				break;
			// owner.targetEntity goes first without a death check, followed by the remaining
			// living enemies, so truncation keeps the chosen target.
			case SkillTargetType.TargetByOrder:
				bShuffule = false;
				if(owner.targetEntity != null)
				{
					targetList.Add(owner.targetEntity);
				}
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead() && tmp != owner.targetEntity)
					{
						targetList.Add(tmp);
					}
				}
				break;

			// Like MostHurtAll but never picks the owner.
			case SkillTargetType.MostHurtAllExceptSelf:
				bShuffule = false;
				FightEntity targetHurt = null;
				foreach (FightEntity item in EnemyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead() && tmp != owner)
					{
						if(targetHurt == null)
						{
							targetHurt = tmp;
						}else{
							if((float)targetHurt.hp / (float)targetHurt.GetMaxHp() > (float)tmp.hp / (float)tmp.GetMaxHp())
								targetHurt = tmp;
						}
					}
				}
				foreach (FightEntity item in AllyList.Values)
				{
					FightEntity tmp = item;
					if(tmp != null && !tmp.IsDead() && tmp != owner)
					{
						if(targetHurt == null)
						{
							targetHurt = tmp;
						}else{
							if((float)targetHurt.hp / (float)targetHurt.GetMaxHp() > (float)tmp.hp / (float)tmp.GetMaxHp())
								targetHurt = tmp;
						}
					}
				}
				if(targetHurt != null)
				{
					targetList.Add(targetHurt);
				}
				break;
			}
			
			int preCount = targetList.Count;
			
			// Trimming happens only when the limit is set and smaller than the list, e.g. 5
			// candidates with limit 2 drop 3; ordered cases skip the shuffle so the top entries
			// survive.
			if(skillBase.targetLimit > 0 && skillBase.targetLimit < preCount)
			{
				//打乱列表
				if(bShuffule)
				{
					// Swaps each of the first targetLimit slots with a random slot so the kept
					// entries are a random selection.
					for (int i = 0; i < skillBase.targetLimit; i ++)
					{
						int ram = owner.fightData.FetchRandomValue(0, preCount);
						FightEntity tmp = targetList[i];
						targetList[i] = targetList[ram];
						targetList[ram] = tmp;
					}
				}
				//排序
				targetList.RemoveRange(skillBase.targetLimit,preCount - skillBase.targetLimit);				
			}
			
		}
		
		/// <summary>
		/// Returns the buff that was added, or null. Target type 1 always buffs the owner and type
		/// 2 always buffs the target; any other type applies a chance roll to a living target and
		/// records a resist entry in the node on failure.
		/// </summary>
		public virtual Buff TriggerBuff(FightEntity target,FightNodeDamage node)
		{
			if(GetBuffID() > 0)
			{
				int buffTargetType = GetBuffTargetType();
				
				if(buffTargetType == 1)
				{
					//触发己方buff
					Buff newbuff = owner.AddBuff(GetBuffID(),GetBuffLevel(),owner,true,0);
					return newbuff;
				}else if(buffTargetType == 2)
				{
					Buff newbuff = target.AddBuff(GetBuffID(),GetBuffLevel(),owner,true,0);
					return newbuff;
				}else{

					// Dead targets neither receive the buff nor produce a resist entry.
					if(target.IsDead())
					{
						return null;
					}
					
					//是否触发buff,优先取得active buff的配置，没有的话取得技能里配置的几率
					//严格分迷雾和攻击，如果有迷雾的概率，如果概率不够，不会判断DEBUFF的几率
					bool bRejectBuff = false;
					// Any buff on the target that rejects this buff id blocks it outright, with no
					// chance roll.
					foreach (Buff item in target.buffs)
					{
						//判断迷雾种类的BUFF
						if(item.RejectBuff(GetBuffID()))
						{
							bRejectBuff = true;
						}
					}

					bool bTriggerBuff = false;
					
					if(!bRejectBuff)
					{
						// A buff rate of 0 switches to level suppression by target level minus
						// skill level: 0 or less always applies, 1 to 5 gives 100 minus 5 per
						// level, and above 5 gives 75 minus 3 per level with a floor of 30, e.g. 3
						// gives 85, 10 gives 45 and 20 gives 30.
						if(0 == GetBuffRate())
						{
							//控制类buff计算等级压制几率
						    int calRate = target.level - skillLevel;
							int cutOffLine = 100;
							if(calRate <= 0)
							{
								bTriggerBuff = true;
							}else if(calRate <= 5)
							{
								cutOffLine = 100 - calRate * 5;
							}else{
								cutOffLine = Math.Max(75 - calRate * 3, 30);
							}
						
							if(!bTriggerBuff)
							{
								int ram = owner.fightData.FetchRandomValue(0,100);
								if(ram < cutOffLine)
								{
									bTriggerBuff = true;
								}
							}
						}else{
							// A nonzero buff rate is a chance on the CONST.TEN_THOUSAND scale.
							int ram = owner.fightData.FetchRandomValue(0,CONST.TEN_THOUSAND);
							if(ram < GetBuffRate())
							{
								bTriggerBuff = true;
							}	
						}				
					}

					if(bTriggerBuff)
					{
						Buff newbuff = target.AddBuff(GetBuffID(),GetBuffLevel(),owner,true,0);
						return newbuff;						
					}else{
						// A failed or rejected buff shows as a zero-damage resist entry for the
						// target.
						FightNodeDamage.dmgpack resistInfo;
						resistInfo.runtimeId = target.runtimeId;
						resistInfo.dmgValue = 0;
						resistInfo.newHp = target.hp;
						resistInfo.bMiss = false;
						resistInfo.bCritical = false;
						resistInfo.bIsHeal = false;
						resistInfo.bAbsorb = false;
						resistInfo.bImmune = false;
						resistInfo.bMagic = false;
						resistInfo.bResist = true;
						node.dmgList.Add(resistInfo);
						return null;
					}				
				}
				
			}

			return null;
		}
			
		
		/// <summary>
		/// Rolls hit first (hurt only), then crit, and can set bMiss or bCritital. It then computes
		/// raw damage, applies defence, crit, the bCastNow enhancement and owner.FixDamage, and
		/// rounds to int; a miss returns 0 at once.
		/// </summary>
		public virtual int CalDamage(FightEntity enemy,ref bool bMiss,ref bool bCritital)
		{
			//具体参考激情作战中的各种系统的计算参考页面
			if(IsHurtSkill(enemy))
			{
				//注意整数除法和浮点数除法的区别，一定要保证将分子强制为浮点数，否则就是0，策划原公式是错误的
				float hitD = 0.8f * owner.GetHit() / (200 + owner.GetHit() * 2);
				// Example: hit 100 gives hitD 0.2; dodge 50 at equal level gives dodgeD 66/190,
				// about 0.347; so hitChance is about 85% of CONST.TEN_THOUSAND, and a roll at or
				// above it misses.
				float dodgeD = 1.1f * (enemy.GetDodge() + 10) / (100 + enemy.GetDodge() * 1.8f + (owner.level-enemy.level));
				int hitChance = Convert.ToInt32((1 + hitD - dodgeD)*CONST.TEN_THOUSAND);
				int ram = owner.fightData.FetchRandomValue(0,CONST.TEN_THOUSAND);
				if(ram >= hitChance)
				{
					//MISS				
					bMiss = true;
					return 0;
				}
			}
			// Heal skills also roll crit, with no defence reduction, so a heal can double.
			float critChance = 0;

			float critDefenceReduction = 0;
			if(skillBase.bIsMagic)
			{
				// The crit stat is scaled down by caster level and the skill crit percent is
				// added, e.g. stat 100 at level 10 gives 1/4.1, about 0.244, plus skill crit 5
				// gives about 0.294.
				critChance = owner.GetMagicCritRate() * 0.01f / (2.1f + owner.level * 0.2f) + GetCritRate() * 0.01f;
				critDefenceReduction = (enemy.GetMdef() - owner.GetIgnoreMgDef() * 2) * 0.0003f;
			}else{
				critChance = owner.GetCritRate() * 0.01f / (2.1f + owner.level * 0.2f) + GetCritRate() * 0.01f;
				critDefenceReduction = (enemy.GetPhDef() - owner.GetIgnorePhDef()* 2) * 0.0003f;
			}
			
			// Target defence minus twice the caster's ignore value, times 0.0003, lowers crit
			// chance, e.g. defence 200 removes 0.06; the chance is then floored at 0.
			if(IsHurtSkill(enemy))
			{
				critChance -= critDefenceReduction;
			}
			
			//修正
			critChance = Math.Max(0,critChance);
			
			int critRoll = owner.fightData.FetchRandomValue(0,CONST.TEN_THOUSAND);
			if(critRoll < critChance * CONST.TEN_THOUSAND)
			{
				bCritital = true;
			}
				
			//修正回来
			double realDmg = CalDamageBeforeDefence(enemy);
			realDmg = CalDamageAfterDefence(realDmg,enemy);
			
			if(bCritital)
            {
                realDmg *= baseCriticalDmg;
            }
			
			// The SET2 flag adds castNowEnhance percent after crit, e.g. 20 turns 500 into 600.
			if(owner.castNowFlag == (int)CAST_NOW_FLAG.SET2)
            {
                realDmg += realDmg * owner.castNowEnhance / 100d;
            }

			realDmg = owner.FixDamage(enemy, realDmg, this, null);
			
			return Convert.ToInt32(realDmg);
		}
		
		/// <summary>
		/// Rate percent of attack (physical or magic by skill school) plus the flat fix, rounded to
		/// int, e.g. rate 150, attack 200 and fix 30 give 330.
		/// </summary>
		public virtual double CalDamageBeforeDefence(FightEntity enemy)
		{
			float atkValue;
			
			if(!skillBase.bIsMagic)
			{
				atkValue = owner.GetAttack();
			}else{
				atkValue = owner.GetMagicAttack();
			}

			return Convert.ToInt32(GetDamageRate() / 100f * atkValue + GetDamageFix());
		}
		
		/// <summary>
		/// For hurt targets a damage factor is added and then defence scales the hit; for heal
		/// targets the caster's heal effect and the target's received-heal effect scale it. Other
		/// targets keep the input rounded, since the factor stays 0.
		/// </summary>
		public virtual double CalDamageAfterDefence(double oridmg,FightEntity enemy)
		{
			double realDmg = oridmg;
			
			float def = 0;

			float dmgAddCoef = 0;

			if(IsHurtSkill(enemy))
			{
				//计算任何伤害的加减
				if(skillBase.bIsMagic)
				{
					// Caster damage bonus minus target damage reduction, in ten-thousandths, e.g.
					// 1500 against 500 gives 0.1.
					dmgAddCoef = (owner.GetMgDmgAdd() - enemy.GetMgDmgRdc()) / 10000f;
				}else{
					dmgAddCoef = (owner.GetPhDmgAdd() - enemy.GetPhDmgRdc()) / 10000f;
				}
			}

			if(IsHealSkill(enemy))
			{
				dmgAddCoef = owner.GetHealEffect() / 10000f;
			}
			
			if(skillBase.bIsMagic)
			{
				def = enemy.GetMdef() - owner.GetIgnoreMgDef();
			}else{
				def = enemy.GetPhDef() - owner.GetIgnorePhDef();
			}
			
			if(IsHurtSkill(enemy))
			{
				// Damage times dmg/(dmg + 8*def) times (1 + factor), with the multiplier capped at
				// 3 and the denominator at least 1, e.g. 330 against defence 20 with factor 0.1
				// gives about 0.741 times 330, or 244.
				realDmg = Convert.ToInt32(Math.Min(3d, realDmg/Math.Max(1,realDmg + def * 8) * (1 + dmgAddCoef)) * realDmg);
			}else if(IsHealSkill(enemy))
			{
				//加上对方受治疗效果
				realDmg = Convert.ToInt32(realDmg*(1 + dmgAddCoef) * (1 - enemy.GetBeHealEffect() / 10000f));
			}else{
				realDmg = Convert.ToInt32(realDmg * (1 + dmgAddCoef));
			}
			
			return realDmg;
		}
		
		/// <summary>
		/// Flying skills are never interruptible; otherwise channelFlag decides.
		/// </summary>
		public virtual bool CanInterrupt()
		{
			//远程技能或者吟唱技能可以被打断
			if(skillBase.flySpeed > 0) 
			{
				return false;
			}
			
			return skillBase.channelFlag;
		}
	}
	
	/// <summary>
	/// Revives a dead ally at most once per fight until ResetData.
	/// </summary>
	public class SkillRelive : Skill
	{
		/// <summary>
		/// Besides the base checks and the one-use flag, SelectTarget runs here to test that a
		/// revivable target exists, which overwrites targetList as a side effect.
		/// </summary>
		public override bool CanCast(bool preTest)
		{
			if(!base.CanCast(preTest))
			{
				return false;
			}
			
			if(bAlreadyUse) return false;
			
			//没人死
			SelectTarget();

			if(targetList.Count > 0)
				return true;

			return false;
		}
		
		public override void ResetData()
		{
			base.ResetData();
			
			bAlreadyUse = false;
		}
		
		/// <summary>
		/// Living targets are ignored. The revived target gets specail param 0 percent of max HP,
		/// e.g. 50 means half. It moves from corpses back into its side's dictionary, and every
		/// unit on the other side has targetEntity cleared.
		/// </summary>
		public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
			if(!tar.IsDead()) return;

			base.Effect(tar, p);
			
			tar.ResetFightData(false,false);
			
            tar.hp = Convert.ToInt32(tar.GetMaxHp() * GetSpecialParam(0) / 100f);

			owner.fightCalc.corpses.Remove(tar.runtimeId);
			
			//clear the opposing side's targets
			if(tar.bIsAttacker)
			{
				// Dictionary.Add throws if this runtimeId is already in attackers, so the target
				// must have been removed from it when it died.
				owner.fightCalc.attackers.Add(tar.runtimeId,tar);
				
				foreach (FightEntity item in owner.fightCalc.defenders.Values)
				{
					FightEntity tmp = item;
					tmp.targetEntity = null;
				}
			}else{
				owner.fightCalc.defenders.Add(tar.runtimeId,tar);
				
				foreach (FightEntity item in owner.fightCalc.attackers.Values)
				{
					FightEntity tmp = item;
					tmp.targetEntity = null;
				}
			}
			//加入复活通知
			FightNodeRelive node = FightNode.Create((int)FightNodeType.RoleRelive,
            	owner.fightData.FetchHeartBeat()) as FightNodeRelive;
			node.runtimeId = tar.runtimeId;
			
			owner.fightData.AddNode(node);
			
			tar.BuildRefreshPropertyNode();
								
			bAlreadyUse = true;
		}
		
		private bool bAlreadyUse = false;
	}
	
	/// <summary>
	/// Heals the caster by specail param 0 percent of each landed hit, e.g. 200 damage with 30
	/// heals 60, and reports the heal in its own Damage node.
	/// </summary>
	public class SkillDmgAndHeal : Skill
	{
		public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
			base.Effect(tar, p);
			
			if(!p.bMiss)
			{
                int healValue = Convert.ToInt32(p.dmgValue * GetSpecialParam(0) / 100f);
				owner.AddHp(healValue);
				
				// Stamped one heartbeat after a fresh fetch, so the heal node sorts after the
				// current tick's nodes.
				FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage,
				                                        owner.fightCalc.fightData.FetchHeartBeat() + 1) as FightNodeDamage;
				
				node.atkruntimeId = owner.runtimeId;
				node.skillId = skillBase.skillId;
				node.buffId = 0;
				
				FightNodeDamage.dmgpack hurtInfo;
				hurtInfo.runtimeId = owner.runtimeId;
				hurtInfo.dmgValue = healValue;
				hurtInfo.newHp = owner.hp;
				hurtInfo.bMiss = false;
				hurtInfo.bCritical = false;
				hurtInfo.bIsHeal = true;
				hurtInfo.bAbsorb = false;
				hurtInfo.bImmune = false;
				hurtInfo.bMagic = true;
				hurtInfo.bResist = false;
				
				node.dmgList.Add(hurtInfo);
				
				owner.fightData.AddNode(node);
			}
		}
	}
	
	/// <summary>
	/// 沉格技能，有概率释放，节点不会驱动AI接下来释放技能
	/// 通过property的classatt的skillchenge部分，决定改变性格时有几率释放
	/// </summary>
	public class SkillChunGe : Skill
	{
		/// <summary>
		/// Never passes the normal cast check, so it is not cast through the usual CanCast path.
		/// </summary>
		public override bool CanCast(bool preTest)
		{
			return false;
		}
		
		/// <summary>
		/// Clears the public bAlreadyUse flag together with the base reset.
		/// </summary>
		public override void ResetData()
		{
			base.ResetData();
			bAlreadyUse = false;
		}
		
		public bool bAlreadyUse = false;
	}
	
	/// <summary>
	/// 斩杀的计算规则
	/// </summary>
	public class SkillZhanSha : Skill
	{
		/// <summary>
		/// Adds specail param 0 percent when the target is below 35% max HP, e.g. 400 with 50
		/// becomes 600; a miss stays 0.
		/// </summary>
		public override int CalDamage(FightEntity enemy,ref bool bMiss,ref bool bCritital)
		{
			int dmg = base.CalDamage(enemy, ref bMiss,ref bCritital);
			if(enemy.hp < enemy.GetMaxHp() * 0.35f)
			{
                dmg += Convert.ToInt32(dmg * GetSpecialParam(0) / 100f);
			}

			return dmg;
		}
	}
	
	/// <summary>
	/// 忍技能，战斗中只能使用一次
	/// </summary>
	public class SkillRen : Skill
	{
		/// <summary>
		/// One use per fight: the flag is checked before the base conditions and set in Effect once
		/// a hit lands, and ResetData clears it.
		/// </summary>
		public override bool CanCast(bool preTest)
		{
			if(bAlreadyUse)
			{
				return false;
			}
			return base.CanCast(preTest);
		}
		
		public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
			base.Effect(tar, p);

			bAlreadyUse = true;
			
		}
		
		public override void ResetData()
		{
			base.ResetData();
			
			bAlreadyUse = false;
		}
		
		public bool bAlreadyUse = false;
	}
	
	/// <summary>
	/// 剑灭技能：原始伤害与目标个数成反比
	/// </summary>
	public class SkillJianMie : Skill
	{
		/// <summary>
		/// Skips the hit, crit and defence steps; flat damage is split evenly by integer division
		/// across targetList, e.g. 1000 over 3 targets gives 333 each.
		/// </summary>
		public override int CalDamage(FightEntity enemy,ref bool bMiss,ref bool bCritital)
		{
			//原始伤害
			int dmg = GetDamageFix();
			
			dmg /= targetList.Count;
			
			return dmg;
		}
	}	

	/// <summary>
	///	清除军团能量之刃技能：直接攻击目标，造成X%公式计算的伤害
	/// </summary>
	public class SkillClearLegionEnerge : Skill
	{
		/// <summary>
		/// Zero when the caster is on the attacking side; otherwise specail param 0 percent of
		/// fightData.legionEnerge, e.g. 50 with 800 gives 400. Defence and crit still apply
		/// afterward.
		/// </summary>
		public override double CalDamageBeforeDefence(FightEntity enemy)
		{
			double rawDmg;
			
			if(owner.bIsAttacker)
			{
				//玩家是攻击方，这个技能无效
				rawDmg = 0;
			}else{
				//玩家是防守方，攻击施放方的全部军团之力
				rawDmg = GetSpecialParam(0) / 100f * owner.fightData.legionEnerge;
			}

			return rawDmg;
		}
		
		/// <summary>
		/// The legion energy is emptied after a landed hit, so later hits in the same cast compute
		/// 0 raw damage.
		/// </summary>
		public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
			base.Effect(tar, p);
			owner.fightData.legionEnerge = 0;
		}
	}
	
	/// <summary>
	///	冰霜冲击技能：直接攻击目标，造成X%的最大生命值的伤害
	/// </summary>
	public class SkillBingShuangChongJi : Skill
	{
		/// <summary>
		/// Raw damage is specail param 0 percent of the target's max HP, e.g. 10 with 5000 gives
		/// 500, then goes through the normal defence, crit and fix steps.
		/// </summary>
		public override double CalDamageBeforeDefence(FightEntity enemy)
		{
            double rawDmg = GetSpecialParam(0) / 100f * enemy.GetMaxHp();
			return rawDmg;
		}
	}	
	
	public class SkillLingHunRanShao : Skill
	{
		/// <summary>
		/// Returns specail param 0 percent of the target's max HP directly, skipping the hit, crit
		/// and defence steps.
		/// </summary>
		public override int CalDamage(FightEntity enemy,ref bool bMiss,ref bool bCritital)
		{
            return Convert.ToInt32(GetSpecialParam(0) / 100f * enemy.GetMaxHp());
		}
		public override void Effect(FightEntity tar, FightNodeDamage.dmgpack p)
		{
			base.Effect(tar, p);
			// Raises atk by specail param 1 percent of its current value on every landed hit, so
			// the gains compound, e.g. 200 with 10 becomes 220 and then 242.
			owner.prop.atk += Convert.ToInt32(GetSpecialParam(1) / 100f * owner.prop.atk);
		}
	}
}

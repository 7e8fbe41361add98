/*
 * Implements legion skills in a fight. CreateByID maps a skill id to a subclass, and Init or
 * InitInterAct binds that instance to a LegionSkillInfo row and the FightData. The static helpers
 * unlock techs and look up their levels in UserData.legionTechDic. A cast goes through CanCast and
 * then Cast, which spends energy and stamps the cooldown; in the subclasses shown, Cast also fills
 * targets and records a cast node. TryToEffect reports when the count of its calls passes
 * baseInfo.delay, Effect then applies heals, damage, buffs or interrupts to the shared targets
 * list, and OnCastEnd clears casting. CastLegionSkill is a small cast record that round-trips
 * through a binary stream.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace FenvaLia
{
	/// <summary>
	/// Pack writes heartbeat, skillID and interact as an Int32, an Int32 and a Boolean, and Restore
	/// reads them back in that same order, so the two methods must change together or the stream
	/// misaligns.
	/// </summary>
	public class CastLegionSkill
	{
		public int heartbeat = 0;
		public int skillID = 0;
		public bool interact = false;
		
		public void Pack(BinaryWriter bw)
		{
			bw.Write(heartbeat);
			bw.Write(skillID);
			bw.Write(interact);
		}
		
		public void Restore(BinaryReader br)
		{
			heartbeat = br.ReadInt32();
			skillID = br.ReadInt32();
			interact = br.ReadBoolean();
		}
	}


    public class LegionSkill 
    {
        /// <summary>
        /// Row chosen by Init or InitInterAct; GetCD, CanCast and Cast dereference it, so one of
        /// those methods must have set it first.
        /// </summary>
        public LegionSkillInfo baseInfo = null;
        /// <summary>
        /// Casts since the last Init, InitInterAct or ResetCount; CanCast only consults it for
        /// interact skills, where any value above 0 blocks further casts.
        /// </summary>
        int useCount = 0;
        /// <summary>
        /// Set by Cast and cleared only by OnCastEnd; while it is true CanCast refuses, so a skill
        /// cannot start again mid-cast.
        /// </summary>
        public bool casting = false;
            
        public FightData fightData = null;

        /// <summary>
        /// Chooses sides: for the attacker, its own units come from fc.attackers and its enemies
        /// from fc.defenders, and the reverse holds for the defender.
        /// </summary>
        public bool bIsAttacker = false;
        /// <summary>
        /// Heartbeat of the last Cast from FetchFightHeartBeat; 0 means no cast yet and disables
        /// the cooldown check.
        /// </summary>
        int lastUseTick = 0;

        /// <summary>
        /// Built by the subclass Cast and read by Effect, so Effect needs a preceding Cast; the
        /// base Cast leaves it untouched.
        /// </summary>
        public List<FightEntity> targets;
    	
    	/// <summary>
    	/// True after InitInterAct: the skill then ignores energy and cooldown and may be cast once
    	/// per ResetCount.
    	/// </summary>
    	public bool interAct = false;

        /// <summary>
        /// Several ids share one class, and 1251, 1253 and any unlisted id give null. The new
        /// instance has no baseInfo or fightData until Init or InitInterAct runs.
        /// </summary>
        public static LegionSkill CreateByID(int id)
        {
            switch (id)
            {
                case 1204:
                case 1218:
                    return new LegionSkillHeal();
                case 1202:
                case 1203:
				case 1210:
                    return new LegionSkillAoe();
                case 1207:
                    return new LegionSkillHeroSkill();
                case 1205:
                case 1206:
				case 1219:
                    return new LegionSkillBuff();
                case 1208:
                case 1209:
				case 1217:
                    return new LegionSkillDebuff();
                case 1211:
                    return new LegionSkillInterrupt();
                case 1212:
                    return new LegionSkillStopAttack();
				case 1213:
				case 1214:
				case 1215:
				case 1216:
					return new LegionSkillClearSelfDebuff();
                
                case 1257:
                    return new LegionSkillSprite_DropItem();
                case 1250:
                    return new LegionSkillSprite_SelfSingleHp();
                case 1252:
                    return new LegionSkillSprite_EnemySingleHp();
                case 1254:
                case 1255:
                    return new LegionSkillSprite_EnemySingleStopBuff();
                case 1256:
                    return new LegionSkillSprite_SelfSingleHeal();
                case 1251:
                case 1253:
                default:
                    return null;
            }
        }

        
		/// <summary>
		/// Unlocks at level 1 every tech from LegionSkillInfo.ids that the user lacks and now
		/// qualifies for, writes it into ud.legionTechDic and returns the newly added ids. Because
		/// known ids are skipped, a second call returns only techs unlocked since the first, and
		/// the list is empty when nothing new qualifies.
		/// </summary>
		public static List<int> ActiveLegionSkill(UserData ud)
		{
			List<int>	activeids = new List<int>();
			foreach (int id in LegionSkillInfo.ids)
			{

					// Techs already in the dictionary keep their level and are not reported again.
					if (ud.legionTechDic.ContainsKey(id))
					{
						continue;
					}
				    // Level 1 of a tech uses table key id*100, the same keying as
				    // GetLegionSkillID with level 1.
				    int skillID = id*100;

					if (!LegionSkillInfo.table.ContainsKey(skillID))
					{
						continue;
					}
					LegionSkillInfo legionSkillInfo = LegionSkillInfo.table[skillID];
					// Player level must reach needLevel; with needLevel 10 and ud.level 9 the tech
					// is skipped on this call.
					if (legionSkillInfo.needLevel > ud.level)
					{
						continue;
					}
					// Only rows with interact 0 unlock here.
					if (legionSkillInfo.interact != 0)
					{
						continue;
					}
					// Every hero in needHeroes must be among ud.roles; one missing hero skips the
					// tech, and an empty list imposes nothing.
					if (legionSkillInfo.needHeroes.Count > 0)
					{
						bool noActive = false;
						foreach (int heroID in legionSkillInfo.needHeroes)
						{
							if (!ud.roles.ContainsKey(heroID))
							{
								noActive = true;
								break;
							}
						}
						if (noActive)
						{
							continue;
						}
					}
					// Mutates the caller's UserData: the tech starts at level 1, which
					// GetLegionSkillID and Init map to key id*100.
					ud.legionTechDic.Add(id, 1);
					activeids.Add(id);
				}
				
			return activeids;
		}
		
		/// <summary>
		/// Gets the legion skill ID.
		/// </summary>
		/// <returns>
		/// The legion skill ID, or 0 if the tech is not learned.
		/// </returns>
		/// <param name='ud'>
		/// User data.
		/// </param>
		/// <param name='techType'>
		/// Tech type.
		/// </param>
		public static int GetLegionSkillID(UserData ud,int techType)
		{
			if (!ud.legionTechDic.ContainsKey(techType))
			{
				return 0;
			}
			if (ud.legionTechDic[techType] < 1)
			{
				return 0;
			}
			// Level n of a tech is stored at key techType*100 + n - 1, so techType 5 at level 3
			// gives 502.
			return (techType*100 + ud.legionTechDic[techType] - 1);
		}
		
        /// <summary>
        /// Binds the skill to the user's learned level of tech id and resets useCount, lastUseTick
        /// and interAct. A missing tech or level 0 returns before anything is assigned, leaving
        /// baseInfo, fightData and the counters as they were.
        /// </summary>
        public void Init(UserData ud,int id, FightData fd, bool _bIsAttacker)
        {
        	
        	if (!ud.legionTechDic.ContainsKey(id))
			{
				return;
			}
            int level = ud.legionTechDic[id];	
        	if (level == 0)
        	{
        		return;
        	}
        	
            // Level 2 of tech 12 reads key 1201, the same key GetLegionSkillID would return.
            baseInfo = LegionSkillInfo.table[id*100+level-1];
            
            fightData = fd;
            useCount = 0;
            bIsAttacker = _bIsAttacker;
            
            lastUseTick = 0;
			interAct = false;
        }

        /// <summary>
        /// Binds the level 1 row without consulting ud and marks the skill interAct, so CanCast
        /// limits it to one use with no energy or cooldown check.
        /// </summary>
        public void InitInterAct(UserData ud,int id, FightData fd,bool _bIsAttacker)
		{
			int level = 1;
			baseInfo = LegionSkillInfo.table[id*100+level-1];
            fightData = fd;
            useCount = 0;
            bIsAttacker = _bIsAttacker;

            lastUseTick = 0;
			interAct = true;
		}

        public int GetCD()
        {
            return baseInfo.cd;
        }

        /// <summary>
        /// Refuses while casting. Interact skills pass while useCount is 0. Other skills need
        /// legionEnerge of at least baseInfo.energe and an expired cooldown. Some subclasses add
        /// target checks after this.
        /// </summary>
        public virtual bool CanCast()
        {
            if (casting)
            {
                return false;
            }
			
			if (interAct)
			{
				if (useCount > 0)
				{
					return false;
				}
			}
			else
			{		
				int energeNeed = baseInfo.energe;
				if (fightData.legionEnerge < energeNeed)
				{
					return false;
				}
				
				// Cooldown example: lastUseTick 100, cd 30 and heartbeat 120 give 130 > 120, which
				// blocks; from heartbeat 130 on it passes. The lastUseTick > 0 guard lets the
				// first cast through at any time.
				if (lastUseTick > 0 && lastUseTick + baseInfo.cd > fightData.FetchFightHeartBeat())
				{
					return false;
				}
			}

            return true;
        }

        /// <summary>
        /// Marks casting, spends energy for non-interact skills, counts the use and stamps
        /// lastUseTick. The subclasses shown call this first and then pick targets.
        /// </summary>
        public virtual void Cast()
        {
            casting = true;
        	if (!interAct)
        	{
				fightData.legionEnerge -= baseInfo.energe;
			}
            useCount++;
            lastUseTick = fightData.FetchFightHeartBeat();
        }

        /// <summary>
        /// Clears casting so CanCast can pass again, and restarts the delay counter for the next
        /// TryToEffect sequence.
        /// </summary>
        public void OnCastEnd()
        {
            tick = 0;
            casting = false;
        }

        /// <summary>
        /// Counts TryToEffect calls since the last OnCastEnd or ResetCount.
        /// </summary>
        int tick = 0;
        /// <summary>
        /// Returns true once the call count exceeds baseInfo.delay: with delay 2 the first two
        /// calls return false, and the third and later calls return true until tick is reset.
        /// </summary>
        public bool TryToEffect()
        {
            tick++;
            if (tick > baseInfo.delay)
            {
                return true;
            }
            return false;
        }
        public virtual void Effect()
        {}
        /// <summary>
        /// Clears the use count, cooldown stamp and delay counter, so the next CanCast sees a fresh
        /// skill; casting is left as it is.
        /// </summary>
        public void ResetCount()
        {
            useCount = 0;
            lastUseTick = 0;
            tick = 0;
        }
        /// <summary>
        /// Records a LegionSkillCast node at the current heartbeat with runtimeId 0 and the skill
        /// type. It lists only targets alive at this moment, and the node is added even when that
        /// list is empty.
        /// </summary>
        public void AddCastNodes(List<FightEntity> targets, Vector3 targetPos)
        {
            FightNodeAttack node = FightNode.Create((int)FightNodeType.LegionSkillCast, fightData.FetchHeartBeat()) as FightNodeAttack;
            node.runtimeId = 0;
            node.skillId = baseInfo.type;
            node.targetPos = targetPos;
            foreach (FightEntity fe in targets)
            {
                if (!fe.IsDead())
                    node.targetList.Add(fe.runtimeId);
            }
            fightData.AddNode(node);
        }

    }

    /// <summary>
    /// Heals every living unit on the caster's own side by a flat amount that grows with the
    /// player's level.
    /// </summary>
    public class LegionSkillHeal : LegionSkill
    {
        public override void Cast()
        {
            base.Cast();
            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        public override void Effect()
        {
            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = 0;
            node.skillId = 0;
            node.buffId = 0;
            foreach (FightEntity fe in targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                // paramValue 100, specialParams[0] 5 and player level 20 heal 100 + 5*20 = 200 per
                // unit.
                int rawV = baseInfo.paramValue + baseInfo.specialParams[0] * fightData.player.level;
                fe.AddHp(rawV);

                FightNodeDamage.dmgpack dp;
                dp.runtimeId = fe.runtimeId;
                dp.dmgValue = rawV;
                // newHp is read after AddHp, so the node carries the resulting hp.
                dp.newHp = fe.hp;
                dp.bMiss = false;
                dp.bCritical = false;
                dp.bIsHeal = true;
                dp.bAbsorb = false;
                dp.bImmune = false;
                dp.bMagic = true;
                dp.bResist = false;
                node.dmgList.Add(dp);
            }
            // The damage node is added only when at least one target was alive.
            if (node.dmgList.Count > 0)
            {
                fightData.AddNode(node);
            }
        }
    }

    // AOE
    public class LegionSkillAoe : LegionSkill
    {
        /// <summary>
        /// Targets the enemy side; SHANBENG and HEDAN cast at GetFightPos(fightStep, false, 1), and
        /// other types cast at Vector3.zero.
        /// </summary>
        public override void Cast()
        {
            base.Cast();

           
            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            Vector3 targetpos;
            if (baseInfo.type == (int)LegionSkillType.SHANBENG || baseInfo.type == (int)LegionSkillType.HEDAN)
            {
                targetpos = fightData.GetFightPos(fightData.fightStep, false, 1);
            }
            else
            {
                targetpos = Vector3.zero; 
            }
            AddCastNodes(targets, targetpos);
        }
        
        /// <summary>
        /// Deals the same level-scaled amount as the heal to each living enemy, then applies
        /// baseInfo.buffID when it is above 0.
        /// </summary>
        public override void Effect()
        {
            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = 0;
            node.skillId = 0;
            node.buffId = 0;
            foreach (FightEntity fe in targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                int rawV = baseInfo.paramValue + baseInfo.specialParams[0] * fightData.player.level;
                bool bImmune = false;
                // && binds tighter than ||, so this reads as a magic skill against a magic-immune
                // unit or a physical skill against a physically immune one; in either case the
                // recorded value is 0 and bImmune is set.
                if (baseInfo.bIsMagic && fe.IsImmuneMagic() || !baseInfo.bIsMagic && fe.IsImmunePhy())
                {
                    rawV = 0;
                    bImmune = true;
                }
         
                // TakeDmg is still called with 0 for immune units, and its result fills bAbsorb; a
                // unit at hp 0 or below then goes through OnDead.
                bool bAbsorb = fe.TakeDmg(rawV, true, false,baseInfo.type);
                if (fe.hp <= 0)
                {
                    fe.OnDead(null);
                }
                
                FightNodeDamage.dmgpack dp;
                dp.runtimeId = fe.runtimeId;
                dp.dmgValue = rawV;
                dp.newHp = fe.hp;
                dp.bMiss = false;
                dp.bCritical = false;
                dp.bIsHeal = false;
                dp.bAbsorb = bAbsorb;
                dp.bImmune = bImmune;
                dp.bMagic = baseInfo.bIsMagic;
                dp.bResist = false;
                node.dmgList.Add(dp);
            }
            if (node.dmgList.Count > 0)
            {
                fightData.AddNode(node);
            }
            // The buff pass calls IsDead again after the damage pass rather than reusing the first
            // check.
            if (baseInfo.buffID > 0)
            {
                foreach (FightEntity fe in targets)
                {
                    if (fe.IsDead())
                    {
                        continue;
                    }
                    fe.AddBuff(baseInfo.buffID,baseInfo.buffLevel,fe,true,baseInfo.type);
                }
            }
        }
    }

    public class LegionSkillHeroSkill : LegionSkill
    {
        public override void Cast()
        {
            base.Cast();

            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        /// <summary>
        /// Flags each living ally to cast now, with castNowEnhance taken from paramValue; the flag
        /// is SET when the unit already has a curSkill and SET2 when it has none.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                fe.bCastNow = true;
                fe.castNowEnhance = baseInfo.paramValue;
                if (fe.curSkill != null)
                {
                    fe.castNowFlag = (int)CAST_NOW_FLAG.SET;
                }
                else
                {
                    fe.castNowFlag = (int)CAST_NOW_FLAG.SET2;
                }
            }
        }
    }
        
    /// <summary>
    /// BUFF
    /// </summary>
    public class LegionSkillBuff : LegionSkill
    {
        public override void Cast()
        {
            base.Cast();

            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        /// <summary>
        /// Adds baseInfo.buffID at buffLevel to each living ally, passing the unit itself as the
        /// source and the skill type as the last argument.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                fe.AddBuff(baseInfo.buffID,baseInfo.buffLevel,fe,true,baseInfo.type);
            }
        }
    }

    /// <summary>
    /// DE_BUFF
    /// </summary>
    public class LegionSkillDebuff : LegionSkill
    {
        /// <summary>
        /// Uses the same targeting as LegionSkillAoe: the enemy side, with a GetFightPos target for
        /// SILENCE and TUIHUA.
        /// </summary>
        public override void Cast()
        {
            base.Cast();

            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            Vector3 targetpos;
            if (baseInfo.type == (int)LegionSkillType.SILENCE || baseInfo.type == (int)LegionSkillType.TUIHUA)
            {
                targetpos = fightData.GetFightPos(fightData.fightStep, false, 1);
            }
            else
            {
                targetpos = Vector3.zero;
            }
            AddCastNodes(targets, targetpos);
        }

        /// <summary>
        /// Makes the same AddBuff call as LegionSkillBuff, but on living enemies.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                fe.AddBuff(baseInfo.buffID,baseInfo.buffLevel,fe,true,baseInfo.type);
            }
        }
    }

    public class LegionSkillClearSelfDebuff : LegionSkill
    {
        public override void Cast()
        {
            base.Cast();
            
            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        /// <summary>
        /// Removes the buff whose id is specialParams[0] from each living ally.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                fe.DeleteBuff(baseInfo.specialParams[0]);
            }
        }
    }

    public class LegionSkillStopAttack : LegionSkill
    {
        /// <summary>
        /// On top of the base checks, both sides must exist and some enemy must have a magic or
        /// physical damage return above 0; an enemy side with no such unit blocks the cast.
        /// </summary>
        public override bool CanCast()
        {
            if (!base.CanCast())
            {
                return false;
            }
            if (fightData.fc.defenders == null || fightData.fc.attackers == null)
            {
                return false;
            }
            List<FightEntity> fes;
            if (bIsAttacker)
            {
                fes = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                fes = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            foreach (FightEntity fe in fes)
            {
                if (fe.GetMagicDamageReturn() > 0 || fe.GetPhyDamageReturn() > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The condition looks at enemies, but the targets are the caster's own side.
        /// </summary>
        public override void Cast()
        {
            base.Cast();
            
            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        /// <summary>
        /// For every own unit, ends an interruptible current skill through OnCastEnd(true) and adds
        /// baseInfo.buffID, with baseInfo.id as the last argument.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.curSkill != null && fe.curSkill.CanInterrupt())
                {
                    fe.curSkill.OnCastEnd(true);
                }
                fe.AddBuff(baseInfo.buffID, baseInfo.buffLevel, fe, true, baseInfo.id);
            }
        }
    }

    public class LegionSkillInterrupt : LegionSkill
    {

        /// <summary>
        /// Castable only when some enemy is in the middle of an interruptible skill; with no such
        /// enemy it returns false and no energy is spent.
        /// </summary>
        public override bool CanCast()
        {
            if (!base.CanCast())
            {
                return false;
            }
            if (fightData==null || fightData.fc == null || fightData.fc.defenders == null || fightData.fc.attackers == null)
            {
                return false;
            }
            List<FightEntity> fes;
            if (bIsAttacker)
            {
                fes = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                fes = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            foreach (FightEntity fe in fes)
            {
                if (fe.curSkill != null && fe.curSkill.CanInterrupt())
                {
                    return true;
                }
            }
            return false;
        }

        public override void Cast()
        {
            base.Cast();
            
            if (bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }

        /// <summary>
        /// Checks curSkill again at effect time, because an enemy may have finished or changed its
        /// skill during the delay; only skills still interruptible are stopped.
        /// </summary>
        public override void Effect()
        {
            foreach (FightEntity fe in this.targets)
            {
                if (fe.curSkill != null && fe.curSkill.CanInterrupt())
                {
                    fe.curSkill.OnCastEnd(true);
                }
            }
        }
    }



    /// <summary>
    /// Its Effect deals damage as a random percentage of each living target's max hp, with the same
    /// immunity and death handling as LegionSkillAoe. Subclasses that do not override Effect only
    /// choose targets in Cast.
    /// </summary>
    public class LegionSkillSprite : LegionSkill
    {

        public override void Effect()
        {
            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = 0;
            node.skillId = 0;
            node.buffId = 0;
            foreach (FightEntity fe in targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                // specialParams[0] and [1] bound the roll. A roll of 12 on a unit with 5000 max hp
                // deals 600, and integer division drops fractions, so 999 * 5 / 100 gives 49.
                int rand = fightData.FetchRandomValue(baseInfo.specialParams[0], baseInfo.specialParams[1]);
                int rawV = fe.GetMaxHp() * rand / 100;
                bool bImmune = false;
                if (baseInfo.bIsMagic && fe.IsImmuneMagic() || !baseInfo.bIsMagic && fe.IsImmunePhy())
                {
                    rawV = 0;
                    bImmune = true;
                }

                bool bAbsorb = fe.TakeDmg(rawV, true, false, baseInfo.type);
                if (fe.hp <= 0)
                {
                    fe.OnDead(null);
                }

                FightNodeDamage.dmgpack dp;
                dp.runtimeId = fe.runtimeId;
                dp.dmgValue = rawV;
                dp.newHp = fe.hp;
                dp.bMiss = false;
                dp.bCritical = false;
                dp.bIsHeal = false;
                dp.bAbsorb = bAbsorb;
                dp.bImmune = bImmune;
                dp.bMagic = baseInfo.bIsMagic;
                dp.bResist = false;
                node.dmgList.Add(dp);
            }
            if (node.dmgList.Count > 0)
            {
                fightData.AddNode(node);
            }
        }
    }

    /// <summary>
    /// Targets the single living ally missing the most hp and heals it by a random percentage of
    /// its max hp.
    /// </summary>
    public class LegionSkillSprite_SelfSingleHeal : LegionSkillSprite
    {
        public override void Cast()
        {
            base.Cast();

            if (!bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            FightEntity targetEntity = null;
            foreach (FightEntity fe in targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                if (targetEntity == null)
                {
                    targetEntity = fe;
                    continue;
                }
                // Strict < keeps the earlier unit on ties: allies missing 300, 500 and 500 hp pick
                // the first one missing 500.
                if (targetEntity.GetMaxHp() - targetEntity.hp < fe.GetMaxHp() - fe.hp)
                {
                    targetEntity = fe;
                    continue;
                }
            }
            // targets is rebuilt in place to hold only the chosen unit.
            targets.Clear();
            targets.Add(targetEntity);
            AddCastNodes(targets, Vector3.zero);
        }

        public override void Effect()
        {
            FightNodeDamage node = FightNode.Create((int)FightNodeType.Damage, fightData.FetchHeartBeat()) as FightNodeDamage;
            node.atkruntimeId = 0;
            node.skillId = 0;
            node.buffId = 0;
            foreach (FightEntity fe in this.targets)
            {
                if (fe.IsDead())
                {
                    continue;
                }
                // Uses the same percentage roll as the base Effect, but calls AddHp and marks the
                // entry as a heal.
                int rand = fightData.FetchRandomValue(baseInfo.specialParams[0], baseInfo.specialParams[1]);
                int rawV = fe.GetMaxHp() * rand/100; 
                fe.AddHp(rawV);
                FightNodeDamage.dmgpack dp;
                dp.runtimeId = fe.runtimeId;
                dp.dmgValue = rawV;
                dp.newHp = fe.hp;
                dp.bMiss = false;
                dp.bCritical = false;
                dp.bIsHeal = true;
                dp.bAbsorb = false;
                dp.bImmune = false;
                dp.bMagic = true;
                dp.bResist = false;
                node.dmgList.Add(dp);
            }
            if (node.dmgList.Count > 0)
            {
                fightData.AddNode(node);
            }
        }
    }

    public class LegionSkillSprite_SelfSingleHp : LegionSkillSprite
    {
        /// <summary>
        /// Picks one unit of the caster's own side by an index from FetchRandomValue(0, count). The
        /// pick does not check IsDead, but AddCastNodes and the inherited Effect skip dead units.
        /// </summary>
        public override void Cast()
        {
            base.Cast();
            targets = new List<FightEntity>();
            int allCount;
            int rand;
            List<FightEntity> entityLst;
            if (!bIsAttacker)
            {
                allCount = fightData.fc.defenders.Count;
                rand = fightData.FetchRandomValue(0,allCount);
                entityLst = new List<FightEntity>(fightData.fc.defenders.Values);
                targets.Add(entityLst[rand]);
            }
            else
            {
                allCount = fightData.fc.attackers.Count;
                rand = fightData.FetchRandomValue(0, allCount);
                entityLst = new List<FightEntity>(fightData.fc.attackers.Values);
                targets.Add(entityLst[rand]);
            }
            AddCastNodes(targets, Vector3.zero);
        }
    }

    public class LegionSkillSprite_SelfAllHp : LegionSkillSprite
    {
        /// <summary>
        /// Targets the whole own side and applies the inherited Effect to each living unit.
        /// </summary>
        public override void Cast()
        {
            base.Cast();

            if (!bIsAttacker)
            {
                targets = new List<FightEntity>(fightData.fc.defenders.Values);
            }
            else
            {
                targets = new List<FightEntity>(fightData.fc.attackers.Values);
            }
            AddCastNodes(targets, Vector3.zero);
        }
    }
    
    
}

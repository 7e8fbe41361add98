/*
 * Models one combatant in a tick-driven fight simulation, holding its stats, HP and MP, skills,
 * buffs, position and AI state. An entity is set up by CreateHero or CreateMonster, which copy
 * base properties, compute the action interval and build the skill list. OnEntityPushToFight then
 * resets its pools, applies inherent and aura buffs and attaches a fighting state. Each tick
 * OnHearbeat advances the current skill, the state and the buffs, while damage, healing and MP
 * changes flow through TakeDmg, SubHp, AddHp, AddMp and SubMp. Changes are reported by queuing
 * FightNode records on the shared FightData, and OnDead edits the attacker and defender
 * dictionaries held by FightCalc.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    public class FightEntity
    {
        public bool bSecondLeader = false;
        
		/// <summary>
		/// fightData is read from the calc here, so the calc must already hold it; entities built
		/// from the same FightCalc share both references.
		/// </summary>
		public FightEntity(FightCalc fd)
		{
			fightCalc = fd;
            fightData = fightCalc.fightData;
		}
        
        /// <summary>
        /// Sets the head start on the action bar, for team 1 only; other teams keep their current
        /// initActTime. Heroes in slots 1 to 5 and the monster in slot 1 read a per-slot constant,
        /// divide it by 100 in integer math and cap it at actInterval, so a constant of 2500 with
        /// actInterval 18 gives 25, capped to 18. Any other team-1 entity gets 0. The value reaches
        /// actTime only when ResetFightData later runs with needInitActTime set.
        /// </summary>
        void CalInitActTime()
        {
            if (teamindex == 1)
            {
                if (idxInTeam > 0 && idxInTeam <= 5 && bIsHero)
                {
                    initActTime = StaticData.GetConstVal("fight_initTime" + idxInTeam.ToString()) / 100;
                    if (actInterval < initActTime)
                    {
                        initActTime = actInterval;
                    }
                }
                else if (!bIsHero && idxInTeam == 1)
                {
                    initActTime = StaticData.GetConstVal("monsterfight_initTime" + idxInTeam.ToString()) / 100;
                    if (actInterval < initActTime)
                    {
                        initActTime = actInterval;
                    }
                }
                else
                {
                    initActTime = 0;
                }
            }
        }
        
        /// <summary>
        /// Speed plus twice haste is taken as a share of 80% of the hero table's freq, the
        /// remainder scales freq by 0.005, and the result is truncated and floored at 10. Example:
        /// freq 4000, speed 100, haste 50 gives 200/3200 = 0.0625, then 0.9375 × 4000 × 0.005 =
        /// 18.75, so 18. herodata must already be set, and speed reads prop alone, without
        /// buffProp.
        /// </summary>
        public void CalActInterval()
        {
            actInterval = Math.Max((int)((1 - ((GetSpeed() + GetHaste() * 2) / (HeroInfo.table[herodata.heroId].freq * 0.8f))) * HeroInfo.table[herodata.heroId].freq * 0.01f * 0.5f), 10);
        }
        
        /// <summary>
        /// Team and slot come from the roster position, and the guild skill bonus is picked by
        /// bIsAttacker, so that flag must be set before this call. An unknown hero id returns after
        /// HP and positions are set but before the interval, initial action time and skills are
        /// computed. Skills are added in table order when their level is at least 1, then the base
        /// skill; this order matters because CastSkill takes the first castable skill and
        /// CanCastActiveSkill inspects skills[0].
        /// </summary>
        public void CreateHero(HeroData hd, int _totalindex, Vector3 initPos, int ownerSerial)
        {
            owner_serial = ownerSerial;
            totalIndex = _totalindex;
            idxInTeam = UserData.GetIndexInSubTeamByPosition(totalIndex);
            teamindex = UserData.GetSubTeamByPosition(totalIndex);
            bAutoCast = false;
            level = hd.level;
            visualType = hd.heroId;
            // Recalculating on the HeroData first means the values taken by Clone below reflect
            // that recalculation.
            hd.CalcFightProperty();
            
            prop.Clone(hd.prop);
            
            if (bIsAttacker)
            {
                if (fightData.atkGuildSkillId > 0 && GuildSkill.table.ContainsKey(fightData.atkGuildSkillId))
                {
                    GuildSkill gs = GuildSkill.table[fightData.atkGuildSkillId];
                    prop.AddPropValueByID((PropertyID)gs.propId, gs.propValue);
                }
            }
            else
            {
                if (fightData.defGuildSkillId > 0 && GuildSkill.table.ContainsKey(fightData.defGuildSkillId))
                {
                    GuildSkill gs = GuildSkill.table[fightData.defGuildSkillId];
                    prop.AddPropValueByID((PropertyID)gs.propId, gs.propValue);
                }
            }
            // The check runs after the guild bonus and on the base prop.hp, not GetMaxHp, so
            // percent and buff HP are not counted.
            if (prop.hp <= 0)
            {
                throw new SystemException("Hero MaxHp Zero");
            }
            
            // This reset fills hp from GetMaxHp, but actTime takes initActTime before
            // CalInitActTime has run below, so the computed head start only applies when
            // OnEntityPushToFight resets the data again.
            ResetFightData(true, true);
            pos = initPos;
            posTarget = initPos;
            bIsHero = true;
            herodata = hd;
            standPostion = pos;
            bIdleMove = true;
            bFightNoChase = false;
            ResetAIType();
            // hurtHp is the damage threshold, a constant percent of max HP, at which TakeDmg sets
            // hurtTime; a constant of 20 on 5000 max HP gives 1000.
            hurtHp = Convert.ToInt32(StaticData.GetConstVal("impact_critical_value")*0.01f * GetMaxHp());
            if (!HeroInfo.table.ContainsKey(hd.heroId))
            {
                Console.WriteLine("Invalid Hero ID:{0}", hd.heroId);
                return;
            }
            
            CalActInterval();
            CalInitActTime();
            HeroInfo info = HeroInfo.table[hd.heroId];
            
            Skill skill;
            for (int i = 0; i < info.skillId.Length; i++)
            {
                // skillLevel is indexed in step with info.skillId, so it needs at least as many
                // entries.
                if (hd.skillLevel[i] < 1)
                    continue;
                if (SkillInfo.table.ContainsKey(info.skillId[i]))
                {
                    skill = SkillMgr.CreateById(info.skillId[i], hd.skillLevel[i], this);
                    
                    if (skill != null)
                    {
                        {
                            skills.Add(skill);
                        }
                        
                    }
                }
            }
            
			// When present in the skill table, the base skill is appended after all others at
			// level 1.
			if(SkillInfo.table.ContainsKey(info.skillBase))
			{
                skill = SkillMgr.CreateById(info.skillBase, 1, this);
                if (skill != null)
                {
                    {
                        skills.Add(skill);
                    }
                }
			}
            // hp2mpRate scales the MP gained per point of HP lost in TakeDmg.
            hp2mpRate = info.hp2mpRate;
        }
        
        /// <summary>
        /// index picks the team as index + 1 and the monster always takes slot 1, so index 2 gives
        /// teamindex 3 and totalIndex 11. Only index 0 lands on team 1, the one team CalInitActTime
        /// gives a head start. Monsters cast automatically, are always defenders, and take their
        /// chase, idle-move and AI settings from MonsterInfo.
        /// </summary>
        public void CreateMonster(MonsterInfo mi, int index, Vector3 _initPos)
        {
            teamindex = 1 + index;
            idxInTeam = 1;
            totalIndex = index * 5 + idxInTeam;
            level = mi.level;
            bIsHero = false;
            visualType = mi.monsterId;
            bAutoCast = true;
            
            prop.Clone(mi.prop);
            // The transform is applied to prop before any value is read from it by ResetFightData,
            // hurtHp or the interval formula.
            PropertyTransform.TransformMainToSub(mi.mainpropType, prop);
            ResetFightData(true, true);
            hurtHp = Convert.ToInt32(StaticData.GetConstVal("impact_critical_value") * 0.01f* GetMaxHp());
            initPos = _initPos;
            pos = _initPos;
            posTarget = pos;
            bIsAttacker = false;
            standPostion = pos;
            // Same shape as CalActInterval but without the 0.5 factor, so the same stats give
            // about twice the interval: freq 4000, speed 100, haste 50 gives 37 instead of 18. It
            // must precede CalInitActTime, which caps against it.
            actInterval = Math.Max((int)((1f - ((GetSpeed() + GetHaste() * 2f) / ((float)mi.freq * 0.8f))) * (float)mi.freq * 0.01f), 10);
            CalInitActTime();
            monsterinfo = mi;
            inherentBuffs = mi.inherentBuffs;
            hp2mpRate = mi.hp2mpRate;
            bFightNoChase = mi.fightNoChase;
            bIdleMove = mi.idleMove;
            // ResetAIType reads monsterinfo for non-heroes, so it has to follow the assignment
            // above.
            ResetAIType();

            Skill skill;
            foreach (SkillIDLevelAct sa in mi.skills)
            {
                if (SkillInfo.table.ContainsKey(sa.skillId))
                {
                    skill = SkillMgr.CreateById(sa.skillId, sa.skillLevel, this);
                    if (skill != null)
                    {
                        {
                            skills.Add(skill);
                        }
                    }
                }
            }
            
            // For stage 2005 and monster 10031, when the player's stages table has no 2005 entry,
            // skill 2187 is removed and skill 2243 is put at the front, so CastSkill considers it
            // first; FixDamage makes skill 2243 deal half the target's current HP.
            if (fightData.stagedata.stageId == 2005 && mi.monsterId == 10031)
            {
                if (!fightData.player.stages.ContainsKey(2005))
                {
                    Skill sk = GetSkillByIndex(2187);
                    if (sk != null)
                    {
                        skills.Remove(sk);
                    }
                    skill = SkillMgr.CreateById(2243, 1, this);
                    if (skill != null)
                    {
                        {
                            skills.Insert(0,skill);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only with first are hp and mp refilled: hp is GetMaxHp scaled by hpMaxRate in units of
        /// 1/10000, so 5000 on 2000 max HP gives 1000, and mp starts at mpInit. actTime becomes
        /// initActTime when needInitActTime is set and 0 otherwise, fightTick restarts at 0, and
        /// every skill is reset.
        /// </summary>
        public void ResetFightData(bool needInitActTime, bool first)
        {
            if(first)
            {
                float m = 0;
                m = hpMaxRate * 0.0001f;
                hp = Convert.ToInt32(GetMaxHp() * m);
                
                mp = mpInit;
            }
            roundTick = 1;
            actTime = 0;
            hurtTime = 0;
            fightTick = 0;
            if (needInitActTime)
            {
                actTime = initActTime;
            }
            
            foreach (Skill skill in skills)
            {
                skill.ResetData();
            }
        }
        
        /// <summary>
        /// A skill still in progress is finished through OnSkillDone, which also fires the stored
        /// skill-done callback.
        /// </summary>
        public void ClearFightData()
        {
            bReadyForFight = false;
            targetEntity = null;
            curState = null;
            ClearAllBuff();
            if (curSkill != null)
                OnSkillDone();
        }
        
        public void ClearAllBuff()
        {
            // Iterating a copy keeps the enumeration valid if OnEnd changes buffs; the list is
            // cleared afterwards whatever OnEnd did.
            List<Buff> copyBuffs = new List<Buff>(buffs);
            foreach(Buff buff in copyBuffs)
            {
                buff.OnEnd(false);
            }
            buffs.Clear();
        }
        
        /// <summary>
        /// Starts from an empty buff list, then applies each inherent buff and the buff of each
        /// aura skill, all with this entity as caster and no legion-skill source. Only
        /// CreateMonster fills inherentBuffs.
        /// </summary>
        public void InitialInherentBuffs()
        {
            ClearAllBuff();
            foreach (BuffIDLevelPair pair in inherentBuffs)
            {
                AddBuff(pair.buffId, pair.buffLevel, this, false, 0);
            }
            foreach (Skill skill in skills)
            {
                if(skill.skillBase.effectType == (int)SkillEffectType.Aura)
                {
					AddBuff(skill.GetBuffID(), skill.GetBuffLevel(), this, false, 0);
                }
            }
        }
        
        public bool IsStunned()
        {
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff b = buffs[i];
                if (b.IsStunBuff())
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// fightTick counts every call, even when dead or paused. A running skill keeps updating
        /// under a stun only if it cannot be interrupted, and the state heartbeat is skipped while
        /// stunned; both stop while gemPause is set or the entity is dead. Buffs update in every
        /// case, on a copy of the list.
        /// </summary>
        public void OnHearbeat()
        {
            fightTick ++;
		    if(!IsDead() && !gemPause)
		    {
                if (curSkill != null)
                {
                    if (!curSkill.CanInterrupt() || !IsStunned())
                        curSkill.Update();
                }
                if (curState != null)
                    if (!IsStunned())
			            curState.Heartbeat();
		    }
            
            List<Buff> copyBuffs = new List<Buff>(buffs);
            foreach (Buff buff in copyBuffs)
            {
                buff.Update();
            }
            
            // fightTick restarts at 0 in ResetFightData, so the first run is on the 50th call
            // after a reset.
            if(fightTick % 50 == 0)
            {
                OnFiveSeconds();
            }
        }
        
        /// <summary>
        /// With skill 2230, grants MP to every member of this entity's side, AddMp skipping dead
        /// ones. The amount is param0/12 per period, accumulated and rounded so fractions carry
        /// over: param0 30 gives 2.5, and periods 1 and 2 grant Convert.ToInt32(2.5) = 2, then 5 −
        /// 2 = 3. delta is the period count because this only runs when fightTick is a multiple of
        /// 50.
        /// </summary>
        void OnFiveSeconds()
        {
            Skill skill = GetSkillByIndex(2230);
            if(skill != null)
            {
                float ms = skill.GetSpecialParam(0) / 12f;
                
                int delta = fightTick / 50;
                int rev = Convert.ToInt32(ms * delta) - Convert.ToInt32(ms * (delta - 1));
                if (bIsAttacker)
                {
                    foreach (var item in fightCalc.attackers)
                    {
                        FightEntity pl = item.Value;
                        pl.AddMp(rev);
                    }
                }
                else
                {
                    foreach (var item in fightCalc.defenders)
                    {
                        FightEntity pl = item.Value;
                        pl.AddMp(rev);
                    }
                }
                
            }
        }
        
        /// <summary>
        /// Base HP raised by the summed percent in units of 1/10000, plus flat buff HP, rounded:
        /// prop.hp 1000 with 2000 percent and buffProp.hp 50 gives 1250.
        /// </summary>
        public int GetMaxHp()
        {
            return Convert.ToInt32(prop.hp * (1 + (prop.hpPercent + buffProp.hpPercent) * 0.0001f) + buffProp.hp);
		}
        
        /// <summary>
        /// The MP cap is fixed; CanCastActiveSkill requires mp to reach it.
        /// </summary>
        public int GetMaxMp()
        {
            return 1000;
        }
        
        public bool IsDead() { return hp <= 0; }
        
        /// <summary>
        /// Negative amounts and dead entities are ignored, so healing cannot revive; the result is
        /// clamped to GetMaxHp. Unlike AddMp, no refresh node is queued.
        /// </summary>
        public void AddHp(int val)
        {
            if (val < 0 || IsDead())
                return;
            
            if (hp + val > GetMaxHp())
            {
                hp = GetMaxHp();
            }
            else
                hp += val;
        }
        
		/// <summary>
		/// Zero and negative amounts are ignored and hp is clamped at 0. With SkillFangWanCaiNengSi
		/// whose bAlreadyUse is false, hp is kept at 1 or more; that flag is not set here. SubHp
		/// never calls OnDead, so callers check hp themselves.
		/// </summary>
		public void SubHp(int val)
        {
            if (val <= 0 || IsDead())
                return;
            hp -= val;
            if(hp < 0)
                hp = 0;
            Skill skill = GetSkillByIndex((int)SkillIndex.SkillIndex_FangWanCaiNengSi);  //濒死保护技能
            if(skill != null)
            {
                SkillFangWanCaiNengSi s = skill as SkillFangWanCaiNengSi;
                if(!s.bAlreadyUse)
                {
                    hp = Math.Max(1, hp);
                }
            }
        }
        
        /// <summary>
        /// Ignores negative amounts and dead entities, clamps to GetMaxMp, and queues a refresh
        /// node even when mp was already full.
        /// </summary>
        public void AddMp(int val)
		{
		    if (val < 0 || IsDead())
                return;
                
            if(mp + val > GetMaxMp())
            {
                mp = GetMaxMp();
            }
            else
                mp += val;
                
            BuildRefreshPropertyNode();
        }
        
        /// <summary>
        /// Zero and negative amounts and dead entities are ignored, mp floors at 0, and a refresh
        /// node is queued.
        /// </summary>
        public void SubMp(int val)
        {
            if (val <= 0 || IsDead())
                return;
            mp -= val;
            if(mp < 0)
                mp = 0;
                
            BuildRefreshPropertyNode();
        }
        
        /// <summary>
        /// Damage first drains the shield for its type, magic or physical, then the generic
        /// hpAbsorb: magic 300 against mdmgAbsorb 100 and hpAbsorb 50 removes 150 HP. A true result
        /// means part of the damage was absorbed. Death is not handled here; callers check hp and
        /// call OnDead.
        /// </summary>
        public bool TakeDmg(int val, Boolean isMagic, bool sourceHero, int sourceID)
		{
            int oriVal = val;
            if (isMagic)
            {
                if (mdmgAbsorb >= val)
                {
                    mdmgAbsorb -= val;
                    val = 0;
                }
                else
                {
                    val -= mdmgAbsorb;
                    mdmgAbsorb = 0;
                }
            }
            else
            {
                if (pdmgAbsorb >= val)
                {
                    pdmgAbsorb -= val;
                    val = 0;
                }
                else
                {
                    val -= pdmgAbsorb;
                    pdmgAbsorb = 0;
                }
            }
            
            if (hpAbsorb > 0)
            {
                if (hpAbsorb >= val)
                {
                    hpAbsorb -= val;
                    val = 0;
                }
                else
                {
                    val -= hpAbsorb;
                    hpAbsorb = 0;
                }
            }
            
			SubHp(val);
			// MP gained equals the share of max HP lost times hp2mpRate per 1000 of max MP: 200
			// damage on 2000 max HP with rate 500 gives 0.1 × 500 × 0.001 × 1000 = 50, and at
			// least 1 is granted even when everything was absorbed.
			float nextSpRate = (float)(val) / (float)(GetMaxHp()) * hp2mpRate * 0.001f * GetMaxMp();
			AddMp(Math.Max(1, (int)nextSpRate));
			// hurtTime is only set while it is 0, so further big hits do not extend a running hurt
			// period; ResetFightData clears it.
			if(val >= hurtHp && hurtTime == 0)
			{
				hurtTime = 3;
			}
            
			// The amount reported is the value after absorption.
			fightData.OnDamage(!bIsAttacker, val, sourceHero, sourceID);
            return val < oriVal;
		}
		
        /// <summary>
        /// TakeDmg does not consult this or IsImmuneMagic; callers decide whether to apply damage.
        /// </summary>
        public bool IsImmunePhy()
        {
            foreach(Buff buff in buffs)
            {
                if(buff.IsImmPhy())
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsImmuneMagic()
        {
            foreach (Buff buff in buffs)
            {
                if (buff.IsImmMagic())
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Each stat getter adds the buff contribution to the base prop, except GetSpeed, which
        /// reads prop.spe only.
        /// </summary>
        public float GetAttack() { return prop.atk + buffProp.atk;}
        
        public float GetMagicAttack() { return prop.mAtk + buffProp.mAtk; }
        
        public float GetPhDef() { return prop.phdef + buffProp.phdef; }
        
        public float GetMdef() { return prop.mgdef + buffProp.mgdef; }
        
        public float GetSpeed() { return prop.spe; }
        
        public float GetHaste() { return prop.haste + buffProp.haste; }
        
        public float GetHit() { return prop.hitrate + buffProp.hitrate; }
        
        public float GetDodge() { return prop.dodge + buffProp.dodge; }
        
        public float GetCritRate() { return prop.crit + buffProp.crit; }
        
        public float GetMagicCritRate() { return prop.mCrit + buffProp.mCrit; }
        
        public float GetIgnorePhDef() { return prop.ignorPhdef + buffProp.ignorPhdef; }
        
        public float GetIgnoreMgDef() { return prop.ignorMgdef + buffProp.ignorMgdef; }
        
        public float GetToughness() { return prop.toughness + buffProp.toughness; }
        
        public float GetPhDmgAdd() { return prop.phdmgAdd + buffProp.phdmgAdd; }
        
        public float GetMgDmgAdd() { return prop.mgdmgAdd + buffProp.mgdmgAdd; }
        
        public float GetPhDmgRdc() { return prop.phdmgReduce + buffProp.phdmgReduce; }
        
        public float GetMgDmgRdc() { return prop.mgdmgReduce + buffProp.mgdmgReduce; }
        
        public float GetHealEffect() { return prop.healEffect + buffProp.healEffect; }
        
        public float GetPhyDamageReturn() { return prop.phyDmgReturn + buffProp.phyDmgReturn; }
        
        public float GetMagicDamageReturn() { return prop.magicDmgReturn + buffProp.magicDmgReturn; }
        
        public float GetBeHealEffect() { return prop.beHealEffect + buffProp.beHealEffect; }
        
        public float GetHpRestore() { return prop.hpRestore + buffProp.hpRestore; }
        
        public float GetMpRestore() { return prop.mpRestore + buffProp.mpRestore; }
        
        /// <summary>
        /// Three on-death effects run first, then one of two paths. If the entity has skill 9999
        /// and no buff 9999 yet, it only gains buff 9999 and none of the removal steps run;
        /// FixDamage makes any damage against a carrier of buff 9999 equal 1. Otherwise the full
        /// death path runs.
        /// </summary>
        public void OnDead(FightEntity killer)
        {
            // The shared buff moves to the first living ally found; the
            // list is this entity's own side.
            Buff sharedSkillBuff = GetBuffByType((int)BuffIndex.BuffIndex_ManYanZuZhou);
            if(sharedSkillBuff != null)
            {
                List<FightEntity> allies;
                if (bIsAttacker)
                {
                    allies = new List<FightEntity>(fightCalc.attackers.Values);
                }
                else
                {
                    allies = new List<FightEntity>(fightCalc.defenders.Values);
                }
                foreach (var item in allies)
                {
                    FightEntity e = item;
                    if (e != this && !e.IsDead())
                    {
                        e.AddBuff(sharedSkillBuff.buffBase.buffId, sharedSkillBuff.buffLevel, sharedSkillBuff.caster, false, 0);
                        break;
                    }
                }
            }
            
            // Removes this entity's buff from every living enemy, matching the buff each
            // opponent receives on entering the fight.
            Skill toulongcaiqie = GetSkillByIndex(2264);
            if(toulongcaiqie != null)
            {
                List<FightEntity> enemys;
                if (bIsAttacker)
                {
                    enemys = new List<FightEntity>(fightCalc.defenders.Values);
                }
                else
                {
                    enemys = new List<FightEntity>(fightCalc.attackers.Values);
                }
                foreach(var item in enemys)
                {
                    FightEntity e = item;
                    if(!e.IsDead())
                    {
                        e.DeleteBuffByCaster(this, toulongcaiqie.GetBuffID());
                    }
                }
            }
            
            Skill goldSkill = GetSkillByIndex(9999);
            Buff cekongsha = GetBuffByType(9999);
            // Skill and buff share id 9999; a death with buff 9999 already present takes the full
            // path.
            if (goldSkill!=null && cekongsha==null)
            {
                AddBuff(9999,goldSkill.GetBuffLevel(), this,false,0);
            }
            else
            {
                
                
                // hpMaxRate returns to 10000 so a later ResetFightData refills to full; MP and
                // buffs are cleared, a refresh node is queued, and opponents targeting this entity
                // drop it.
                hpMaxRate = 10000;
                mp = 0;
                ClearAllBuff();
                BuildRefreshPropertyNode();
                FightEvent.OnMonsterDead(this);
                {
                    if (bIsAttacker)
                    {
                        foreach (var item in fightCalc.defenders.Values)
                        {
                            FightEntity d = item;
                            if (d.targetEntity == this)
                                d.targetEntity = null;
                        }
                    }
                    else
                    {
                        foreach (var item in fightCalc.attackers.Values)
                        {
                            FightEntity a = item;
                            if (a.targetEntity == this)
                                a.targetEntity = null;
                        }
                    }
                }
                
                // SkillChunGe fires at most once: it adds BuffChunGe with the skill's param0 as
                // hpPercent and marks the skill used.
                SkillChunGe skillChunGe = GetSkillByIndex((int)SkillIndex.SkillIndex_ChunGe) as SkillChunGe;
                if(skillChunGe != null && !skillChunGe.bAlreadyUse)
                {
                    BuffChunGe buffChunGe = AddBuff((int)BuffIndex.BuffIndex_ChunGe, 1, this, false, 0) as BuffChunGe;
                    buffChunGe.hpPercent = skillChunGe.GetSpecialParam(0);
                    skillChunGe.bAlreadyUse = true;
                }
                
                // With buff 3003 present the entity stays in its team dictionary and gets no kill
                // reward, corpse entry, drop or gold.
                if(GetBuffByType(3003) != null)
                {
                    return;
                }
                
                if (bIsAttacker)
                {
                    fightCalc.attackers.Remove(runtimeId);
                }
                else
                {
                    fightCalc.defenders.Remove(runtimeId);
                }
                
                // The killer gains a constant amount of MP, four times as much in stage 2001 while
                // the player's stages table has no 2001 entry; AddMp still caps at 1000.
                if (killer != null && !killer.IsDead())
                {
                    int addEnergy = StaticData.GetConstVal("kill_legion_grow_energy");
                    if (killer.fightData.stagedata != null && killer.fightData.stagedata.stageId == 2001 && !killer.fightData.player.stages.ContainsKey(2001))
                    {
                        addEnergy = addEnergy*4;
                    }
                    killer.AddMp(addEnergy);
                    
                }
                // Only heroes are kept as corpses, keyed by runtimeId, which must not already be a
                // key there.
                if (bIsHero)
                {
                    fightCalc.corpses.Add(runtimeId, this);
                }
                
                // Drops are keyed by runtimeId and queued at the current heartbeat; gold is added
                // only for monsters, as dropGold times multiGold.
                if(fightData.dropItemData.ContainsKey(runtimeId))
                {
                    FightNodeDrop dropNode = FightNode.Create((int)FightNodeType.DropItem, fightCalc.fightData.FetchHeartBeat()) as FightNodeDrop;
                    dropNode.runtimeId = runtimeId;
                    dropNode.dropItems = fightData.dropItemData[runtimeId];
                    fightData.AddNode(dropNode);
                }
                
                if(monsterinfo != null && monsterinfo.dropGold > 0)
                {
                    fightData.dropGold += monsterinfo.dropGold * fightData.multiGold;
                }
            }
        }
        
        /// <summary>
        /// Any existing buff can veto the id through RejectBuff, giving null. The same id from the
        /// same caster only refreshes. For the same id from another caster, a unique buff is
        /// replaced if the new level is higher and refreshed otherwise, keeping its caster; a
        /// non-unique buff lets the scan go on, so a separate stack is attached. buffId must exist
        /// in BuffInfo.table. Returns the active buff, or null when creation fails.
        /// </summary>
        public Buff AddBuff(int buffId, int level, FightEntity caster, bool byLegionSkill, int lsID)
        {
            foreach (Buff buff in buffs)
            {
                if(buff.RejectBuff(buffId))
                {
                    return null;
                }
            }
            Buff targetBuff = null;
            BuffInfo buffInfo = BuffInfo.table[buffId];
            int buffIdx;
            for (buffIdx = 0; buffIdx < buffs.Count; buffIdx++)
            {
                Buff buffItem = buffs[buffIdx];
                if(buffItem.buffBase.buffId == buffInfo.buffId && buffItem.caster == caster)
                {
                    buffItem.RefreshTime();
                    return buffItem;
                }
                else if (buffItem.buffBase.buffId == buffInfo.buffId)
                {
                    if (buffItem.buffBase.bUnique)
                    {
                        if (level > buffItem.buffLevel)
                        {
                            // The old buff is ended before the replacement attaches, and the
                            // replacement is appended at the end of the list.
                            buffItem.OnEnd(false);
                            // The legion-skill source is recorded on this replacement path and
                            // on a fresh buff below.
                            targetBuff = BuffMgr.CreateById(buffId, level);
                            if (targetBuff != null)
                            {
                                targetBuff.SetSourceLegionSkill(byLegionSkill, lsID);
                                targetBuff.OnAttach(caster, this);
                                buffs.Add(targetBuff);
                                return targetBuff;
                            }
                            else
                                return null;
                        }
                        else
                        {
                            buffItem.RefreshTime();
                            return buffItem;
                        }
                        
                    }
                }
            }
            
            // A fresh buff is reached when no same-id buff matched the caster and none was unique.
            targetBuff = BuffMgr.CreateById(buffId, level);
            if (targetBuff != null)
            {
                targetBuff.SetSourceLegionSkill(byLegionSkill, lsID);
                targetBuff.OnAttach(caster, this);
                buffs.Add(targetBuff);
                return targetBuff;
            }
            else
                return null;
        }
        
        /// <summary>
        /// Matches on both id and caster are collected first and ended afterwards with OnEnd(true),
        /// so the index loop never runs over a list OnEnd may change.
        /// </summary>
        public void DeleteBuffByCaster(FightEntity caster, int buffIndex)
        {
            List<Buff> rTable = new List<Buff>();
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff b = buffs[i];
                if (b.buffBase.buffId == buffIndex && b.caster == caster)
                    rTable.Add(b);
            }
            foreach (Buff ti in rTable)
                ti.OnEnd(true);
        }
        
        /// <summary>
        /// Ends only the first buff with that id, and with OnEnd(false), unlike DeleteBuffByCaster.
        /// </summary>
        public void DeleteBuff(int index)
        {
            Buff pb = GetBuffByType(index);
            if (pb != null)
            {
                pb.OnEnd(false);
            }
        }
        
        /// <summary>
        /// Returns the first buff in list order with that id, or null.
        /// </summary>
        public Buff GetBuffByType(int buffId)
        {
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff b = buffs[i];
                if (b.buffBase.buffId == buffId)
                {
                    return b;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Snapshots current and maximum HP and MP, plus actInterval as the tick field, stamped
        /// with the current heartbeat.
        /// </summary>
        public void BuildRefreshPropertyNode()
        {
            FightNodeRefresh refNode = FightNode.Create((int)FightNodeType.RefreshProperty, fightCalc.fightData.FetchHeartBeat()) as FightNodeRefresh;
            refNode.runtimeId = runtimeId;
            refNode.maxHp = GetMaxHp();
            refNode.hp = hp;
            refNode.maxMp = GetMaxMp();
			refNode.mp = mp;
            refNode.tick = actInterval;
            fightData.AddNode(refNode);
        }
        
        /// <summary>
        /// Returns false when the target is null or already within reach, and true with refPos set
        /// to a spot to move to. Reach is the shortest positive range among non-passive skills,
        /// 99999 if none, plus both radii. The move overshoots the gap by 10%: distance 500, range
        /// 300 and radii 50 each give a gap of 100, so refPos lies 110 units from standPostion
        /// toward the target.
        /// </summary>
        public bool CheckSkillRange(FightEntity target, ref UnityEngine.Vector3 refPos)
        {
            if (target == null)
                return false;
            
            int minRange = 99999;
            
            foreach (Skill skill in skills)
            {
                if (skill.IsPassiveSkill())
                    continue;
                if(skill.GetRange() > 0 && skill.GetRange() < minRange)
                {
                    minRange = skill.GetRange();
                }
            }
            
            float d =  Vector3.Distance(target.standPostion, standPostion);
            
            if(d <= minRange + target.GetRadius() + GetRadius())
            {
                return false;
            }
            
            float delta = d - (minRange + target.GetRadius() + GetRadius());
            
            refPos = Vector3.MoveTowards(standPostion, target.standPostion, delta * 1.1f);
            // In PVE, entities on team 2 and above spread sideways: slots below rangeDefHeroCount
            // shift along one perpendicular of the target-to-refPos line and slots above it along
            // the other, by min(20, gap) per slot away from that middle slot. With middle 3, slot
            // 1 and gap 100 the shift is 40. The perpendicular is built in the x-y plane with z
            // set to 0.
            if (StaticData.IsPVEFight(fightData.type))
            {
                if (teamindex > 1)
                {
                    int mid = fightData.rangeDefHeroCount;
                    float offset = Math.Min(20, delta);
                    if (idxInTeam < mid)
                    {
                        Vector3 unit = refPos - target.standPostion;
                        Vector3 normal = new Vector3(unit.y, -unit.x, 0);
                        refPos += normal.normalized * offset * (mid - idxInTeam);
                    }
                    else if (idxInTeam > mid)
                    {
                        Vector3 unit = refPos - target.standPostion;
                        Vector3 normal = new Vector3(-unit.y, unit.x, 0);
                        refPos += normal.normalized * offset * (idxInTeam - mid);
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// The hold state stores the current state as its nextState before AttachEntity replaces
        /// it.
        /// </summary>
        public void Hold(int tick)
        {
            new EntityStateHold()
            {
                nextState = curState,
                tick = tick
            }.AttachEntity(this);
        }
        
        public void Talk(int msgId, int delay)
        {
            // The node is stamped delay heartbeats after the current one.
            FightNodeMonsterTalk talkNode = FightNode.Create((int)FightNodeType.MonsterTalk, fightData.FetchHeartBeat() + delay) as FightNodeMonsterTalk;
            talkNode.runtimeId = runtimeId;
            talkNode.messageId = msgId;
            fightData.AddNode(talkNode);
        }
        
        public void CameraFocus(int delay)
        {
            FightNodeSimpleInt camFocusNode = FightNode.Create((int)FightNodeType.CameraFocus, fightData.FetchHeartBeat()+delay) as FightNodeSimpleInt;
            camFocusNode.value = runtimeId;
            fightData.AddNode(camFocusNode);
        }
        
        /// <summary>
        /// The state node takes its heartbeat before the reset and buff steps but is queued last,
        /// after the create node. ResetFightData here applies hpMaxRate and initActTime. Inherent
        /// buffs go on before OnEnterFight because InitialInherentBuffs starts with ClearAllBuff,
        /// which would otherwise remove the buffs opponents just placed.
        /// </summary>
        public void OnEntityPushToFight()
        {
            fightData.AddCreateNode(this, false);
            
            FightNodeState refNode = FightNode.Create((int)FightNodeType.EntityFightState, fightData.FetchHeartBeat()) as FightNodeState;
            
            refNode.state = (int)STATETYPE.FIGHT;
            ResetFightData(true, true);
            InitialInherentBuffs();
            OnEnterFight();
            EntityStateFight fight = new EntityStateFight();
            fight.AttachEntity(this);
            
            refNode.entitys.Add(runtimeId);
            fightData.AddNode(refNode);
        }
        
        public void RestoreHpMp()
        {
            // Restore values are truncated to int; AddHp and AddMp drop negatives and skip dead
            // entities.
            AddHp((int)GetHpRestore());
            AddMp((int)GetMpRestore());
        }
        
        /// <summary>
        /// Appends follow-up effects to node.dmgList after this entity deals damage. Skill 2174
        /// heals param1 when HP is under param0 percent of max, and skill 2186 heals param0 after a
        /// critical magic hit. The heal packs report the requested amount, not what AddHp restored
        /// after its cap.
        /// </summary>
        public void OnDealDamage(Skill skill, FightEntity target, FightNodeDamage node, FightNodeDamage.dmgpack pack)
        {
            Skill qiekuai = GetSkillByIndex(2174);
            if (qiekuai != null)
            {
                if (hp < GetMaxHp() * qiekuai.GetSpecialParam(0) * 0.01f)
                {
                    int src = (int)qiekuai.GetSpecialParam(1);
                    AddHp(src);
                    FightNodeDamage.dmgpack dmag;
                    dmag.runtimeId = runtimeId;
                    dmag.dmgValue = src;
                    dmag.newHp = hp;
                    dmag.bMiss = false;
                    dmag.bCritical = false;
                    dmag.bIsHeal = true;
                    dmag.bAbsorb = false;
                    dmag.bImmune = false;
                    dmag.bMagic = true;
                    dmag.bResist = false;
                    node.dmgList.Add(dmag);
                }
            }
            
            
            if(pack.bCritical && pack.bMagic)
            {
                Skill jinggang = GetSkillByIndex(2186);
                if(jinggang != null)
                {
                    int src = (int)jinggang.GetSpecialParam(0);
                    AddHp(src);
                    FightNodeDamage.dmgpack dmag;
                    dmag.runtimeId = runtimeId;
                    dmag.dmgValue = src;
                    dmag.newHp = hp;
                    dmag.bMiss = false;
                    dmag.bCritical = false;
                    dmag.bIsHeal = true;
                    dmag.bAbsorb = false;
                    dmag.bImmune = false;
                    dmag.bMagic = true;
                    dmag.bResist = false;
                    node.dmgList.Add(dmag);
                }
            }
            
            // After skill 2060, skill 2224 deals param0 more damage to a living target and runs
            // OnDead if its HP reaches 0; the pack reports param0 even if absorption reduced it,
            // with bAbsorb set in that case.
            if(skill.skillBase.skillId == 2060)
            {
                if(!target.IsDead())
                {
                    Skill shengzhuang = GetSkillByIndex(2224);
                    if(shengzhuang != null)
                    {
                        int src = (int)shengzhuang.GetSpecialParam(0);
                        bool absorb = target.TakeDmg(src, shengzhuang.skillBase.bIsMagic, true, visualType);
                        
                        if (target.hp <= 0)
                        {
                            target.OnDead(this);
                        }
                        
                        FightNodeDamage.dmgpack dmp;
                        dmp.runtimeId = target.runtimeId;
                        dmp.dmgValue = src;
                        dmp.newHp = target.hp;
                        dmp.bCritical = false;
                        dmp.bMiss = false;
                        dmp.bIsHeal = false;
                        dmp.bAbsorb = absorb;
                        dmp.bImmune = false;
                        dmp.bMagic = shengzhuang.skillBase.bIsMagic;
                        dmp.bResist = false;
                        node.dmgList.Add(dmp);
                    }
                }
            }
            
            if(skill.skillBase.skillId == 2210)
            {
                if(!target.IsDead())
                {
                    Skill shousheng = GetSkillByIndex(2233);
                    if(shousheng != null)
                    {
                        // param0 serves both as the threshold for a draw from FetchRandomValue(1,
                        // 100) and as the damage amount, and a hit also applies the skill's buff
                        // to the target.
                        if (fightData.FetchRandomValue(1, 100) < shousheng.GetSpecialParam(0))
                        {
                            int src = (int)shousheng.GetSpecialParam(0);
                            bool absorb = target.TakeDmg(src, shousheng.skillBase.bIsMagic, true, visualType);

                            if (target.hp <= 0)
                            {
                                target.OnDead(this);
                            }

                            FightNodeDamage.dmgpack dmp;
                            dmp.runtimeId = target.runtimeId;
                            dmp.dmgValue = src;
                            dmp.newHp = target.hp;
                            dmp.bCritical = false;
                            dmp.bMiss = false;
                            dmp.bIsHeal = false;
                            dmp.bAbsorb = absorb;
                            dmp.bImmune = false;
                            dmp.bMagic = shousheng.skillBase.bIsMagic;
                            dmp.bResist = false;
                            node.dmgList.Add(dmp);
                            
                            target.AddBuff(shousheng.GetBuffID(), shousheng.GetBuffLevel(), this, false, 0);
                        }
                    }
                }
            }
            if(skill.skillBase.skillId == 2207)
            {
                Skill zhuojiao = GetSkillByIndex(2208);
                if(zhuojiao != null)
                {
                    // The draw runs over CONST.TEN_THOUSAND, so GetBuffRate is read in those
                    // units.
                    if(fightData.FetchRandomValue(1,CONST.TEN_THOUSAND) < zhuojiao.GetBuffRate())
                    {
                        target.AddBuff(zhuojiao.GetBuffID(), zhuojiao.GetBuffLevel(), this, false, 0);
                    }
                }
            }
        }
        
        /// <summary>
        /// The first matching rule wins: skill 2180 adds param0 when the target is under 30% of max
        /// HP; skills 2243 and 2244 deal half the target's current HP in integer division, so 7
        /// gives 3; a target with buff 9999 takes exactly 1; otherwise ori_dmg is returned. Because
        /// the 2180 check comes first, its bonus also reaches targets carrying buff 9999.
        /// </summary>
        public double FixDamage(FightEntity target, double ori_dmg, Skill skill, Buff buff)
        {
            Skill sk = GetSkillByIndex(2180);
            if(sk != null)
            {
                if(target.hp < target.GetMaxHp() * 0.3f)
                {
                    return ori_dmg + sk.GetSpecialParam(0);
                }
            }
            if (skill != null)
			{
                if (skill.skillBase.skillId == 2243 || skill.skillBase.skillId == 2244)
                {
                    return target.hp/2;
                }
                
			}
            
            Buff b = target.GetBuffByType(9999);
            if(b != null)
            {
                return 1;
            }
            
            return ori_dmg;
        }
        
        /// <summary>
        /// Null and dead opponents are skipped; each other opponent holding skill 2264 puts that
        /// skill's buff on this entity, with the opponent as caster.
        /// </summary>
        public void OnEnterFight()
        {
            Dictionary<int, FightEntity> opponents;
            if (bIsAttacker)
                opponents = fightCalc.defenders;
            else
                opponents = fightCalc.attackers;
            
            foreach (var item in opponents.Values)
            {
                FightEntity pl = item;
                if (pl == null)
                    continue;
                if (pl.IsDead())
                    continue;
                
                Skill toulong = pl.GetSkillByIndex(2264);    //偷龙转凤
                if (toulong != null)
                    AddBuff(toulong.GetBuffID(), toulong.GetBuffLevel(), pl, false, 0);
            }
        }
        
        public FightCalc fightCalc;
        public FightData fightData;
        /// <summary>
        /// Key in FightCalc's attacker, defender and corpse dictionaries and in dropItemData, and
        /// the id carried by each node this entity queues.
        /// </summary>
        public int runtimeId;
        public int owner_serial;
        public bool bLeader;
        public int idxInTeam;
        /// <summary>
        /// Team 1 is the only team CalInitActTime handles and the one IsMeleeUnit reports; monsters
        /// use index + 1.
        /// </summary>
        public int teamindex;
        public int totalIndex;
        public int hp;
        public int mp;
        public int visualType;
        
        public FightEntity targetEntity = null;
		/// <summary>
		/// Overrides AI targeting in FindTarget for as long as it is alive.
		/// </summary>
		public FightEntity forceTarget = null;
		public bool bReadyForFight = false;
        public bool bIsAttacker = false;
        public int roundTick = 0;
        public HeroData herodata = null;
        public MonsterInfo monsterinfo = null;
        public bool bCastNow = false;
        /// <summary>
        /// Advanced by UpdateCastNowFlag after each finished skill.
        /// </summary>
        public int castNowFlag = 0;
        public int castNowEnhance = 0;
        
        public int spd = 250;
        /// <summary>
        /// Used until CreateHero or CreateMonster computes it; both formulas floor at 10.
        /// </summary>
        public int actInterval = 20;
        public int actTime = 0; //行动条
        /// <summary>
        /// Set to 3 by TakeDmg on a hit of at least hurtHp, cleared by ResetFightData.
        /// </summary>
        public int hurtTime = 0;
        
        /// <summary>
        /// Order matters: CastSkill and CastActiveSkill take the first match and CanCastActiveSkill
        /// reads skills[0].
        /// </summary>
        public List<Skill> skills = new List<Skill>();
        public List<Buff> buffs = new List<Buff>();
        public List<BuffIDLevelPair> inherentBuffs = new List<BuffIDLevelPair>();

        //移动相关
        public Vector3 pos;		//目前位置
        public Vector3 posTarget;	//目的地
        public Vector3 targetEntityPosition;
        public Vector3 lastTargetEntityPosition;
        public Vector3 initPos;	//初始位置（用于返回用）
        
        //战斗相关
        public int hurtHp;
        /// <summary>
        /// TakeDmg drains the type-specific pool before hpAbsorb.
        /// </summary>
        public int hpAbsorb = 0;
        public int pdmgAbsorb = 0;
        public int mdmgAbsorb = 0;

        /// <summary>
        /// Starting HP share in units of 1/10000 used by ResetFightData; OnDead restores it to
        /// 10000.
        /// </summary>
        public int hpMaxRate = 10000;
        public int mpInit = 0;
        /// <summary>
        /// prop holds base values; buffProp holds buff contributions that the stat getters add on
        /// top.
        /// </summary>
        public FightProperty prop = new FightProperty();
        public FightProperty buffProp = new FightProperty();
        public bool bIsHero = false;
        public EntityState curState = null;
        
        /// <summary>
        /// Blocks skill and state updates in OnHearbeat but not buff updates.
        /// </summary>
        public bool gemPause = false;
        public int actState = 0;
        // Written to actState when a cast ends; 0 like ENTITY_ACT_STATE.IDLE so EntityState goes on.
        public static class FightActState
        {
            public const int STATE_ANIMATION_END = 0;
        }
        public bool bManualSkillNow = false;
		/// <summary>
		/// Replaced on every CastSkill call and on a successful CastActiveSkill, fired by
		/// OnSkillDone.
		/// </summary>
		delegateSkillDone skillDoneCallback = null;
        public Skill curSkill = null;
        public int fightTick = 0;
        public bool bSilence = false;
		public bool bHold = false;               //硬直
        public int initActTime;
        public bool bFightNoChase;
        public bool bIdleMove;
        public Vector3 standPostion;
        public bool isSummoned;
        /// <summary>
        /// Allows one cast talk: cleared by CheckCastSkillTalk after talking and set again by
        /// CastSkill.
        /// </summary>
        bool skillTalkFlag = true;
        public int AIType;
        
        public int level;
        public bool bAutoCast;
        public int hp2mpRate;
        
        public Vector3 GetFightPos(byte step)
        {
            return fightData.GetFightPos(step, bIsAttacker, totalIndex);
        }
        
        /// <summary>
        /// The width index comes from the hero table for heroes and from monsterinfo otherwise,
        /// then selects the constant "atk_range_" plus that index.
        /// </summary>
        public float GetRadius()
        {
            int widthIndex = 0;
            if(bIsHero)
            {
                widthIndex = HeroInfo.table[herodata.heroId].modelWidthIndex;
            }
            else
            {
                widthIndex = monsterinfo.modelWidthIndex;
            }
            return StaticData.GetConstVal("atk_range_"+widthIndex);
        }
        
        public void ResetAIType()
        {
            // Heroes always get MELEE_FIRST; monsters use monsterinfo, which must be set.
            if (bIsHero)
            {
                AIType = (int)PVEAIType.MELEE_FIRST;
            }
            else
            {
                AIType = monsterinfo.AIType;
            }
        }
        
        /// <summary>
        /// The first two branches share one formula: this entity's own slot position shifted by the
        /// target's offset from the opposing side's slot-1 position, so only defenders outside ROB,
        /// SHOW, LADDER and RTPVP differ. Those defenders head for the point meleeDistance from the
        /// target toward themselves.
        /// </summary>
        public Vector3 GetChaseTargetPos(FightEntity target)
        {
            if (fightData.type == FightType.ROB || fightData.type == FightType.SHOW ||fightData.type==FightType.LADDER || fightData.type == FightType.RTPVP)
            {
                return fightData.GetFightPos(fightData.fightStep, bIsAttacker, totalIndex) + target.standPostion - fightData.GetFightPos(fightData.fightStep, !bIsAttacker, 1);
            }
            if (bIsAttacker)
            {
                return fightData.GetFightPos(fightData.fightStep, bIsAttacker, totalIndex) + target.standPostion - fightData.GetFightPos(fightData.fightStep, false, 1);
            }
            else
            {
                return Vector3.MoveTowards(target.pos, pos, StaticData.meleeDistance);
            }
        }
        
        /// <summary>
        /// Faces the target through CalcDir when there is one; otherwise a fixed value per
        /// standMethod, where each defender value is the attacker value shifted by 4 modulo 8.
        /// Unlisted methods give 1 for attackers and 3 for defenders.
        /// </summary>
        public int GetFaceDir()
        {
            if (targetEntity != null)
            {
                return StaticData.CalcDir(standPostion, targetEntity.standPostion);
            }
            else
            {
                if (bIsAttacker)
                {
                    switch (fightData.standMethod)
                    {
                        case 1:
                        case 5:
                            return 7;
                        case 2:
                        case 6:
                        case 9:
                        case 11:
                            return 1;
                        case 3:
                        case 7:
                        case 10:
                        case 12:
                            return 3;
                        case 4:
                        case 8:
                            return 5;
                    }
                    
                    return 1;
                }
                else
                {
                    switch (fightData.standMethod)
                    {
                        case 1:
                        case 5:
                            return 3;
                        case 2:
                        case 6:
                        case 9:
                        case 11:
                            return 5;
                        case 3:
                        case 7:
                        case 10:
                        case 12:
                            return 7;
                        case 4:
                        case 8:
                            return 1;
                    }
                    return 3;
                }
            }
        }

        /// <summary>
        /// The callback is stored even when nothing is cast. A skill qualifies if it is a circle
        /// skill, or auto-cast is on for the fight or the entity, and CanCast(false) holds; the
        /// first qualifying skill out of range ends the search with false, without trying later
        /// ones. A manual skill empties mp directly, without the refresh node SubMp would queue.
        /// </summary>
        public bool CastSkill(delegateSkillDone onSkilDone)
        {
            skillDoneCallback = onSkilDone;
            foreach (Skill s in skills)
            {
                if ((s.IsCircleSkill() || fightData.bAutoCast || bAutoCast) && s.CanCast(false))
                {
                    if (!s.IsInRange(targetEntity))
                    {
                        return false;
                    }

                    curSkill = s;
                    curSkill.Cast(targetEntity);
                    if (curSkill.IsManualSkill())
                    {
                        mp = 0;
                    }
                    actState = (int)ENTITY_ACT_STATE.CAST_SKILL;
                    //攻击时说话
                    skillTalkFlag = true;
                    return true;
                }
            }
            return false;
        }
        
		/// <summary>
		/// Does no readiness checks itself; CanCastActiveSkill reports those. Casts the first
		/// manual skill, spends the full MP cap through SubMp, which queues a refresh node, and
		/// stores the callback only when such a skill exists.
		/// </summary>
		public void CastActiveSkill(delegateSkillDone onSkilDone)
		{
            foreach(Skill s in skills)
            {
                if (s.IsManualSkill())
                {
                    curSkill = s;
                    curSkill.Cast(targetEntity);
                    actState = (int)ENTITY_ACT_STATE.CAST_SKILL;
                    SubMp(GetMaxMp());
                    skillDoneCallback = onSkilDone;
                    break;
                }
            }
		}
		
        /// <summary>
        /// Only monsters with a positive castTalk speak, and only when a manual skill passes
        /// CanCast(true); the talk node is stamped with the current heartbeat.
        /// </summary>
        public void CheckCastSkillTalk()
        {
            if (!skillTalkFlag)
                return;
            if (bIsHero)
                return;
            if (monsterinfo == null)
                return;
            if (monsterinfo.castTalk <= 0)
                return;
            foreach (Skill skill in skills)
            {
                if (skill.IsManualSkill())
                {
                    if (skill.CanCast(true))
                    {
                        FightNodeMonsterTalk talkNode = FightNode.Create((int)FightNodeType.MonsterTalk, fightData.FetchHeartBeat()) as FightNodeMonsterTalk;
                        talkNode.runtimeId = runtimeId;
                        talkNode.messageId = monsterinfo.castTalk;
                        fightData.AddNode(talkNode);
                        skillTalkFlag = false;
                    }
                }

            }
        }
        
        /// <summary>
        /// Matches by skillId, not by list position, and returns the first match or null.
        /// </summary>
        public Skill GetSkillByIndex(int skillId)
        {
            foreach(Skill skill in skills)
            {
                if(skill.skillBase.skillId == skillId)
                {
                    return skill;
                }
            }
            return null;
        }
        
        /// <summary>
        /// SET moves to SET2 and SET2 to FINISH, clearing castNowEnhance on the second step; other
        /// values stay unchanged.
        /// </summary>
        void UpdateCastNowFlag()
        {
            if (castNowFlag == (int)CAST_NOW_FLAG.SET)
            {
                castNowFlag = (int)CAST_NOW_FLAG.SET2;
            }
            else if (castNowFlag == (int)CAST_NOW_FLAG.SET2)
            {
                castNowFlag = (int)CAST_NOW_FLAG.FINISH;
                castNowEnhance = 0;
            }
        }
        
        /// <summary>
        /// The callback runs before curSkill.OnCastEnd, and curSkill stays assigned afterwards.
        /// </summary>
        public void OnSkillDone()
        {
            actState = (int)ENTITY_ACT_STATE.IDLE;
            if(skillDoneCallback != null)
            {
                skillDoneCallback();
            }
            
            if (curSkill != null)
            {
                curSkill.OnCastEnd(true);
            }
            
            UpdateCastNowFlag();
        }
        
        /// <summary>
        /// Checks run in order and the first failure is reported: dead, stunned, silenced with a
        /// magic first skill, mp below the cap, then a non-manual first skill. skills must not be
        /// empty, since skills[0] is read.
        /// </summary>
        public int CanCastActiveSkill()
        {
            if (IsDead())
                return (int)ENTITY_CAST_RES.DEATH;
            if (IsStunned())
                return (int)ENTITY_CAST_RES.STUNNED;
            if(skills[0].skillBase.bIsMagic && bSilence)
                return (int)ENTITY_CAST_RES.SILENCED;
            if(mp < GetMaxMp())
                return (int)ENTITY_CAST_RES.MP_EMPTY;
			if(skills[0] == null || !skills[0].IsManualSkill())
                return (int)ENTITY_CAST_RES.NO_ACTIVE_SKILL;
            
            return (int)ENTITY_CAST_RES.SUCCESS;
        }

        public FightEntity FindTarget(List<FightEntity> enemys)
        {
            if(forceTarget != null && !forceTarget.IsDead())
            {
                return forceTarget;
            }
            
            // Without a living forced target, selection falls to the shared PVE targeting routine.
            return PVEFindTargetAI.GetTargetCommon(this, enemys);
        }
        
        public bool IsMeleeUnit()
        {
            return teamindex == 1;
        }
    }
}

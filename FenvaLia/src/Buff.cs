/*
 * Runs the buff lifecycle for the fight simulation. A buff gets its table entry and level from
 * Init, is bound to caster and owner by OnAttach, advances one tick per Update and finishes
 * through OnEnd. Duration, property values and special parameters are looked up in BuffInfo by
 * buff id and level. Add, end and damage events are recorded as fight nodes on the owner's
 * fightData. Subclasses hook OnAdd, OnEnd, OnRefresh, OnTimeExpired, CalDamage and OnDealDamage,
 * and DealDamage turns CalDamage results into one batched damage node.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace FenvaLia
{
	public class Buff
	{
		/// <summary>
		/// Counts Update calls since OnAttach; the buff expires once this reaches totalTick.
		/// </summary>
		public int tick = 0;								//buff tickcount
		/// <summary>
		/// Absolute tick at which the buff expires, not a remaining count; RefreshTime moves it
		/// forward from the current tick.
		/// </summary>
		public int totalTick = 0;							//buff最大tick
		public FightEntity owner;						//主体
		public FightEntity caster;						//施法者
		public BuffInfo buffBase;						//buff基础信息
		/// <summary>
		/// Set through SetSourceLegionSkill; when true, BuffRongYanFuShi passes leginSkillID to
		/// TakeDmg in place of the caster's visualType.
		/// </summary>
		public bool bSourceLegionSkill = false;
		public int leginSkillID = 0;
		public int buffLevel;							//buff等级
		
		
		/// <summary>
		/// Stays 0 unless OnTimeExpired or a subclass sets it; OnEnd copies it into the DelBuff
		/// node.
		/// </summary>
		public int endType =0;   //结束类型  
		/// <summary>
		/// Buffs ended with OnEnd(true) when this buff ends; null entries are skipped.
		/// </summary>
		public List<Buff> accreteBuffs = new List<Buff>();
		
		/// <summary>
		/// Must run before OnAttach, because every lookup below reads buffBase and buffLevel, which
		/// only Init sets.
		/// </summary>
		public virtual void Init(int id, int level) {
			buffBase = BuffInfo.table[id];
			buffLevel = level;
		}
		
		public void SetSourceLegionSkill(bool sourceLegionSkill, int lsID){
			bSourceLegionSkill = sourceLegionSkill;
			leginSkillID = lsID;
		}
		
		public void OnAttach(FightEntity _caster, FightEntity _owner)	//buff挂载流程
		{
			caster = _caster;
			owner = _owner;
			tick = 0;
			totalTick = GetTotalTick();
			// Called last so that overrides see caster, owner and duration already set.
			OnAdd();
		}
		
		public void RefreshTime()		//刷新buff持续时间
		{
			// Extends from the current tick: with tick 3 and a table duration of 5, totalTick
			// becomes 8, so five more Updates run before expiry.
			totalTick = tick + GetTotalTick();
			OnRefresh();
		}
		
		public int GetTotalTick()	//持续时间tick数
		{
			return BuffInfo.GetTotalTick(buffBase.buffId, buffLevel);
		}
		
		public float GetPropValue(int index)	//获取buff属性变化值
		{
			return BuffInfo.GetPropValue(buffBase.buffId, buffLevel, index);
		}
		
		public int GetSpecialParam(int index)
		{
			return BuffInfo.GetSpecialParam(buffBase.buffId, buffLevel, index);
		}
		
		public virtual void OnRefresh()
		{
		}
		
		/// <summary>
		/// Raw damage from CalDamage goes through the owner's FixDamage with this buff as the
		/// source, then is converted to int.
		/// </summary>
		public int GetFinalDamage(FightEntity target)
		{
			int oridmg = CalDamage(target);
			return Convert.ToInt32(owner.FixDamage(target, oridmg, null, this));
		}
		
		public virtual int CalDamage(FightEntity target)
		{
			return 0;
		}
		
		public virtual void OnAdd()
		{
			// The add event is recorded before listed buffs are cleared; the node's buffType field
			// carries the buff level.
			FightNodeAddBuff nAddBuff = FightNode.Create((int) FightNodeType.AddBuff, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeAddBuff;
			nAddBuff.runtimeId = owner.runtimeId;
			nAddBuff.buffId = this.buffBase.buffId;
			nAddBuff.buffType = this.buffLevel;
			owner.fightData.AddNode(nAddBuff);
			
			// 清除同类宇buff
			foreach(var idx in buffBase.clearBuffIds){
				owner.DeleteBuff(idx); 
			}
		}
		
		public virtual void OnEnd(bool bSendProperty)
		{
			FightNodeDelBuff nDelBuff = FightNode.Create((int) FightNodeType.DelBuff, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDelBuff;
			nDelBuff.runtimeId = owner.runtimeId;
			nDelBuff.buffId = this.buffBase.buffId;
			nDelBuff.buffType = this.buffLevel;
			nDelBuff.endType = this.endType;
			owner.fightData.AddNode(nDelBuff);
			
			// Removal happens after the DelBuff node is queued; each accreted buff then ends and
			// emits its own node.
			owner.buffs.Remove(this);
			
			foreach(var accreteBuff in accreteBuffs){
				if(accreteBuff != null)
					accreteBuff.OnEnd(true);
			}
		}
		
		public virtual bool IsStunBuff() {
			return false;
		}
		
		public virtual bool IsImmPhy() {
			return false;
		}
		
		public virtual bool IsImmMagic() {
			return false;
		}
		
		public virtual void OnTimeExpired()
		{
			endType = (int)BuffEndType.Expired;
		}
		
		public virtual void Update()
		{
			// The increment comes before the expiry check, so with totalTick 3 the buff ends
			// during the third Update. OnTimeExpired runs before OnEnd, so endType is set in time
			// for the DelBuff node.
			tick++;
			if (tick >= totalTick) {
				OnTimeExpired();
				OnEnd(true);
			}
		}
		
		public bool RejectBuff(int buffType) {
			return buffBase.rejectBuffIds.Contains(buffType);
		}
		
		
		
		public virtual int CalDamageAfterDefence(int oridmg, FightEntity attacker, FightEntity enemy) {
			double rawDmg = oridmg;
			float defence = 0;
			float increase = 0f;
			
			if (buffBase.bIsMagic)
			{
				// Bonus and reduction are in ten-thousandths: an attacker add of 2000 minus a
				// target reduction of 500 gives an increase of 0.15.
				increase = (attacker.GetMgDmgAdd() - enemy.GetMgDmgRdc()) / 10000.0f;
			}
			else
			{
				increase = (attacker.GetPhDmgAdd() - enemy.GetPhDmgRdc()) / 10000.0f;
			}
			
			if (buffBase.bIsMagic) 
			{	//mdef
				defence = enemy.GetMdef() - attacker.GetIgnoreMgDef();
			}
			else
			{	//pdef
				defence = enemy.GetPhDef() - attacker.GetIgnorePhDef();
			}		
			
			// The multiplier rawDmg / (rawDmg + 8 × defence) × (1 + increase) is capped at 3, and
			// its denominator is floored at 1. For example, 100 raw damage with defence 25 and
			// increase 0.1 gives 100/300 × 1.1 ≈ 0.367, so 36.7, which Convert.ToInt32 rounds to
			// 37. With zero defence the result is rawDmg × (1 + increase).
			return Convert.ToInt32(Math.Min(3, rawDmg / Math.Max(1, rawDmg + defence * 8) * (1.0f + increase)) * rawDmg);
			
		}
		
		public virtual void OnDealDamage(FightEntity target, int dmg, FightNodeDamage node)
		{
		}
		
		public virtual void DealDamage(List<FightEntity> targetList)
		{
			// One node per call collects an entry for every living target and is attributed to the
			// caster with skill id 0.
			var damageNode = FightNode.Create((int) FightNodeType.Damage, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
			damageNode.atkruntimeId = caster.runtimeId;
			damageNode.skillId = 0;
			damageNode.buffId = this.buffBase.buffId;
			
			foreach(FightEntity fe in targetList) {
				if (!fe.IsDead()) {
					int dmg = GetFinalDamage(fe);
					bool immune = false;
					bool bIsAbsorb = false;
					// An immune target still goes through TakeDmg with 0 damage, and its entry is
					// flagged immune.
					if(buffBase.bIsMagic && fe.IsImmuneMagic() || !buffBase.bIsMagic && fe.IsImmunePhy()) {
						dmg = 0;
						immune =  true;
					}
					bIsAbsorb = fe.TakeDmg(dmg, buffBase.bIsMagic, true, caster.visualType);
					if (fe.hp <= 0) {
						fe.OnDead(caster);
					}
					
					FightNodeDamage.dmgpack dp;
					dp.runtimeId = fe.runtimeId;
					dp.dmgValue = dmg;
					dp.newHp = fe.hp;
					dp.bCritical = false;
					dp.bMiss = false;
					dp.bIsHeal = false;
					dp.bAbsorb = bIsAbsorb;
					dp.bImmune = immune;
					dp.bMagic = buffBase.bIsMagic;
					dp.bResist = false;
					damageNode.dmgList.Add(dp);
					
					// Called after the entry is added, so overrides can append to the same node,
					// as BuffDotAndHeal does.
					OnDealDamage(fe, dmg, damageNode);
				}
			}
			// If every target was dead or the list was empty, the node has no entries and is not
			// queued.
			if(damageNode.dmgList.Count > 0)
				owner.fightData.AddNode(damageNode);
		}
	}
}

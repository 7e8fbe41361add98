/*
 * Defines the concrete buff types: periodic damage and healing, damage shields, control effects,
 * immunities, taunt, revival and a delayed blast. Each overrides hooks of Buff. OnAdd and OnEnd
 * apply and undo changes on the owner. Update calls base.Update first, which may already end the
 * buff, then fires its periodic effect when tick is a multiple of buffBase.triggerTick. CalDamage
 * feeds Buff.DealDamage. Several types write shared fields on the owner, such as absorb pools,
 * targeting and flags, so overlapping buffs act on the same value.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace FenvaLia
{
	/// <summary>
	/// Damages only its owner on each trigger; damage is the raw amount fed into the defence
	/// formula.
	/// </summary>
	public class BuffDot : Buff {
		public int damage = 0;
		public override int CalDamage (FightEntity target)
		{
			return CalDamageAfterDefence(damage, caster, target);
		}
		public override void Update ()
		{
			base.Update ();
			// triggerTick must be non-zero, because the modulo divides by it. Since this runs
			// after base.Update, the tick that ends the buff still deals damage: with triggerTick
			// 2 and totalTick 4, hits land on ticks 2 and 4.
			if (tick > 0 && tick % buffBase.triggerTick == 0) {
				List<FightEntity> targetList = new List<FightEntity>();
				targetList.Add(owner);
				DealDamage(targetList);
			}
		}
	}
	
	public class BuffDotDamageLevelUp : BuffDot
	{
		/// <summary>
		/// Uses special parameter 0 as raw damage and skips the defence formula; the owner's
		/// FixDamage still applies through GetFinalDamage.
		/// </summary>
		public override int CalDamage (FightEntity target)
		{
			return GetSpecialParam(0);
		}
		
	}
	
	public class BuffDotAndHeal : BuffDot {
		public override void OnDealDamage (FightEntity target, int dmg, FightNodeDamage node)
		{
			base.OnDealDamage (target, dmg, node);
			// dmg arrives after the immunity check, so an immune target yields no heal. For
			// example, 250 damage with parameter 40 heals the caster for 100.
			int healPercent = GetSpecialParam(0);
			int heal = Convert.ToInt32(dmg * healPercent / 100.0f);
			caster.AddHp(heal);
			
			// The heal entry goes into the same damage node, right after the target's entry.
			FightNodeDamage.dmgpack dp;
			dp.runtimeId = caster.runtimeId;
			dp.dmgValue = heal;
			dp.newHp = caster.hp;
			dp.bCritical = false;
			dp.bMiss = false;
			dp.bIsHeal = true;
			dp.bAbsorb = false;
			dp.bImmune = false;
			dp.bMagic = true;
			dp.bResist = false;
			node.dmgList.Add(dp);
			
		}
	}
	
	/// <summary>
	/// Heals the owner by CalHealValue on each trigger tick; heal is the fixed amount the base
	/// CalHealValue returns.
	/// </summary>
	public class BuffHot : Buff {
		public int heal = 0;
		public virtual int CalHealValue()
		{
			return heal;
		}
		
		public virtual bool IsTriggerTime()
		{
			// Unlike BuffDot there is no tick > 0 test, but Update increments tick before this
			// check, so tick is at least 1 here.
			return (tick % buffBase.triggerTick == 0);
		}
		
		public override void Update ()
		{
			base.Update ();
			if (IsTriggerTime())
			{
				// The node is created before the death check and is queued only if the owner was
				// alive to receive an entry.
				var damageNode = FightNode.Create((int) FightNodeType.Damage, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
				damageNode.atkruntimeId = caster.runtimeId;
				damageNode.skillId = 0;
				damageNode.buffId = this.buffBase.buffId;
		
				if (!owner.IsDead())
				{
					int dmg = CalHealValue();
					owner.AddHp(dmg);
					
					FightNodeDamage.dmgpack dp;
					dp.runtimeId = owner.runtimeId;
					dp.dmgValue = dmg;
					dp.newHp = owner.hp;
					dp.bCritical = false;
					dp.bMiss = false;
					dp.bIsHeal = true;
					dp.bAbsorb = false;
					dp.bImmune = false;
					dp.bMagic = true;
					dp.bResist = false;
					damageNode.dmgList.Add(dp);
				}
				
				if(damageNode.dmgList.Count > 0)
					owner.fightData.AddNode(damageNode);
				
			}
		}
	}
	
	public class BuffHotPercent : BuffHot {
		public override int CalHealValue()
		{	// param0	生命值回复比例(万分比）
			// For example, parameter 500 gives 0.05, so 2000 max HP heals 100 per trigger.
			float hotPercent = GetSpecialParam(0)/10000.0f;
			return Convert.ToInt32(owner.GetMaxHp() * hotPercent);
		}
	}
	
	/// <summary>
	/// Adds special parameter 0 to the owner's shared hpAbsorb pool and takes the same amount back
	/// on end, clamping the pool at 0.
	/// </summary>
	public class BuffJinZhongZhao : Buff {
		public override void OnAdd()
		{
			base.OnAdd();
			owner.hpAbsorb += GetSpecialParam(0);
		}
		
		public override void OnEnd(bool bSendProperty)
		{
			base.OnEnd(bSendProperty);
			owner.hpAbsorb -= GetSpecialParam(0);
			if (owner.hpAbsorb < 0)
				owner.hpAbsorb = 0;
		}
		
		public override void Update ()
		{	// 护盾被破坏
			base.Update ();
			// Ends early with OnEnd(false) once the pool is exactly 0, so no property refresh is
			// requested.
			if (owner.hpAbsorb == 0)
			{
				OnEnd(false);
			}
		}
	}
	
	/// <summary>
	/// OnAdd adds parameter 0 to the owner's pdmgAbsorb. OnEnd sets the whole pool to 0, and
	/// OnRefresh replaces the pool with parameter 0 instead of adding to it.
	/// </summary>
	public class BuffWuLiHuDun : Buff {
		public override void OnAdd()
		{
			base.OnAdd();
			owner.pdmgAbsorb += GetSpecialParam(0);
		}
		
		public override void OnEnd(bool bSendProperty)
		{
			base.OnEnd(bSendProperty);
			owner.pdmgAbsorb = 0;
		}
		
		public override void Update ()
		{
			base.Update ();
			if (owner.pdmgAbsorb == 0)
			{
				OnEnd(false);
			}
		}
		
		public override void OnRefresh ()
		{
			base.OnRefresh ();
			owner.pdmgAbsorb = GetSpecialParam(0);
		}
	}
	
	/// <summary>
	/// Works like BuffWuLiHuDun, but on mdmgAbsorb, with the same add, clear and replace steps.
	/// </summary>
	public class BuffMoFaHuDun : Buff {
		public override void OnAdd()
		{
			base.OnAdd();
			owner.mdmgAbsorb += GetSpecialParam(0);
		}
		
		public override void OnEnd(bool bSendProperty)
		{
			base.OnEnd(bSendProperty);
			owner.mdmgAbsorb = 0;
		}
		
		public override void Update ()
		{	// 护盾被破坏
			base.Update ();
			if (owner.mdmgAbsorb == 0)
			{
				OnEnd(false);
			}
		}
		
		public override void OnRefresh ()
		{
			base.OnRefresh ();
			owner.mdmgAbsorb = GetSpecialParam(0);
		}
	}
	
	/// <summary>
	/// Any end, by expiry or removal, revives the owner: HP rate, fight data and inherent buffs are
	/// reset before the relive and property nodes are queued.
	/// </summary>
	public class BuffChunGe : Buff {
		public float hpPercent = 0;	//复活hp加成
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			// hpPercent is scaled by 100, so 0.5 gives an hpMaxRate of 50; left at its default it
			// gives 0.
			owner.hpMaxRate = Convert.ToInt32(hpPercent * 100);
			owner.ResetFightData(false, false);
			owner.InitialInherentBuffs();
			owner.OnEnterFight();
			var reliveNode = FightNode.Create((int) FightNodeType.RoleRelive, owner.fightData.FetchHeartBeat()) as FightNodeRelive;
			reliveNode.runtimeId = owner.runtimeId;
			owner.fightData.AddNode(reliveNode);
			
			//通知客户端改变属性
			owner.BuildRefreshPropertyNode();
			
			// Marks the owner's ChunGe skill as used, if the skill at that index is a SkillChunGe.
			var skill = owner.GetSkillByIndex((int)SkillIndex.SkillIndex_ChunGe) as SkillChunGe;
			if (skill != null){
				skill.bAlreadyUse = true;
			}
			
		}
	}
	
	/// <summary>
	/// Derives BuffProperty, so the table's property changes apply alongside the silence flag.
	/// </summary>
	public class BuffSilence : BuffProperty{
		public override void OnAdd ()
		{
			base.OnAdd ();
			
			owner.bSilence = true;
			// Only a magic skill in progress that can be interrupted is cut off.
			if (owner.curSkill != null && owner.curSkill.skillBase.bIsMagic && owner.curSkill.CanInterrupt())
				owner.OnSkillDone();
		}
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			owner.bSilence = false;
		}
	}
	
	public class BuffTuiHua : BuffProperty{
		public override void OnAdd ()
		{
			base.OnAdd ();
			// This is integer division: parameter 250 adds 2, and anything under 100 adds 0. OnEnd
			// subtracts the same amount.
			owner.actInterval += GetSpecialParam(0)/100;
			owner.BuildRefreshPropertyNode ();
		}
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			owner.actInterval -= GetSpecialParam(0)/100;
			owner.BuildRefreshPropertyNode ();
		}
	}
	
	public class BuffXuanYun : Buff {
		
		public override bool IsStunBuff ()
		{
			return true;
		}
		
		public override void OnAdd ()
		{
			base.OnAdd ();
			
			// Any skill in progress that can be interrupted is cut off, magic or not.
			if (owner.curSkill != null && owner.curSkill.CanInterrupt())
				owner.OnSkillDone();
			
			if (!owner.IsStunned())
				owner.roundTick++;	//被眩晕，roundTick马上加1，效果是自己马上就可以放技能了
		}
	}
	
	/// <summary>
	/// Reports immunity through its IsImm overrides; the OnAdd override only calls the base.
	/// </summary>
	public class BuffImmunePhysic : BuffProperty {
		public override bool IsImmPhy ()
		{
			return true;
		}
		
		public override void OnAdd ()
		{
			base.OnAdd ();
		}
	}
	
	public class BuffImmuneMagic : BuffProperty {
		public override bool IsImmMagic ()
		{
			return true;
		}
		
		public override void OnAdd ()
		{
			base.OnAdd ();
		}
	}
	
	public class BuffImmuneAll : BuffProperty {
		public override bool IsImmPhy ()
		{
			return true;
		}
		public override bool IsImmMagic ()
		{
			return true;
		}
		
		public override void OnAdd ()
		{
			base.OnAdd ();
		}
	}
	
	
	/// <summary>
	/// Sets the owner's bHold flag while attached and clears it on end.
	/// </summary>
	public class BuffStopAttack : Buff
	{
		public override void OnAdd ()
		{
			base.OnAdd ();
			owner.bHold = true;
		}
		
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			owner.bHold = false;
		}
	}
	
	public class BuffDamageReturn : BuffProperty
	{
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			List<FightEntity> enemies;
			// On end, removes BuffIndex_TingHuo from every entity on the opposing side, working on
			// a copy of that side's values.
			if (owner.bIsAttacker) {
				enemies = new List<FightEntity> (owner.fightCalc.defenders.Values);
			}
			else
				enemies = new List<FightEntity> (owner.fightCalc.attackers.Values);
			foreach (var en in enemies){
				en.DeleteBuff((int)BuffIndex.BuffIndex_TingHuo);
			}
		}
	}
	
	public class BuffManYanZuZhou : BuffDot
	{
		public override int CalDamage (FightEntity target)
		{
			// Takes a percentage of the target's max HP with no defence step: parameter 5 on 4000
			// max HP gives 200.
			return Convert.ToInt32(GetSpecialParam(0)/100.0f * target.GetMaxHp());
		}
	}
	
	/// <summary>
	/// Derives Buff directly and hits opposing entities in its own loop on each trigger tick.
	/// </summary>
	public class BuffRongYanFuShi : Buff
	{
		public virtual bool IsTriggerTime()
		{
			return (tick % buffBase.triggerTick == 0);
		}
		
		public override int CalDamage (FightEntity target)
		{
			return Convert.ToInt32(GetSpecialParam(0)/100.0f * target.GetMaxHp());
		}
		
		public override void Update ()
		{
			base.Update ();
			if (!IsTriggerTime()) {
				return;
			}
			List<FightEntity> enemies;
			if (owner.bIsAttacker) {
				enemies = new List<FightEntity> (owner.fightCalc.defenders.Values);
			}
			else
				enemies = new List<FightEntity> (owner.fightCalc.attackers.Values);
			
			foreach (var en in enemies) {
				// Only enemies with teamindex 1 are hit.
				if (en.teamindex == 1){
					// Unlike DealDamage, this creates a separate node for each qualifying enemy.
					var damageNode = FightNode.Create((int) FightNodeType.Damage, owner.fightCalc.fightData.FetchHeartBeat()) as FightNodeDamage;
					damageNode.atkruntimeId = caster.runtimeId;
					damageNode.skillId = 0;
					damageNode.buffId = this.buffBase.buffId;
					if(!en.IsDead()){
						int dmg = GetFinalDamage(en);
						bool immune = false;
						bool bIsAbsorb = false;
						if(buffBase.bIsMagic && en.IsImmuneMagic() || !buffBase.bIsMagic && en.IsImmunePhy()) {
							dmg = 0;
							immune =  true;
						}
						
						// A legion-skill source passes false and leginSkillID to TakeDmg;
						// otherwise it passes true and the caster's visualType, as DealDamage
						// does.
						if(bSourceLegionSkill){
							bIsAbsorb = en.TakeDmg(dmg, buffBase.bIsMagic, false, leginSkillID);
						}
						else
							bIsAbsorb = en.TakeDmg(dmg, buffBase.bIsMagic, true, caster.visualType);
						
						if (en.hp <= 0) {
							en.OnDead(caster);
						}
						
						FightNodeDamage.dmgpack dp;
						dp.runtimeId = en.runtimeId;
						dp.dmgValue = dmg;
						dp.newHp = en.hp;
						dp.bCritical = false;
						dp.bMiss = false;
						dp.bIsHeal = false;
						dp.bAbsorb = bIsAbsorb;
						dp.bImmune = immune;
						dp.bMagic = buffBase.bIsMagic;
						dp.bResist = false;
						damageNode.dmgList.Add(dp);
						
					}
					
					if(damageNode.dmgList.Count > 0)
						owner.fightData.AddNode(damageNode);
					
				}
			}
		}
	}
	
	public class BuffDotArua : Buff {
		public int damage = 0;
		
		public override void OnAdd ()
		{
			base.OnAdd ();
			
			
			// Damage is fixed at attach time from the owner's attack, not the caster's. For
			// example, attack 800 with parameter 150 gives 1200, and property value 50 makes it
			// 1250. Later attack changes or RefreshTime do not recompute it.
			if (buffBase.bIsMagic) {
				damage = Convert.ToInt32(owner.GetMagicAttack() * GetSpecialParam(0) / 100.0f);
			}
			else
				damage = Convert.ToInt32(owner.GetAttack() * GetSpecialParam(0) / 100.0f);
			damage += Convert.ToInt32(this.GetPropValue(0));
		}
		
		public override int CalDamage (FightEntity target)
		{
			return CalDamageAfterDefence(damage, caster, target);
		}
		
		public virtual bool IsTriggerTime()
		{
			return (tick % buffBase.triggerTick == 0);
		}
		
		public virtual List<FightEntity> GetTarget()
		{
			List<FightEntity> enemies;
			// Returns every opposing entity, dead ones included; DealDamage skips the dead.
			if (owner.bIsAttacker) {
				enemies = new List<FightEntity> (owner.fightCalc.defenders.Values);
			}
			else
				enemies = new List<FightEntity> (owner.fightCalc.attackers.Values);
			return enemies;
			
		}
		
		public override void Update ()
		{
			base.Update ();
			if (IsTriggerTime())
				DealDamage(GetTarget());
		}
	}
	
	public class BuffDotAruaPercent : BuffDotArua{	//无限怒火 只打主角
		/// <summary>
		/// Collects only opposing entities whose teamindex is 1.
		/// </summary>
		public override List<FightEntity> GetTarget()
		{
			var enemies = new List<FightEntity>();
			
			if (owner.bIsAttacker) {
				foreach (var en in owner.fightCalc.defenders.Values) {
					if (en.teamindex == 1)
						enemies.Add(en);
				}
			}
			else
				foreach (var en in owner.fightCalc.attackers.Values) {
					if (en.teamindex == 1)
						enemies.Add(en);
				}
			return enemies;
		}
		
		public override int CalDamage (FightEntity target)
		{
			// Uses max HP times parameter 0 percent, in place of BuffDotArua's defence-based
			// damage.
			return Convert.ToInt32(target.GetMaxHp() * GetSpecialParam(0)/100.0f);
		}
		
	}
	
	public class BuffHuoTiZhaDan : Buff {
		public int damage = 0;
		public override void OnAdd ()
		{
			base.OnAdd ();
			
			if (buffBase.bIsMagic) {
				// Unlike BuffDotArua, the snapshot uses the caster's attack.
				damage = Convert.ToInt32(caster.GetMagicAttack() * GetSpecialParam(0) / 100.0f);
			}
			else
				damage = Convert.ToInt32(caster.GetAttack() * GetSpecialParam(0) / 100.0f);
			damage += Convert.ToInt32(this.GetPropValue(0));
		}
		
		public override int CalDamage (FightEntity target)
		{
			return CalDamageAfterDefence(damage, caster, target);
		}
		
		public override void OnTimeExpired ()
		{
			// Runs only on expiry, before base Update calls OnEnd; calling OnEnd alone skips the
			// blast.
			base.OnTimeExpired ();
			
			List<FightEntity> targetList = new List<FightEntity>();
			List<FightEntity> allies;
			// Targets are on the owner's own side: living entities that share the owner's
			// teamindex, which can include the owner.
			if (!owner.bIsAttacker) {
				allies = new List<FightEntity> (owner.fightCalc.defenders.Values);
			}
			else
				allies = new List<FightEntity> (owner.fightCalc.attackers.Values);
			
			foreach(var en in allies){
				if (!en.IsDead() && en.teamindex == owner.teamindex)
					targetList.Add(en);
			}
			DealDamage(targetList);
		}
	}
	
	public class BuffChaoFeng : Buff {
		public override void OnAdd ()
		{
			base.OnAdd ();
			// Forces the owner onto the caster and clears targetEntity.
			owner.forceTarget = caster;
			owner.targetEntity = null;
		}
		
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			owner.targetEntity = null;
			// Releases the forced target only if it still points at this caster, so a later taunt
			// from another caster stays in place.
			if (owner.forceTarget == caster)
				owner.forceTarget = null;
		}
	}
	
	/// <summary>
	/// Each override only repeats or calls the base, so this type behaves as BuffXuanYun.
	/// </summary>
	public class BuffAttckFreqToKill : BuffXuanYun {
		
		public override bool IsStunBuff ()
		{
			return true;
		}
		
		public override void OnAdd ()
		{
			base.OnAdd ();
			
		}
		
		public override void OnEnd (bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
		}
	}
	
	/// <summary>
	/// A BuffHotPercent that also reports stun and both immunities while attached.
	/// </summary>
	public class BuffFullHpOnEnd : BuffHotPercent
	{
		public override bool IsStunBuff ()
		{
			return true;
		}
		public override bool IsImmPhy ()
		{
			return true;
		}
		public override bool IsImmMagic ()
		{
			return true;
		}
	}
	
}

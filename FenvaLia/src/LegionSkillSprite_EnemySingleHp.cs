/*
 * Legion skill variants that choose targets in Cast and act in Effect. The single-target versions
 * use a random value from fightData to index a list of the opposing side's entities, and the
 * all-target version takes the whole side. The drop version queues a drop node and adds gold in
 * Effect when the item id matches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FenvaLia
{
	public class LegionSkillSprite_EnemySingleHp : LegionSkillSprite
	{
		public override void Cast ()
		{
			base.Cast ();
			targets = new List<FightEntity> ();
			if (bIsAttacker) {
				int defCount = fightData.fc.defenders.Count;
				// The drawn value indexes the list built on the next line, so it must fall below
				// the count, and an empty opposing side cannot be indexed. Dead entities are not
				// filtered out.
				int defRandom = fightData.FetchRandomValue(0, defCount);
				var defenders = new List<FightEntity>(fightData.fc.defenders.Values);
				targets.Add(defenders[defRandom]);
			}
			else {
				int attCount = fightData.fc.attackers.Count;
				int attRandom = fightData.FetchRandomValue(0, attCount);
				var attackers = new List<FightEntity>(fightData.fc.attackers.Values);
				targets.Add(attackers[attRandom]);
			}
			AddCastNodes (targets, Vector3.zero);
		}	
	}
	public class LegionSkillSprite_EnemyAllHp : LegionSkillSprite{
		
		public override void Cast ()
		{
			base.Cast ();
			// Targets the whole opposing side, dead entities included.
			if (bIsAttacker)
				targets = new List<FightEntity> (fightData.fc.defenders.Values);
			else
				targets = new List<FightEntity> (fightData.fc.attackers.Values);
			AddCastNodes (targets, Vector3.zero);
		}
	}
	public class LegionSkillSprite_EnemySingleStopBuff : LegionSkillSprite{
		public override void Cast ()
		{
			base.Cast ();
			targets = new List<FightEntity> ();
			if (bIsAttacker) {
				int defCount = fightData.fc.defenders.Count;
				int defRandom = fightData.FetchRandomValue(0, defCount);
				var defenders = new List<FightEntity>(fightData.fc.defenders.Values);
				targets.Add(defenders[defRandom]);
			}
			else {
				int attCount = fightData.fc.attackers.Count;
				int attRandom = fightData.FetchRandomValue(0, attCount);
				var attackers = new List<FightEntity>(fightData.fc.attackers.Values);
				targets.Add(attackers[attRandom]);
			}
			AddCastNodes (targets, Vector3.zero);
		}
		public override void Effect ()
		{
			foreach(var en in targets){
				// A cast that can be interrupted is ended with OnCastEnd(true) before the buff
				// from baseInfo is added.
				if(en.curSkill != null && en.curSkill.CanInterrupt()){
					en.curSkill.OnCastEnd(true);
				}
				
				en.AddBuff(baseInfo.buffID, baseInfo.buffLevel, en, true, baseInfo.id);
			}
		}
	}
	/// <summary>
	/// Derives LegionSkill rather than LegionSkillSprite; drop must be assigned before Cast and
	/// Effect run.
	/// </summary>
	public class LegionSkillSprite_DropItem : LegionSkill{
		public ItemData drop;
		public override void Cast ()
		{
			base.Cast ();
			targets = new List<FightEntity>();
			AddCastNodes(targets, Vector3.zero);
			
			var dn = FightNode.Create((int) FightNodeType.DropItem, fightData.FetchHeartBeat()) as FightNodeDrop;
			// Cast queues an empty cast and a drop node holding one unit. Effect changes only
			// gold, adding the item's count when itemId is 50001.
			dn.runtimeId = 0;
			dn.dropItems = new List<PVEDropUnit>();
			PVEDropUnit itemDrop = new PVEDropUnit();
			itemDrop.item = drop;
			dn.dropItems.Add(itemDrop);
			fightData.AddNode(dn);
		}
		public override void Effect ()
		{
			
			if (drop.itemId == 50001) {
				fightData.interActGold += drop.count;
			}
		}
	}
}

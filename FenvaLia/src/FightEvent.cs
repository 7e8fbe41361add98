/*
 * Fight event hooks for specific stages and monsters, kept on one static instance. Handlers are
 * stored in dictionaries keyed by stage id or monster id, and the static On... methods take an
 * entity and forward it to the matching handler. CreateSingleton must run before any dispatch;
 * until then every dispatch does nothing. The two private handler methods script reactions that
 * hold entities, focus the camera, make entities talk, spawn an entity and add buffs.
 */
using System;
using System.Collections.Generic;
using mmo;

namespace FenvaLia
{
	public class FightEvent
	{
        public static FightEvent instance = null;
		public Dictionary<int, FightMeetHandler> meetHandles = new Dictionary<int, FightMeetHandler> ();
		public Dictionary<int, FightEntityHandler> fightStartHandles   = new Dictionary<int, FightEntityHandler>();
		public Dictionary<int, FightEntityHandler> holdOverHandles   = new Dictionary<int, FightEntityHandler>();
		public Dictionary<int, FightEntityHandler> monsterDeadHandles  = new Dictionary<int, FightEntityHandler>();
		/// <summary>
		/// Returns true only on the call that creates the instance and runs RegisterEvents. Later
		/// calls keep the existing instance and return false.
		/// </summary>
		public static bool CreateSingleton()
		{
			if (instance == null)
            {
                instance = new FightEvent();
				instance.RegisterEvents();
				return true;
			}
			return false;
		}

		public static void CheckMonsterInitPos(int stageId, int step, int monsterId, ref UnityEngine.Vector3 pos)
		{
		}

		public static void CheckMonsterAggroRange(FightEntity fe, ref float range)
		{
		}

		public static void OnFightMeet(FightEntity entity)
		{
			// Skipped silently when no instance exists, the entity has no stage data, or no
			// handler is registered for its stage id. The start and hold-over dispatchers below
			// follow the same rule.
			if (instance != null && entity.fightData.stagedata != null)
			{
				if (instance.meetHandles.ContainsKey(entity.fightData.stagedata.stageId))
				{
					instance.meetHandles[entity.fightData.stagedata.stageId](entity);
				}
			}
		}

		public static void OnEntityStartFight(FightEntity entity)
		{
			if (instance != null && entity.fightData.stagedata != null)
			{
				if (instance.fightStartHandles.ContainsKey(entity.fightData.stagedata.stageId))
				{
					instance.fightStartHandles[entity.fightData.stagedata.stageId](entity);
				}
			}
		}

		public static void OnEntityHoldOver(FightEntity entity)
		{
			if (instance != null && entity.fightData.stagedata != null)
			{
				if (instance.holdOverHandles.ContainsKey(entity.fightData.stagedata.stageId))
				{
					instance.holdOverHandles[entity.fightData.stagedata.stageId](entity);
				}
			}
		}

		public static void OnMonsterDead(FightEntity entity)
		{
			// Monster-death handlers are keyed by the dead entity's monsterId rather than by
			// stage. Entities without monsterinfo are ignored.
			if (instance != null && entity.monsterinfo != null)
			{
				if (instance.monsterDeadHandles.ContainsKey(entity.monsterinfo.monsterId))
				{
					instance.monsterDeadHandles[entity.monsterinfo.monsterId](entity);
				}
			}
		}

		public void RegisterFightMeetEvent(int stageId, FightMeetHandler handle)
		{
			// A second registration for the same id is logged and then throws SystemException, so
			// the first handler is kept.
			if (meetHandles.ContainsKey(stageId))
			{
				Console.WriteLine("RegisterFightMeetEvent Failed {0}", stageId);
				throw new SystemException();
			}
			meetHandles[stageId] = handle;
		}

		public void RegisterMonsterDeadEvent(int monsterId, FightEntityHandler handle)
		{
			if (monsterDeadHandles.ContainsKey(monsterId))
			{
				Console.WriteLine("RegisterMonsterDeadEvent Failed {0}", monsterId);
				throw new SystemException();
			}
			monsterDeadHandles[monsterId] = handle;
		}

		public void RegisterEvents()
		{
		}

		void OnFightMeet_2001(FightEntity entity)
		{
			// Does nothing before fight step 2.
			if (entity.fightData.fightStep < 2)
			{
				return;
			}

			foreach (FightEntity attacker in entity.fightCalc.attackers.Values)
			{
				attacker.Hold(40);

				if (attacker.bLeader)
				{
					attacker.Talk(20023, 30);
				}
			}

			foreach (FightEntity monster in entity.fightCalc.defenders.Values)
			{
				if (monster.monsterinfo != null && monster.monsterinfo.alarm)
				{
					monster.Hold(20);
					monster.CameraFocus(0);
					monster.Talk(20086, 40);
					// Spawns another entity offset by (-200, 100, 0) from the alarmed monster's
					// position.
					monster.fightData.AddFightEntity(false, 10001, monster.pos + new UnityEngine.Vector3(-200, 100, 0), 30);
				}
				else
				{
					monster.Hold(40);
				}
			}
		}

		void OnMonsterDead_10214(FightEntity entity)
		{
			// Runs only while fightEventFlag is 0. The flag is set to 1 at the end, so this
			// reaction happens at most once for a given fight data, even if the method is called
			// again.
			if (entity.fightData.fightEventFlag != 0)
			{
				return;
			}

			foreach (FightEntity attacker in entity.fightCalc.attackers.Values)
			{
				if (!attacker.IsDead())
				{
					// Dead attackers are skipped. The monster that died is passed as the buff's
					// source.
					attacker.AddBuff(3016, 1, entity, false, 0);
				}
			}

			foreach (FightEntity monster in entity.fightCalc.defenders.Values)
			{
				if (monster.monsterinfo != null && monster.monsterinfo.monsterId == 10213)
				{
					monster.Talk(20018, 5);
					monster.Hold(10);
				}
				else
				{
					monster.Hold(10);
				}
			}

			// The added buff is cast to BuffChunGe so its hpPercent can be set to 100.
			BuffChunGe chunge = entity.AddBuff(3003, 1, entity, false, 0) as BuffChunGe;
			chunge.hpPercent = 100;
			entity.Talk(20019, 25);
			entity.fightData.fightEventFlag = 1;
		}
	}
}

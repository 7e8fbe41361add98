/*
 * Picks an attack target for a fight entity from a list of enemies, according to the attacker's
 * AIType. Each strategy skips null and dead enemies and returns null when none remain.
 * Summoner-first narrows the list, then reuses the melee-first ordering.
 */
namespace FenvaLia
{
	using System.Collections.Generic;
	
	public class PVEFindTargetAI
	{
		private static int[] commonMethod = {0,1,2,3,4,5,6,7,8,9};
		/// <summary>
		/// Indexed as [attacker team - 1, target team - 1], so teams are numbered 1 to 3; lower
		/// values are preferred.
		/// </summary>
		private static int[,] teamPriority_1 = {
			{2,0,1},
			{2,0,1},
			{2,0,1}
		};


		public static FightEntity GetTargetCommon(FightEntity atker, List<FightEntity> enemys)
		{
			switch (atker.AIType)
			{
				case (int)PVEAIType.MELEE_FIRST:
					return GetTargetMeleeFirst(atker, enemys);
				
				case (int)PVEAIType.MELEE_LAST:
					return GetTargetMeleeLast(atker, enemys);
				
				case (int)PVEAIType.SUMMONER_FIRST:
					return GetTargetSummonFirst(atker, enemys);
				
				default:
					// Unknown AI types fall back to melee-first.
					return GetTargetMeleeFirst(atker, enemys);
			}
		}

		public static FightEntity GetTargetMeleeFirst(FightEntity atker, List<FightEntity> enemys)
		{
			FightEntity ret = null;
			foreach (FightEntity fi in enemys)
			{
				if (fi == null || fi.IsDead())
				{
					continue;
				}
				else
				{
					if (ret == null)
					{
						ret = fi;
					}
					else if (fi.teamindex < ret.teamindex || (fi.teamindex == ret.teamindex && fi.idxInTeam < ret.idxInTeam))
					{
						ret = fi;
					}
					else
					{
					}
				}
			}
			return ret;
		}

		public static FightEntity GetTargetMeleeLast(FightEntity atker, List<FightEntity> enemys)
		{
			int atkTeam = atker.teamindex;
			int saveWeight = 999;
			FightEntity ret = null;
			int tempTeamIdx;
			int tempInTeamIdx;
			foreach (FightEntity fi in enemys)
			{
				if (fi == null || fi.IsDead())
				{
					continue;
				}
				else
				{
					tempTeamIdx = fi.teamindex;
					tempInTeamIdx = fi.idxInTeam;
					// With every row set to {2,0,1}, a target in team 2 (weight 0) beats team 3
					// (weight 1), which beats team 1 (weight 2); within the same weight the lower
					// idxInTeam wins.
					if (teamPriority_1[atkTeam - 1,tempTeamIdx - 1] < saveWeight || (teamPriority_1[atkTeam - 1,tempTeamIdx - 1] == saveWeight && fi.idxInTeam < ret.idxInTeam))
					{
						saveWeight = teamPriority_1[atkTeam - 1,tempTeamIdx - 1];
						ret = fi;
					}
					else
					{
					}
				}
			}
			return ret;
		}

		// 攻击召唤类武将的召唤物优先
		public static FightEntity GetTargetSummonFirst(FightEntity atker, List<FightEntity> enemys)
		{
			List<FightEntity> enemyMoves = new List<FightEntity>();
			foreach (FightEntity fi in enemys)
			{
				if (fi == null || fi.IsDead())
				{
					continue;
				}
				else if (fi.isSummoned)
				{
					enemyMoves.Add(fi);
				}
			}
			// Falls back to the full list when no living summoned enemy exists.
			if (enemyMoves.Count > 0 )
			{
				return GetTargetMeleeFirst(atker, enemyMoves);
			}
			else
			{
				return GetTargetMeleeFirst(atker, enemys);
			}
		}
	};
}

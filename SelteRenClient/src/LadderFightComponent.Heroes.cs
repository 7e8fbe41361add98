using System.Collections.Generic;
using FenvaLia;

namespace SelteRenClient
{
    public partial class LadderFightComponent
    {
        /// <summary>
        /// Builds the marching heroes from atkData (team 0) and defData (ladderDefTeamIndex), the
        /// teams FightData.CreateLadderHeros fights with, and lets OnUpdate drive them again.
        /// </summary>
        private void CreateClientHeroes()
        {
            atkHeroTable.Clear();
            defHeroTable.Clear();
            AddClientHeroes(atkHeroTable, FightData.CalFightOrder(atkData, 0, false), true);
            AddClientHeroes(defHeroTable, FightData.CalFightOrder(defData, StaticData.ladderDefTeamIndex, false), false);
            bClear = false;
        }

        /// <summary>
        /// Sub-team 1 holds melee heroes (fightPosIndex 0), 2 the others; each hero gets its
        /// sub-team's size for the layout, as in RobComponent.CreateClientFightHeroes.
        /// </summary>
        private void AddClientHeroes(Dictionary<int, ClientLadderHero> table, HeroData[] arr, bool bIsAttacker)
        {
            int[] total = new int[3];
            for (int i = 0, count = 0; i < 15 && count < StaticData.ladderFightMemberCount; i++)
            {
                if (arr[i] == null)
                    continue;
                total[arr[i].info.fightPosIndex == 0 ? 1 : 2]++;
                count++;
            }
            for (int i = 0, count = 0; i < 15 && count < StaticData.ladderFightMemberCount; i++)
            {
                HeroData hd = arr[i];
                if (hd == null)
                    continue;
                int subTeam = hd.info.fightPosIndex == 0 ? 1 : 2;
                ClientLadderHero cHero = new ClientLadderHero();
                cHero.timerMgr = owner.timerMgr;
                cHero.CreateLadderFightHero(hd, bIsAttacker, UserData.GetIndexInSubTeamByPosition(i + 1), subTeam, total[subTeam], this);
                table[hd.heroId] = cHero;
                count++;
            }
        }
    }
}

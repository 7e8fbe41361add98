/*
 * Stages a scripted demo battle on the client. CreateShowBattle builds attacker and defender users
 * from two fixed hero tables, computes the fight locally as a SHOW fight with a fixed seed, and
 * creates a marching hero for every occupied slot on both sides. Once clientReady is true,
 * OnUpdate steps those heroes each frame. CheckCanFight is handed to every hero; it sends
 * FightEnable and sets bClear when no hero is still marching, which also stops the updates.
 * ClearAllFlag, run on disconnect, resets all of this.
 */
using System.Collections.Generic;
using mmo;
using mmo.Client;
using FenvaLia;
using UnityEngine;

namespace SelteRenClient
{
    // 客户端与战斗相关的管理组件
    public class ShowBattleComponent : ClientComponent
    {
        public FightData curFightData;
        public GameData gameData;
        public Dictionary<int, ClientRobFightHero> atkFightHeroTable = new Dictionary<int, ClientRobFightHero>();
        public Dictionary<int, ClientRobFightHero> defFightHeroTable = new Dictionary<int, ClientRobFightHero>();
        public bool clientReady = false; // 客户端播放状况
        /// <summary>
        /// The 1-based count at which heroId 17 appears among the non-null attacker slots in fight
        /// order; runtimeIdJaina does the same for heroId 12.
        /// </summary>
        public int runtimeIdLili; // 出战队列中莉莉的ID
        public int runtimeIdJaina; // 出战队列中吉娜的ID
        /// <summary>
        /// Once true, OnUpdate does nothing until ClearAllFlag resets it.
        /// </summary>
        private bool bClear = false; // 出征是否已结束

        /// <summary>
        /// Each row is read in order as heroId, level, star, quality, one skill level applied to
        /// every skill, and team slot; these rows go into team 1, while the rows of showDefHeroes
        /// go into StaticData.robDefTeamIndex.
        /// </summary>
        private static int[][] showHeroes = new int[][]
        {
            new int[]{2,50,5,5,50,0},
            new int[]{28,50,4,5,50,5},
            new int[]{12,90,5,5,50,7},
            new int[]{17,50,4,5,40,8},
            new int[]{29,50,4,5,40,10},
        };

        private static int[][] showDefHeroes = new int[][]
        {
            new int[]{18,70,5,5,40,2},
            new int[]{11,70,5,5,50,6},
            new int[]{44,70,5,5,40,7},
            new int[]{31,70,5,5,50,9},
            new int[]{41,70,5,5,40,11},
        };

        public UserData showBattleAttcker;
        public UserData showBattleDefender;

        public override void OnAttach()
        {
            gameData = owner.dataComponent as GameData;
            owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
        }

        private void OnDisconnect(int eventId)
        {
            ClearAllFlag();
        }

        public void ClearAllFlag()
        {
            atkFightHeroTable.Clear();
            defFightHeroTable.Clear();

            bClear = false;
            clientReady = false;
            curFightData = null;

            showBattleAttcker = null;
            showBattleDefender = null;
        }

        public void CreateShowBattle()
        {
            showBattleAttcker = new UserData();
            showBattleDefender = new UserData();

            // Only the attacker is given the player's serial.
            showBattleAttcker.props.InitProp("user_serial", gameData.playerData.serial);

            int team = 1;
            int i2 = 0;
            for (; i2 < showHeroes.Length; i2++)
            {
                int i = 0;
                HeroData hd = new HeroData();
                hd.heroId = showHeroes[i2][i++];
                hd.level = showHeroes[i2][i++];
                hd.star = showHeroes[i2][i++];
                hd.quality = showHeroes[i2][i++];
                int skilllevel = showHeroes[i2][i++];
                for (int j = 0; j < hd.skillLevel.Length; ++j)
                {
                    hd.skillLevel[j] = skilllevel;
                }
                int slot = showHeroes[i2][i++];
                // pos stores slot + 1 while heroInTeam uses the slot itself: the first row, with
                // slot 0, gets pos 1 in team 1.
                hd.pos[team] = slot + 1;
                showBattleAttcker.heroInTeam[team, slot] = hd;
                showBattleAttcker.roles.Add(hd.heroId, hd);
            }

            i2 = 0;
            for (; i2 < showDefHeroes.Length; i2++)
            {
                int i = 0;
                HeroData hd = new HeroData();
                hd.heroId = showDefHeroes[i2][i++];
                hd.level = showDefHeroes[i2][i++];
                hd.star = showDefHeroes[i2][i++];
                hd.quality = showDefHeroes[i2][i++];
                int skilllevel = showDefHeroes[i2][i++];
                for (int j = 0; j < hd.skillLevel.Length; ++j)
                {
                    hd.skillLevel[j] = skilllevel;
                }
                int slot = showDefHeroes[i2][i++];
                hd.pos[StaticData.robDefTeamIndex] = slot + 1;
                showBattleDefender.heroInTeam[StaticData.robDefTeamIndex, slot] = hd;
                showBattleDefender.roles.Add(hd.heroId, hd);
            }

            // 在客户端本地产生战报数据
            curFightData = new FightData();
            // A fixed seed of 123 makes every demo start from the same random state.
            curFightData.randomSeed = 123;
            curFightData.InitRobFight(showBattleAttcker, showBattleDefender);
            curFightData.type = FightType.SHOW;
            curFightData.CreateAtkAndDef();
            curFightData.CalcFightProgress(0, false);

            // The client heroes are created from the two users just built, not from the computed
            // fight.
            CreateClientFightHeroes();
        }

        // 收到角色数据，创建角色
        private void CreateClientFightHeroes()
        {
            atkFightHeroTable.Clear();
            defFightHeroTable.Clear();

            // 角色优先级
            int lead = 1;

            HeroData[] fightOrderAtk = FightData.CalFightOrder(showBattleAttcker, lead, false);
            HeroData[] fightOrderDef = FightData.CalFightOrder(showBattleDefender, StaticData.robDefTeamIndex,
                false);

            int validcount = 0;
            int i = 0;
            // Scans at most 15 slots and stops after 10 occupied ones; validcount is 1-based, so
            // with occupied slots 0, 2 and 5 and heroId 17 at slot 5, runtimeIdLili becomes 3.
            // fightOrderAtk must hold at least 15 entries.
            while (i < 15 && validcount < 10)
            {
                HeroData hd = fightOrderAtk[i];

                if (hd == null)
                {
                    i++;
                    continue;
                }

                validcount++;
                if (hd.heroId == 17)
                {
                    runtimeIdLili = validcount;
                }
                if (hd.heroId == 12)
                {
                    runtimeIdJaina = validcount;
                }
                i++;
            }
            AddFightHeroes(atkFightHeroTable, fightOrderAtk, true);
            AddFightHeroes(defFightHeroTable, fightOrderDef, false);
        }

        /// <summary>
        /// One side's marching heroes, built as RobComponent.CreateClientFightHeroes builds them:
        /// sub-team 1 holds melee heroes (fightPosIndex 0), 2 the others, and each hero gets its
        /// sub-team's size.
        /// </summary>
        private void AddFightHeroes(Dictionary<int, ClientRobFightHero> table, HeroData[] arr, bool bIsAttacker)
        {
            // total[1] counts melee heroes and total[2] the rest, while index 0 stays unused;
            // three melee heroes and two others give {0, 3, 2}, and each hero receives its own
            // sub-team's total.
            int[] total = new int[3];
            // Both passes cover indices 0 to 14, so arr must have at least 15 entries.
            for (int i = 0; i < 15; i++)
            {
                if (arr[i] != null)
                    total[arr[i].info.fightPosIndex == 0 ? 1 : 2]++;
            }
            for (int i = 0; i < 15; i++)
            {
                HeroData hd = arr[i];
                if (hd == null)
                    continue;
                int subTeam = hd.info.fightPosIndex == 0 ? 1 : 2;
                ClientRobFightHero cHero = new ClientRobFightHero();
                cHero.timerMgr = owner.timerMgr;
                // Fight-order index i is passed as the 1-based position i + 1, and CheckCanFight
                // is passed as the callback.
                cHero.CreateRobFightHero(hd, bIsAttacker, UserData.GetIndexInSubTeamByPosition(i + 1), subTeam, total[subTeam], CheckCanFight, null);
                cHero.Stand();
                // The table is keyed by heroId, so a hero ID repeated in the order would keep only
                // the later hero.
                table[hd.heroId] = cHero;
            }
        }

        // 战斗节点驱动角色行走(进入战斗场景能够自主行走&释放技能的状态)
        public void StartMarch()
        {
            // Starts every hero on both sides; nothing here checks clientReady, which gates only
            // OnUpdate.
            foreach (ClientRobFightHero ra in atkFightHeroTable.Values)
            {
                ra.StartMarch();
            }
            foreach (ClientRobFightHero rd in defFightHeroTable.Values)
            {
                rd.StartMarch();
            }
        }

        // 检查战斗是否已经完成，完成后改变菜单状态
        public void CheckCanFight(object param)
        {
            // Any hero still marching on either side ends the check, so FightEnable is sent only
            // by a call made when no hero on either side is marching.
            foreach (ClientRobFightHero ra in atkFightHeroTable.Values)
            {
                if (ra.bMarching)
                    return;
            }
            foreach (ClientRobFightHero rd in defFightHeroTable.Values)
            {
                if (rd.bMarching)
                    return;
            }
            // Setting bClear also stops OnUpdate from stepping the heroes any further.
            bClear = true;
            owner.NotifyView("FightEnable", null);
        }

        // Each Framework Loop: the marching heroes move once the view is ready, as in RobComponent.
        public override void OnUpdate(int deltaTime)
        {
            if (bClear || !clientReady)
                return;
            foreach (ClientRobFightHero ch in atkFightHeroTable.Values)
                ch.Update(deltaTime);
            foreach (ClientRobFightHero ch in defFightHeroTable.Values)
                ch.Update(deltaTime);
        }
    }
}

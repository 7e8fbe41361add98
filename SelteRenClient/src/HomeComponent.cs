/*
 * Builds and moves the client-side heroes of the home city. When user data arrives or a summon
 * result comes in, CreateClientHeroes clears the view and both tables and rebuilds them from the
 * player's roles. Home-defence members become a chain of defence heroes that follow one another,
 * and the other roles become randomly moving home heroes, each kind only when its static switch is
 * on. OnUpdate steps every hero in both tables each frame, and a disconnect empties the tables.
 */
using System.Collections.Generic;
using mmo;
using mmo.Client;
using UnityEngine;
using FenvaLia;

namespace SelteRenClient
{
    // 客户端主城管理，客户端型状态组件
    public class HomeComponent : ClientComponent
    {
        public static HomeComponent instance;
        private GameData gameData;

        public override void OnAttach()
        {
            instance = this;
            gameData = owner.dataComponent as GameData;

            owner.eventMgr.AddEventHandler((int)ClientEventId.DataOK, OnUserDataOK);
            owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);

            owner.netConn.AddPacketHandler((int)PIDS2C.SummonResult, OnPkgSummonRes);

            // 每秒执行一次计时器
            owner.timerMgr.AddTimer(1000, OnSecond);
        }

        // 召唤后刷新角色
        private int OnPkgSummonRes(Packet pk)
        {
            // Rebuilds only for 3 to 9 roles; with 2 or with 10 roles the current heroes stay as
            // they are.
            if (gameData.playerData.roles.Count >= 3 && gameData.playerData.roles.Count < 10)
            {
                CreateClientHeroes(gameData.playerData);
            }
            return (int)ErrCode.OK;
        }

        private void OnDisconnect(int eventId)
        {
            heroTable.Clear();
            defenceHero.Clear();
        }

        /// <summary>
        /// 进入游戏收到了角色数据，投递状态机事件
        /// </summary>
        /// <param name="eventId"></param>
        private void OnUserDataOK(int eventId)
        {
            PrintLog("OnUserDataOK");
            // With fewer than 3 roles no heroes are built, but the view is still told that the
            // data is ready.
            if (gameData.playerData.roles.Count >= 3)
            {
                CreateClientHeroes(gameData.playerData);
            }
            owner.NotifyView("OnUserDataOK", null);
        }

        // 收到角色数据，创建角色
        public void CreateClientHeroes(UserData ud)
        {
            // The view clears its heroes before the tables are refilled, and RefreshHomeHeroes is
            // sent once they are.
            owner.NotifyView("ClearHomeHeroes", null);

            heroTable.Clear();
            defenceHero.Clear();
            defenceHeroLeader = 0;
            ClientHero prevHero = null;

            // The iteration order of roles decides which hero leads and the order of the follow
            // chain.
            foreach (HeroData hd in ud.roles.Values)
            {
                if (hd.InTeam(TeamIdx.HomeDefence))
                {
                    if (showDefenceTeam)
                    {
                        // The first defence hero reached becomes defenceHeroLeader, since it was
                        // reset to 0 above.
                        if (defenceHeroLeader == 0)
                        {
                            defenceHeroLeader = hd.heroId;
                        }
                        // client hero
                        ClientDefenceHero ch2 = new ClientDefenceHero();
                        ch2.timerMgr = owner.timerMgr;
                        ch2.CreateHero(hd, StaticData.homeRoad, ClientDefenceHero.summonPoint);
                        // Add throws if a heroId repeats, whereas heroTable below uses the indexer
                        // and overwrites.
                        defenceHero.Add(hd.heroId, ch2);

                        // Each defence hero follows the one created before it, so they walk as a
                        // line behind the leader.
                        if (prevHero != null)
                            ch2.Follow(prevHero);
                        prevHero = ch2;
                        PrintLog("CreateHomeDefenceHero " + ch2.heroData.heroId);
                    }
                }
                else
                {
                    if (showRandHero)
                    {
                        // client hero
                        ClientHomeHero chh = new ClientHomeHero();
                        chh.timerMgr = owner.timerMgr;
                        chh.CreateHomeHero(hd);
                        heroTable[hd.heroId] = chh;
                        PrintLog("CreateHomeRandomMoveHero " + chh.heroData.heroId);
                    }
                }
            }

            owner.NotifyView("RefreshHomeHeroes", null);
        }

        // Each Framework Loop
        public override void OnUpdate(int deltaTime)
        {
            // update client hero
            foreach (ClientHero hero in heroTable.Values)
            {
                hero.Update(deltaTime);
            }
            foreach (ClientHero hero in defenceHero.Values)
            {
                hero.Update(deltaTime);
            }
        }

        // 秒处理
        private void OnSecond(int timerId)
        {
            return;
        }

        /// <summary>
        /// Only heroTable is searched, so defence heroes and unknown IDs are ignored.
        /// </summary>
        public void StopHero(int heroId, float seconds)
        {
            if (heroTable.ContainsKey(heroId))
            {
                heroTable[heroId].StopSeconds(seconds);
            }
        }
        public Dictionary<int, ClientHero> heroTable = new Dictionary<int, ClientHero>();
        public Dictionary<int, ClientHero> defenceHero = new Dictionary<int, ClientHero>();
        public int defenceHeroLeader = 0;

        /// <summary>
        /// Both switches start false, so CreateClientHeroes creates no heroes until they are set.
        /// </summary>
        public static bool showDefenceTeam = false;
        public static bool showRandHero = false;
    }
}

/*
 * Process-wide client singleton. Init first prepares the static tables, protocols, fight nodes,
 * skills, buffs and the fight-event singleton, then attaches the game components under string
 * keys, and finally stores the state monitor.
 */
using mmo.Client;
using mmo;
using FenvaLia;

namespace SelteRenClient
{
    /// <summary>
    /// 客户端世界对象 GameClient ClientObject
    /// </summary>
    public class GameClient : ClientObject
    {
        public static readonly GameClient instance = new GameClient();

        public void Init(IClientStateMonitor lsm)
        {
            // Static data and protocol registration run before any AddComponent, so what the
            // components rely on is ready first.
            StaticData.InitData();

            // 初始化协议
            Protocol.InitProtocol();
            ProtocolGuild.InitProtocol();

            // 初始化节点协议
            FightNode.InitNodes();

            SkillMgr.RegisterSkills();
            BuffMgr.RegisterBuffs();

            // 战斗事件管理器
            FightEvent.CreateSingleton();

            // GameData is added first; the other components read owner.dataComponent as GameData
            // in their OnAttach.
            AddComponent("GameData", new GameData());
            AddComponent("HomeComponent", new HomeComponent());
            AddComponent("RobComponent", new RobComponent());
            AddComponent("LadderFightComponent", new LadderFightComponent());
            AddComponent("ShowBattleComponent", new ShowBattleComponent());
            AddComponent("ClientRealTimePvpFight", new ClientRealTimePvpFight());
            AddComponent("GuildComponent", new ClientGuildComponent()); // 行会
            AddComponent("ClientChat", new ClientChat());
            AddComponent("ClientTopList", new ClientTopList()); // 排行榜

            monitor = lsm;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mmo;
using SelteRenClient;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class GameClientTests
    {
        // GameClient.instance is one a process and Init attaches components only once, so this
        // uses the shared Game (an IClientStateMonitor) that calls Init, instead of a second Init.
        [Fact]
        public void InitAttachesNineComponentsWithHandlersOnRegisteredIds()
        {
            Game g = Game.Get();
            GameClient c = GameClient.instance;
            Assert.Same(g, c.monitor);
            Assert.Same(c.FindComponent("GameData"), c.dataComponent);

            var handlers = (Dictionary<int, PacketHandler>)typeof(NetConnection)
                .GetField("handlerMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c.netConn);
            var targets = handlers.Values.SelectMany(h => h.GetInvocationList()).Select(d => d.Target).ToList();
            foreach (string name in new[] { "GameData", "HomeComponent", "RobComponent", "LadderFightComponent",
                "ShowBattleComponent", "ClientRealTimePvpFight", "GuildComponent", "ClientChat", "ClientTopList" })
            {
                object comp = c.FindComponent(name);
                Assert.NotNull(comp);
                // ShowBattleComponent only listens for the disconnect event.
                Assert.Equal(name != "ShowBattleComponent", targets.Contains(comp));
            }
            // A handler on an id with no packet class would never be reached.
            Assert.Empty(handlers.Keys.Where(id => Packet.CreateById(id) == null));
        }
    }
}

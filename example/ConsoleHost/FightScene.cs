// The console host's part of the engine's fight scene: it plays a fight that reaches the view.
namespace ConsoleHost
{
    public static class FightScene
    {
        public static void OnView(string method, object param)
        {
        }
    }
}

// Console host: does the engine host's part for the client on a console, and no more.
// Usage: ConsoleHost <host:port> <staticdata folder>
// Each stdin line "Component.Method arg ..." calls that public method of the named component;
// every view, monitor and hero view call is printed as "view <method> <summary>"; a line naming
// a field, "Component.field", prints its value (a list's items). A line
// "cast <kind> [arg]" presses a skill button in the next fight (see FightScene).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using mmo;
using mmo.Client;
using FenvaLia;
using SelteRenClient;

namespace ConsoleHost
{
    public class Program : IClientStateMonitor
    {
        static readonly object outLock = new object();

        public static void Print(string method, object param)
        {
            lock (outLock)
                Console.WriteLine("view {0} {1}", method, Summary(param));
        }

        /// A short summary: a value as it is, an object as its type and its plain public fields.
        public static string Summary(object param)
        {
            if (param == null) return "";
            Type t = param.GetType();
            if (t.IsPrimitive || t.IsEnum || param is string) return param.ToString();
            if (param is ICollection) return t.Name + " count=" + ((ICollection)param).Count;
            var fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string) || f.FieldType == typeof(object) || typeof(ICollection).IsAssignableFrom(f.FieldType))
                .Take(8).Select(f => f.Name + "=" + Summary(f.GetValue(param)));
            return t.Name + " " + string.Join(" ", fields);
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: ConsoleHost <host:port> <staticdata folder>");
                return 1;
            }
            StaticData.filePath = args[1].TrimEnd('/') + "/";
            ClientObject.logPrinter = s => { };
            GameClient client = GameClient.instance;
            client.objMonitor = Print;
            ClientHero.sendMessageToView = (m, p, hero) => Print(m, "hero=" + hero.heroData.heroId + " " + Summary(p));
            // The engine's home scene shows both kinds of home heroes and steps them each frame.
            HomeComponent.showDefenceTeam = true;
            HomeComponent.showRandHero = true;
            UnityEngine.Time.deltaTime = 0.05f;
            client.Init(new Program());
            client.objMonitor += OnSceneView;
            client.SetServerConnectString(args[0]);
            client.StartInNewThread();
            // The player acts once the connection is up (or has failed).
            for (int i = 0; i < 100 && !client.NetAvailable; i++)
                System.Threading.Thread.Sleep(50);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                try
                {
                    if (line.StartsWith("cast "))
                        FightScene.Keep(line);
                    else
                        Call(client, line);
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException ? e.InnerException : e;
                    Print("error", inner.GetType().Name + ": " + inner.Message);
                }
            }
            client.StopThread();
            client.StopSocket();
            return 0;
        }

        /// What the engine's scenes do when the client tells the view something.
        static void OnSceneView(string method, object param)
        {
            if (method == "RefreshHomeHeroes")
            {
                foreach (ClientHero ch in HomeComponent.instance.heroTable.Values.Concat(HomeComponent.instance.defenceHero.Values))
                    ch.view = ch.heroData.heroId;
            }
            else
                FightScene.OnView(method, param);
        }

        static void Call(GameClient client, string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string[] name = words[0].Split('.');
            object comp = client.FindComponent(name[0]);
            if (comp == null) throw new ArgumentException("no component " + name[0]);
            // A field the engine's views read, such as GameData.listScrollTips or
            // GameData.playerData.friends: its value, a list's items.
            if (comp.GetType().GetField(name[1]) != null)
            {
                object value = comp;
                foreach (string f in name.Skip(1)) value = value.GetType().GetField(f).GetValue(value);
                Print("return", value is IEnumerable && !(value is string) ? string.Join(" | ", ((IEnumerable)value).Cast<object>().Select(Summary)) : value);
                return;
            }
            MethodInfo method = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name[1] && m.GetParameters().Length == words.Length - 1)
                ?? comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).First(m => m.Name == name[1]);
            int next = 1;
            ParameterInfo[] ps = method.GetParameters();
            object[] values = ps.Select(p => Convert(p.ParameterType, words, ref next)).ToArray();
            // A last string parameter takes the rest of the line.
            if (ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(string) && next < words.Length)
                values[ps.Length - 1] = string.Join(" ", words.Skip(next - 1));
            object ret = method.Invoke(comp, values);
            if (method.ReturnType != typeof(void))
                Print("return", ret);
        }

        /// A plain value takes one word (a missing last string is empty); a class takes one word for
        /// each of its public fields.
        static object Convert(Type t, string[] words, ref int next)
        {
            if (t == typeof(string) && next >= words.Length) return "";
            if (t.IsEnum) return Enum.Parse(t, words[next++]);
            if (t.IsPrimitive || t == typeof(string)) return System.Convert.ChangeType(words[next++], t);
            object obj = Activator.CreateInstance(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (next < words.Length) f.SetValue(obj, Convert(f.FieldType, words, ref next));
            return obj;
        }

        public void OnConnect() { Print("OnConnect", null); }
        public void OnConnectFail() { Print("OnConnectFail", null); }
        public void OnDisconnect() { Print("OnDisconnect", null); }
        public void OnLoginOk() { Print("OnLoginOk", null); }
        public void OnLoginFail(int code, string msg) { Print("OnLoginFail", code + " " + msg); }
        public void OnRegisterOk() { Print("OnRegisterOk", null); }
        public void OnRegisterFail(int code, string msg) { Print("OnRegisterFail", code + " " + msg); }
        public void OnServerEcho() { Print("OnServerEcho", null); }
        public void OnPkgResp(PkgResponse pr) { Print("OnPkgResp", pr); }
        public void OnSimpleResponse(SimpleResponse sr) { Print("OnSimpleResponse", sr); }
        public void OnDataOK() { Print("OnDataOK", null); }
    }
}

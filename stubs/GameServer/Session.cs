// Stand-in for the game server: one client connection and its player (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session : SocketOwner
    {
        static int nextSerial = 1000000;

        public NetConnection conn;
        public UserData ud;
        int seed;

        public Session()
        {
            conn = new NetConnection(this);
            conn.AddPacketHandler((int)ProtocolId.Version, OnVersion);
            conn.AddPacketHandler((int)ProtocolId.Login, OnLogin);
            conn.AddPacketHandler((int)ProtocolId.Register, OnRegister);
            conn.AddPacketHandler((int)ProtocolId.TokenLogin, OnTokenLogin);
            conn.AddPacketHandler((int)ProtocolId.UpdateAccount, OnUpdateAccount);
            conn.AddPacketHandler((int)ProtocolId.Ping, pk => { Send(pk); return 0; });
            conn.AddPacketHandler((int)ProtocolId.Echo, pk => { Send(pk); return 0; });
            conn.AddPacketHandler((int)ProtocolId.SimpleRequest, OnSimpleRequest);
            conn.AddPacketHandler((int)PIDC2S.LoadWorldBoss, OnLoadWorldBoss);
            conn.AddPacketHandler((int)PIDC2S.GetSettingProp, OnGetSettingProp);
            conn.AddPacketHandler((int)PIDC2S.GetMissionData, OnGetMissionData);
            conn.AddPacketHandler((int)PIDC2S.GMCommand, OnGMCommand);
            requests[(int)ReqId.GetMapAwardState] = OnGetMapAwardState;
            InitPve();
            InitHeroes();
            InitShops();
            InitSocial();
            InitGuild();
            InitPvp();
        }

        // Each Session.*.cs file registers its handlers here.
        partial void InitPve();
        partial void InitHeroes();
        partial void InitShops();
        partial void InitSocial();
        partial void InitGuild();
        partial void InitPvp();

        /// Handlers of the requests sent through SimpleRequest, by ReqId.
        public Dictionary<int, Action<SimpleRequest>> requests = new Dictionary<int, Action<SimpleRequest>>();

        public T Create<T>(int id) where T : Packet
        {
            return (T)Packet.CreateById(id);
        }

        public void Send(Packet pk)
        {
            conn.SendPacket(pk);
        }

        public void SendResult(int id, int code, string msg)
        {
            PacketResult pr = Create<PacketResult>(id);
            pr.resCode = code;
            pr.resMsg = msg;
            Send(pr);
        }

        public void SendSimple(int id, int num)
        {
            PacketSimple ps = Create<PacketSimple>(id);
            ps.num = num;
            Send(ps);
        }

        public void Send2Int(int id, int n1, int n2)
        {
            Packet2Int p = Create<Packet2Int>(id);
            p.num1 = n1;
            p.num2 = n2;
            Send(p);
        }

        public void OnSocketReady()
        {
            // Held from here on: before its socket is attached a connection reads as closed.
            lock (Program.sessions) Program.sessions.Add(this);
            seed = new Random().Next(1, 1000000);
            SendResult((int)ProtocolId.RandomSeed, seed, "");
        }

        public void OnSocketClose()
        {
        }

        public void OnUnregisterPacket()
        {
        }

        int OnVersion(Packet pk)
        {
            PacketResult pr = (PacketResult)pk;
            bool ok = Cryption.CheckVersionSign(pr.resCode, seed % 10000);
            SendResult((int)ProtocolId.Version, ok ? 0 : 1, ok ? Comm.verGame : "bad version sign");
            return 0;
        }

        int OnLogin(Packet pk)
        {
            string name = ((PacketLogin)pk).info.loginName;
            bool ok = Comm.ValidUserId(name);
            SendResult((int)ProtocolId.LoginResult, ok ? 0 : 1, ok ? "" : "invalid name");
            if (ok) EnterGame(name);
            return 0;
        }

        int OnRegister(Packet pk)
        {
            bool ok = Comm.ValidUserId(((PacketLogin)pk).info.loginName);
            SendResult((int)ProtocolId.RegisterResult, ok ? 0 : 1, ok ? "" : "invalid name");
            return 0;
        }

        int OnTokenLogin(Packet pk)
        {
            string name = ((PacketToken)pk).user_id;
            bool ok = Comm.ValidUserId(name);
            SendResult((int)ProtocolId.TokenLoginResult, ok ? 0 : 1, ok ? "" : "invalid name");
            if (ok) EnterGame(name);
            return 0;
        }

        int OnUpdateAccount(Packet pk)
        {
            bool ok = Comm.ValidUserId(((PacketLogin)pk).info.loginName);
            SendResult((int)ProtocolId.UpdateAccountResult, ok ? 0 : 1, ok ? "" : "invalid name");
            return 0;
        }

        /// Makes the player from the player file (entering again under the same name, the
        /// connection keeps its serial and the stages played) and sends it as the client expects
        /// on entering.
        void EnterGame(string name)
        {
            UserData before = ud != null && ud.name == name ? ud : null;
            ud = LoadPlayer(Program.playerFile, name, before != null ? before.serial : nextSerial++);
            if (before != null)
                foreach (StageData played in before.stages.Values) ud.stages[played.stageId] = played;
            SendSimple((int)ProtocolId.SvrId, 1);
            foreach (PropMgr props in new[] { ud.props, ud.today.props })
            {
                PacketPropMgr pm = Create<PacketPropMgr>((int)ProtocolId.PropertiesMgr);
                pm.propMgr = props;
                Send(pm);
            }
            PacketPlayerData pd = Create<PacketPlayerData>((int)PIDS2C.PlayerData);
            pd.ud = ud;
            Send(pd);
            // The bag is not in the player data: it follows as the item table.
            PacketItemTable it = Create<PacketItemTable>((int)PIDS2C.ItemTable);
            it.items = ud.items;
            Send(it);
            PacketStageDataList sl = Create<PacketStageDataList>((int)PIDS2C.UserStageData);
            sl.stages = ud.stages;
            Send(sl);
            SendChatLists();
        }

        /// Player file rows, tab-separated: "prop name value", "hero heroId level star quality
        /// pos0..pos4", "item itemId count", "stage stageId stars", "legion type level" (learned and
        /// taken into the first free legion skill slot).
        public static UserData LoadPlayer(string file, string name, int serial)
        {
            UserData u = new UserData();
            u.props.tableName = "user";
            u.props.InitProp("user_serial", serial);
            u.today.props.InitProp("user_serial", serial);
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('\t');
                if (f[0] == "prop")
                {
                    int n;
                    u.props.InitProp(f[1], int.TryParse(f[2], out n) ? (object)n : f[2]);
                }
                else if (f[0] == "hero")
                {
                    HeroData hd = new HeroData();
                    hd.user_serial = serial;
                    hd.heroId = int.Parse(f[1]);
                    hd.level = int.Parse(f[2]);
                    hd.star = int.Parse(f[3]);
                    hd.quality = int.Parse(f[4]);
                    for (int i = 0; i < hd.pos.Length; i++) hd.pos[i] = int.Parse(f[5 + i]);
                    u.roles.Add(hd.heroId, hd);
                }
                else if (f[0] == "item")
                    u.items[int.Parse(f[1])] = new ItemData { itemId = int.Parse(f[1]), count = int.Parse(f[2]) };
                else if (f[0] == "stage")
                    u.stages[int.Parse(f[1])] = new StageData { stageId = int.Parse(f[1]), stars = int.Parse(f[2]) };
                else if (f[0] == "legion")
                {
                    u.legionTechDic[int.Parse(f[1])] = int.Parse(f[2]);
                    u.legionSkillUsed[Array.IndexOf(u.legionSkillUsed, 0)] = int.Parse(f[1]);
                }
            }
            u.props.InitProp("name", name);
            return u;
        }

        int OnSimpleRequest(Packet pk)
        {
            SimpleRequest sr = ((PacketSimpleRequest)pk).sr;
            Action<SimpleRequest> handler;
            if (requests.TryGetValue(sr.requestId, out handler)) handler(sr);
            else
            {
                PacketSimpleResponse resp = Create<PacketSimpleResponse>((int)ProtocolId.SimpleResponse);
                resp.sr.SetResp(sr, (int)ErrCode.InvalidReq);
                Send(resp);
            }
            return 0;
        }

        void OnGetMapAwardState(SimpleRequest sr)
        {
            foreach (MapAwardState mas in ud.mapAwardState.Values)
                for (int i = 0; i < mas.boxState.Length; i++)
                    if (mas.boxState[i] != 0) Send2Int((int)PIDS2C.MapAwardState, mas.mapId, i);
        }

        /// Sets a property of the player and tells the client, as the server does on any change.
        public void SetProp(PropMgr props, string name, object value, string reason)
        {
            props.SetProp(name, value, reason);
            SendProp(ProtocolId.PropertyChanged, props, name, value, reason);
        }

        void SendProp(ProtocolId id, PropMgr props, string name, object value, string reason)
        {
            PacketProperty pp = Create<PacketProperty>((int)id);
            pp.tableName = props.tableName;
            pp.propName = name;
            pp.propValue = value;
            pp.reason = reason;
            Send(pp);
        }

        /// GM commands of the stand-in: "prop name value", "table" (the player's property table
        /// again), "day [1]" (a new day; 1: the first of a month), "value key n" (a common value),
        /// "notify itemId count" (the items panel notice), "add name n" (adds n to a property: its
        /// new value, then the delta), "msg text" (a message to the player), "tip text" (a scroll
        /// tip to every player online).
        int OnGMCommand(Packet pk)
        {
            string[] w = ((PacketResult)pk).resMsg.Split(' ');
            int n;
            if (w[0] == "prop" && w.Length == 3)
                SetProp(ud.props, w[1], int.TryParse(w[2], out n) ? (object)n : w[2], "gm");
            else if (w[0] == "table")
            {
                PacketPropMgr pm = Create<PacketPropMgr>((int)ProtocolId.PropertiesMgr);
                pm.propMgr = ud.props;
                Send(pm);
            }
            else if (w[0] == "day")
            {
                ud.today.props.properties.Clear();
                // The first day of a month starts the month's check-in count again, as the client does.
                if (w.Length > 1 && w[1] == "1") ud.props.SetProp("check_in_times", 0, "");
                SendSimple((int)PIDS2C.DayChanged, w.Length > 1 ? int.Parse(w[1]) : 0);
            }
            else if (w[0] == "value" && w.Length == 3)
            {
                ud.SetCommonValue(int.Parse(w[1]), int.Parse(w[2]));
                Send2Int((int)PIDS2C.CommonValueChange, int.Parse(w[1]), int.Parse(w[2]));
            }
            else if (w[0] == "notify" && w.Length == 3)
            {
                PacketNotifyItems ni = Create<PacketNotifyItems>((int)PIDS2C.NotifyItemsPanel);
                ni.lstItems.Add(new ItemData { itemId = int.Parse(w[1]), count = int.Parse(w[2]) });
                Send(ni);
            }
            else if (w[0] == "add" && w.Length == 3)
            {
                int delta = int.Parse(w[2]);
                ud.props.AddProp(w[1], delta, "gm");
                SendProp(ProtocolId.PropertyChanged, ud.props, w[1], ud.props.properties[w[1]], "gm");
                SendProp(ProtocolId.PropertyDelta, ud.props, w[1], delta, "gm");
            }
            else if (w[0] == "msg")
                SendResult((int)ProtocolId.ShowMsg, 0, string.Join(" ", w, 1, w.Length - 1));
            else if (w[0] == "tip")
            {
                string text = string.Join(" ", w, 1, w.Length - 1);
                lock (Program.sessions)
                    foreach (Session s in Program.sessions)
                        if (s.ud != null) s.SendResult((int)PIDS2C.ScrollTips, 0, text);
            }
            return 0;
        }

        int OnLoadWorldBoss(Packet pk)
        {
            PacketWorldBoss wb = Create<PacketWorldBoss>((int)PIDS2C.WorldBoss);
            wb.wb = new WorldBoss();
            Send(wb);
            return 0;
        }

        int OnGetSettingProp(Packet pk)
        {
            PacketPropMgr pm = Create<PacketPropMgr>((int)PIDS2C.SettingProp);
            pm.propMgr = new PropMgr();
            pm.propMgr.tableName = "user_setting";
            pm.propMgr.InitProp("user_serial", ud.serial);
            Send(pm);
            return 0;
        }

        int OnGetMissionData(Packet pk)
        {
            foreach (MissionData md in ud.missions)
            {
                PacketMission pm = Create<PacketMission>((int)PIDS2C.Mission);
                pm.md = md;
                Send(pm);
            }
            return 0;
        }
    }
}

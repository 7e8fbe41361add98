// Stand-in for the game server: guilds, members and requests, shop, skills, guild stages and loot (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        /// The guilds the players made, as long as the server runs.
        static List<GuildData> guilds = new List<GuildData>();
        static int nextGuildId = 1;
        /// The guild stage this player is fighting and the fight's seed.
        GuildStageData guildFight;
        int guildFightSeed;

        partial void InitGuild()
        {
            conn.AddPacketHandler((int)PIDGuild.c2sCreate, OnCreateGuild);
            conn.AddPacketHandler((int)PIDGuild.c2sRequest, OnGuildRequest);
            conn.AddPacketHandler((int)PIDC2S.PveDone, OnGuildFightDone);
            conn.AddPacketHandler((int)PIDGuild.c2sGuildList, pk =>
            {
                PacketGuildList p = Create<PacketGuildList>((int)PIDGuild.s2cGuildList);
                p.guilds = guilds.ToDictionary(x => x.guildId);
                Send(p);
                return 0;
            });
            Guild(PIDGuild.c2sGuildData, (g, pk) => SendGuild(g));
            Guild(PIDGuild.c2sGuildShop, (g, pk) =>
            {
                foreach (GuildShopData shop in g.shops) { PacketGuildShop p = Create<PacketGuildShop>((int)PIDGuild.s2cGuildShop); p.shop = shop; Send(p); }
            });
            Guild(PIDGuild.c2sAccept, (g, pk) => Answer(g, Num(pk), true));
            Guild(PIDGuild.c2sRefuse, (g, pk) => Answer(g, Num(pk), false));
            Guild(PIDGuild.c2sRank, (g, pk) =>
            {
                GuildMember m = g.members[Num(pk)];
                if (m.guildRank == (int)GuildRank.Master) return;
                NewRank(g, m, m.guildRank == (int)GuildRank.Official ? GuildRank.Normal : GuildRank.Official);
                Log(g, GuildLogType.RankChange, m.name);
            });
            Guild(PIDGuild.c2sChangeMaster, (g, pk) =>
            {
                NewRank(g, g.members[ud.serial], GuildRank.Normal);
                NewRank(g, g.members[Num(pk)], GuildRank.Master);
                Log(g, GuildLogType.ChangeMaster, g.members[Num(pk)].name);
            });
            Guild(PIDGuild.c2sKick, (g, pk) => Leave(g, Num(pk), GuildLogType.Kick));
            Guild(PIDGuild.c2sQuit, (g, pk) => Leave(g, ud.serial, GuildLogType.Quit));
            Guild(PIDGuild.c2sDismiss, OnDismiss);
            Guild(PIDGuild.c2sModifyDesc, (g, pk) => g.desc = ((PacketString)pk).str);
            Guild(PIDGuild.c2sModifyNotice, (g, pk) => Log(g, GuildLogType.Notice, g.notice = ((PacketString)pk).str));
            Guild(PIDGuild.c2sModifyOpt, (g, pk) => Log(g, GuildLogType.OptChange, "join " + (g.requesterJoinOpt = Num(pk))));
            Guild(PIDGuild.c2sModifyLvLimit, (g, pk) => Log(g, GuildLogType.OptChange, "level " + (g.requesterLevelMin = Num(pk))));
            Guild(PIDGuild.c2sModifyIcon, (g, pk) => g.guildIcon = Num(pk));
            Guild(PIDGuild.c2sBuild, OnGuildBuild);
            Guild(PIDGuild.c2sUpgradeSkill, (g, pk) =>
            {
                Packet2Int p = (Packet2Int)pk;
                g.skills[p.num1] = p.num2;
                ToGuild(g, s => s.Send2Int((int)PIDGuild.s2cSkill, p.num1, p.num2));
            });
            Guild(PIDGuild.c2sBuy, OnGuildBuy);
            Guild(PIDGuild.c2sOpenMap, OnGuildOpenMap);
            Guild(PIDGuild.c2sPrepareFight, OnPrepareGuildFight);
            Guild(PIDGuild.c2sStageDmgList, (g, pk) =>
            {
                PacketGuildDamageList p = Create<PacketGuildDamageList>((int)PIDGuild.s2cStageDmgList);
                p.lst = g.dmgList.ContainsKey(Num(pk)) ? g.dmgList[Num(pk)] : new List<GuildMemberDamageData>();
                Send(p);
            });
            Guild(PIDGuild.c2sStageLootList, (g, pk) => SendLoot(g));
            Guild(PIDGuild.c2sWaitItem, (g, pk) =>
            {
                int itemId = ((Packet2Int)pk).num1;
                if (!g.waitingItemQueue.ContainsKey(itemId)) g.waitingItemQueue[itemId] = new List<GuildWaitLootUnit>();
                g.waitingItemQueue[itemId].Add(new GuildWaitLootUnit { guildID = g.guildId, itemId = itemId, user_serial = ud.serial, applyTime = Timer.TimestampNow(), subIndex = g.GetWaitQueueID() });
                SendLoot(g);
            });
            Guild(PIDGuild.c2sStageLootLog, (g, pk) => { PacketGuildLootLog p = Create<PacketGuildLootLog>((int)PIDGuild.s2cStageLootLog); p.lst = g.lootLogs; Send(p); });
            Guild(PIDGuild.c2sOrz, (g, pk) =>
            {
                int target = ((Packet2Int)pk).num1;
                if (!ud.today.orzTargetValid(target)) return;
                ud.today.AddOrzTarget(target);
                SetProp(ud.today.props, "orz_times", ud.today.orz_times + 1, "orz");
            });
        }

        /// A handler of a guild request: it runs only for a player in a guild, with that guild.
        void Guild(PIDGuild id, Action<GuildData, Packet> handler)
        {
            conn.AddPacketHandler((int)id, pk =>
            {
                GuildData g = guilds.Find(x => ud != null && x.guildId == ud.guild_id);
                if (g != null) handler(g, pk);
                return 0;
            });
        }

        static int Num(Packet pk)
        {
            return ((PacketSimple)pk).num;
        }

        /// Calls send for every member of the guild the server holds.
        static void ToGuild(GuildData g, Action<Session> send)
        {
            Session[] all;
            lock (Program.sessions) all = Program.sessions.Where(s => s.ud != null && g.members.ContainsKey(s.ud.serial)).ToArray();
            foreach (Session s in all) send(s);
        }

        void Log(GuildData g, GuildLogType type, string content)
        {
            GuildLog log = new GuildLog { dt = Timer.GameNow(), log_type = (int)type, content = content };
            g.logs.Insert(0, log);
            ToGuild(g, s => { PacketGuildLog p = Create<PacketGuildLog>((int)PIDGuild.s2cGuildLog); p.log = log; s.Send(p); });
        }

        void SendGuild(GuildData g)
        {
            PacketGuildData p = Create<PacketGuildData>((int)PIDGuild.s2cGuildData);
            p.guild = g;
            p.myRank = g.members[ud.serial].guildRank;
            Send(p);
            PacketGuildStageList sl = Create<PacketGuildStageList>((int)PIDGuild.s2cStageDataList);
            sl.dic = g.guildStages;
            Send(sl);
        }

        void SendInRequest()
        {
            PacketIntList p = Create<PacketIntList>((int)PIDGuild.s2cGuildInRequest);
            p.listInt = ud.guildInRequest;
            Send(p);
        }

        int OnCreateGuild(Packet pk)
        {
            PacketCreateGuild c = (PacketCreateGuild)pk;
            bool empty = string.IsNullOrWhiteSpace(c.guildName);
            if (empty || guilds.Exists(x => x.guildName == c.guildName))
            {
                SendResult((int)ProtocolId.ErrorResult, (int)(empty ? ErrCode.InvalidName : ErrCode.NameUsed), "guild name");
                return 0;
            }
            GuildData g = new GuildData { guildId = nextGuildId++, guildIcon = c.guildIcon, guildName = c.guildName, guildLevel = 1, notice = "", desc = "" };
            g.RefreshShop();
            guilds.Add(g);
            Join(g, GuildRank.Master);
            return 0;
        }

        /// The player applies to join a guild; its members get the requester list.
        int OnGuildRequest(Packet pk)
        {
            GuildData g = guilds.Find(x => x.guildId == Num(pk));
            if (g == null) return 0;
            g.requester[ud.serial] = Short(ud);
            ud.guildInRequest.Add(g.guildId);
            SendInRequest();
            ToGuild(g, s => { PacketRequestList p = Create<PacketRequestList>((int)PIDGuild.s2cRequestList); p.listRequester = g.requester; s.Send(p); });
            return 0;
        }

        /// This player joins the guild: the members get the new member, the player its guild.
        void Join(GuildData g, GuildRank rank)
        {
            SetProp(ud.props, "guild_id", g.guildId, "guild");
            SetProp(ud.props, "guild_rank", (int)rank, "guild");
            ud.guildName = g.guildName;
            GuildMember m = new GuildMember();
            m.Copy(ud);
            m.guildRank = (int)rank;
            ToGuild(g, s => { PacketGuildMember p = Create<PacketGuildMember>((int)PIDGuild.s2cNewMember); p.mem = m; s.Send(p); });
            g.members.Add(ud.serial, m);
            Log(g, GuildLogType.Join, ud.name);
            SendGuild(g);
        }

        /// Accepts or refuses a requester (0: every requester).
        void Answer(GuildData g, int serial, bool accept)
        {
            foreach (int r in serial == 0 ? g.requester.Keys.ToList() : new List<int> { serial })
            {
                g.requester.Remove(r);
                Session s = Find(r);
                if (s == null) continue;
                s.ud.guildInRequest.Remove(g.guildId);
                if (accept) s.Join(g, GuildRank.Normal);
                else s.SendInRequest();
            }
        }

        void NewRank(GuildData g, GuildMember m, GuildRank rank)
        {
            m.guildRank = (int)rank;
            Session s = Find(m.serial);
            if (s != null) s.SetProp(s.ud.props, "guild_rank", (int)rank, "guild");
            ToGuild(g, x => x.Send2Int((int)PIDGuild.s2cNewRank, m.serial, (int)rank));
        }

        /// A member quits or is kicked; a master who leaves hands over to the first vice master.
        void Leave(GuildData g, int serial, GuildLogType type)
        {
            GuildMember m = g.members[serial];
            ToGuild(g, s => s.SendSimple((int)PIDGuild.s2cQuit, serial));
            g.members.Remove(serial);
            Session left = Find(serial);
            if (left != null)
            {
                left.SetProp(left.ud.props, "guild_id", 0, "guild");
                left.SetProp(left.ud.props, "guild_rank", 0, "guild");
            }
            if (g.members.Count == 0)
            {
                guilds.Remove(g);
                return;
            }
            if (m.guildRank == (int)GuildRank.Master) NewRank(g, g.members[g.GetFirstVp()], GuildRank.Master);
            Log(g, type, m.name);
        }

        /// The master dismisses the guild: every member leaves it and it is gone from the list.
        void OnDismiss(GuildData g, Packet pk)
        {
            if (g.members[ud.serial].guildRank != (int)GuildRank.Master) return;
            ToGuild(g, s =>
            {
                s.SendSimple((int)PIDGuild.s2cDismiss, g.guildId);
                s.SetProp(s.ud.props, "guild_id", 0, "guild");
                s.SetProp(s.ud.props, "guild_rank", 0, "guild");
            });
            guilds.Remove(g);
        }

        /// A build adds 100 experience and gold a type step; the guild levels up by guild_exp.
        void OnGuildBuild(GuildData g, Packet pk)
        {
            int n = 100 * (Num(pk) + 1), need;
            g.gold += n;
            g.guildExp += n;
            while (g.guildLevel < GuildData.max_guild_level && GuildData.expLevelUp.TryGetValue(g.guildLevel, out need) && g.guildExp >= need)
            {
                g.guildExp -= need;
                g.guildLevel++;
            }
            ToGuild(g, s => s.Send2Int((int)PIDGuild.s2cGuildExp, g.guildLevel, g.guildExp));
            ToGuild(g, s => { PacketInt64 p = Create<PacketInt64>((int)PIDGuild.s2cGuildGold); p.num = g.gold; s.Send(p); });
            Log(g, GuildLogType.Build, ud.name);
        }

        /// Buys goods num2 of shop num1: the guild's stock drops by the row's count, the player gets it.
        void OnGuildBuy(GuildData g, Packet pk)
        {
            Packet3Int p = (Packet3Int)pk;
            ItemData item = (p.num1 == 0 ? GuildShopInfo.normal : GuildShopInfo.good).shopItems[p.num3].item;
            g.shops[p.num1].goodsRemain[p.num2] -= item.count;
            Award(item.itemId, item.count);
            Log(g, GuildLogType.ShopBuy, ud.name);
        }

        void SendStage(GuildData g, GuildStageData st)
        {
            ToGuild(g, s => { PacketGuildStageData p = Create<PacketGuildStageData>((int)PIDGuild.s2cStageData); p.stageData = st; s.Send(p); });
        }

        static int[] FullHP()
        {
            return Enumerable.Repeat(CONST.TEN_THOUSAND, StaticData.GuildStageMonsterMaxCount).ToArray();
        }

        /// Opens the guild map at its first stage and first step, monsters at full health.
        void OnGuildOpenMap(GuildData g, Packet pk)
        {
            MapInfo map = MapInfo.table[Num(pk)];
            GuildStageData st = new GuildStageData { guildId = g.guildId, mapId = map.mapId, stageId = map.stages[0], startTime = Timer.TimestampNow(), monsterHP = FullHP() };
            g.guildStages[map.mapId] = st;
            g.CalMonsterID(map.mapId);
            Log(g, GuildLogType.InstanceReset, map.mapName);
            SendStage(g, st);
        }

        /// Takes the stage for this player, counts the day's times and starts the guild fight.
        void OnPrepareGuildFight(GuildData g, Packet pk)
        {
            GuildStageData st = g.guildStages[Num(pk)];
            st.CheckFightState();
            if (st.curFightUser != 0 && st.curFightUser != ud.serial)
            {
                SendResult((int)ProtocolId.ErrorResult, (int)ErrCode.GuildMateFighting, "");
                return;
            }
            st.curFightUser = ud.serial;
            st.curFightState = 1;
            st.curFightStartTime = Timer.TimestampNow();
            SendStage(g, st);
            ud.AddGuildMapTimes(st.mapId, 1);
            PacketGuilMapTimes mt = Create<PacketGuilMapTimes>((int)PIDGuild.s2cGuildMapTimes);
            mt.dic = ud.guildMapTimes;
            Send(mt);
            guildFight = st;
            guildFightSeed = new Random().Next();
            PacketFightBegin fb = Create<PacketFightBegin>((int)PIDS2C.PveFightBegin);
            fb.stageId = st.stageId;
            Send(fb);
            PacketFightData fd = Create<PacketFightData>((int)PIDS2C.PveFightNodes);
            fd.fightData.randomSeed = guildFightSeed;
            fd.fightData.type = FightType.GUILD;
            Send(fd);
        }

        /// The end of a guild fight: the server plays it with FenvaLia for the damage and the
        /// monsters' health; a cleared step moves on to the next, a cleared stage leaves its loot.
        int OnGuildFightDone(Packet pk)
        {
            GuildStageData st = guildFight;
            GuildData g = guilds.Find(x => ud != null && x.guildId == ud.guild_id);
            guildFight = null;
            if (st == null || g == null) return 0;
            FightData fd = new FightData();
            fd.randomSeed = guildFightSeed;
            ud.CalcHeroTeam();
            fd.InitGuildPveFight(st.stageId, ud, (byte)st.fightStep, st.monsterHP);
            fd.CreateAtkAndDef();
            PlayWithCasts(fd, (PacketPVEDone)pk);
            int damage = (int)fd.atkTotalDmg;
            List<GuildMemberDamageData> list;
            GuildMemberDamageData mine = g.dmgList.TryGetValue(st.mapId, out list) ? list.Find(d => d.user_serial == ud.serial) : null;
            g.UpdateMemberDamage(new GuildMemberDamageData { guild_id = g.guildId, user_serial = ud.serial, mapId = st.mapId, totalDamage = damage + (mine == null ? 0 : mine.totalDamage), time = Timer.TimestampNow() });
            st.monsterHP = new int[StaticData.GuildStageMonsterMaxCount];
            foreach (FightEntity e in fd.stepDefenders[0].Values)
                if (e.hp > 0) st.monsterHP[e.teamindex - 1] = Math.Max(1, (int)(e.hp * 10000L / e.GetMaxHp()));
            st.curFightUser = st.curFightState = st.curFightStartTime = 0;
            StageInfo si = StageInfo.table[st.stageId];
            if (fd.finalWin && st.fightStep + 1 < si.monsterId.GetLength(0) && si.monsterId[st.fightStep + 1, 0] > 0)
            {
                st.fightStep++;
                st.monsterHP = FullHP();
                g.CalMonsterID(st.mapId);
            }
            else if (fd.finalWin)
            {
                st.state = 1;
                foreach (int itemId in MapInfo.table[st.mapId].guildDrop)
                    g.guildStageLoot[itemId] = (g.guildStageLoot.ContainsKey(itemId) ? g.guildStageLoot[itemId] : 0) + 1;
                Log(g, GuildLogType.InstanceDone, si.stageName);
            }
            SendStage(g, st);
            PacketGuildStageComplete gc = Create<PacketGuildStageComplete>((int)PIDS2C.GuildStageComplete);
            gc.totalDamage = damage;
            Send(gc);
            return 0;
        }

        void SendLoot(GuildData g)
        {
            PacketGuildLootList p = Create<PacketGuildLootList>((int)PIDGuild.s2cStageLootList);
            foreach (KeyValuePair<int, int> kv in g.guildStageLoot)
                p.lootList.Add(new GuildLootListUnit { itemId = kv.Key, itemCount = kv.Value, waitingUser = g.waitingItemQueue.ContainsKey(kv.Key) ? g.waitingItemQueue[kv.Key] : new List<GuildWaitLootUnit>() });
            Send(p);
        }
    }
}

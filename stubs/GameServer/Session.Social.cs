// Stand-in for the game server: mail, friends and private messages, chat, top lists (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        /// Top list types of the stand-in: 0 level, 1 fame.
        static readonly Func<UserData, long>[] topValues = { u => u.level, u => u.fame };
        /// World chat and whispers, newest first, as long as the server runs; guild chat is kept in its guild.
        static List<PacketChatBroadcast> chats = new List<PacketChatBroadcast>();

        partial void InitSocial()
        {
            conn.AddPacketHandler((int)PIDC2S.SendMail, OnSendMail);
            conn.AddPacketHandler((int)PIDC2S.GetMailAttachment, OnGetMailAttachment);
            conn.AddPacketHandler((int)PIDC2S.DelMail, OnDelMail);
            conn.AddPacketHandler((int)PIDC2S.AddFriend, OnAddFriend);
            conn.AddPacketHandler((int)PIDC2S.SearchFriend, OnSearchFriend);
            conn.AddPacketHandler((int)PIDC2S.SendMsg, OnSendMsg);
            conn.AddPacketHandler((int)PIDC2S.LoadMsg, pk =>
            {
                PacketMsgWithFriend p = Create<PacketMsgWithFriend>((int)PIDS2C.MsgWithFriend);
                p.listMsg = ud.GetMsgWith(((PacketSimple)pk).num);
                Send(p);
                return 0;
            });
            conn.AddPacketHandler((int)PIDC2S.SearchChatTarget, OnSearchChatTarget);
            conn.AddPacketHandler((int)PIDC2S.Chat, OnChat);
            conn.AddPacketHandler((int)PIDC2S.GMCommand, OnGMMail);
            requests[(int)ReqId.ResponseAddFriend] = OnResponseAddFriend;
            requests[(int)ReqId.RemoveFriend] = sr => Unfriend(sr.requestParam);
            requests[(int)ReqId.SendStr] = OnSendStr;
            requests[(int)ReqId.GetStr] = OnGetStr;
            requests[(int)ReqId.GetTopListGroup] = OnGetTopListGroup;
            requests[(int)ReqId.GetTopListData] = OnGetTopListData;
        }

        /// The session of a player the server holds, by serial; null if none.
        static Session Find(int serial)
        {
            lock (Program.sessions) return Program.sessions.FirstOrDefault(s => s.ud != null && s.ud.serial == serial);
        }

        static UserShortData Short(UserData u)
        {
            UserShortData usd = new UserShortData();
            usd.Copy(u);
            return usd;
        }

        void Mail(MailData mail)
        {
            ud.mails.Add(mail);
            PacketMail pm = Create<PacketMail>((int)PIDS2C.Mail);
            pm.mail = mail;
            Send(pm);
        }

        int OnSendMail(Packet pk)
        {
            MailData mail = ((PacketMail)pk).mail;
            Session to = Find(mail.user_serial);
            if (to == null) return 0;
            mail.sender_serial = ud.serial;
            mail.sender_name = ud.name;
            mail.send_time = Timer.TimestampNow();
            mail.state = (int)MailState.Unread;
            to.Mail(mail);
            return 0;
        }

        /// GM command "mail itemId count": a system mail to the player with that attachment.
        int OnGMMail(Packet pk)
        {
            string[] w = ((PacketResult)pk).resMsg.Split(' ');
            if (w[0] != "mail" || w.Length != 3) return 0;
            MailData mail = new MailData { user_serial = ud.serial, sender_name = "system", send_time = Timer.TimestampNow(), title = "gm", content = "" };
            mail.items.Add(new ItemData { itemId = int.Parse(w[1]), count = int.Parse(w[2]) });
            Mail(mail);
            return 0;
        }

        MailData FindMail(int sender, int time, int id)
        {
            return ud.mails.FirstOrDefault(m => m.sender_serial == sender && m.send_time == time && (id == 0 || m.mail_id == id));
        }

        int OnGetMailAttachment(Packet pk)
        {
            Packet3Int p = (Packet3Int)pk;
            MailData mail = FindMail(p.num1, p.num2, p.num3);
            if (mail == null) return 0;
            if (!mail.HasAttachment())
            {
                mail.state = (int)MailState.Read;
                return 0;
            }
            ud.mails.Remove(mail);
            foreach (ItemData it in mail.items)
                Award(it.itemId, it.count);
            return 0;
        }

        int OnDelMail(Packet pk)
        {
            Packet2Int p = (Packet2Int)pk;
            ud.mails.Remove(FindMail(p.num1, p.num2, 0));
            return 0;
        }

        void SendFriends(int id, List<FriendData> list)
        {
            PacketFriendDataList pl = Create<PacketFriendDataList>(id);
            pl.friends = list;
            Send(pl);
        }

        /// A friend request by name (resMsg) or serial (resCode).
        int OnAddFriend(Packet pk)
        {
            PacketResult pr = (PacketResult)pk;
            Session to;
            lock (Program.sessions) to = Program.sessions.FirstOrDefault(s => s.ud != null && s != this && (s.ud.serial == pr.resCode || s.ud.name == pr.resMsg));
            if (to == null || to.ud.IsFriend(ud.serial) || to.ud.GetFriendRequestBySerial(ud.serial) != null) return 0;
            to.ud.friendRequest.Add(new FriendData { friend = Short(ud) });
            to.SendFriends((int)PIDS2C.FriendRequest, to.ud.friendRequest);
            return 0;
        }

        /// The players whose names contain the name searched for.
        int OnSearchFriend(Packet pk)
        {
            string key = ((PacketResult)pk).resMsg;
            lock (Program.sessions)
                SendFriends((int)PIDS2C.SearchFriendRes, Program.sessions.Where(s => s.ud != null && s.ud.name.Contains(key)).Select(s => new FriendData { friend = Short(s.ud) }).ToList());
            return 0;
        }

        /// requestParam: the requester's serial; requestParamEx: 0 accept, 1 refuse.
        void OnResponseAddFriend(SimpleRequest sr)
        {
            FriendData req = ud.GetFriendRequestBySerial(sr.requestParam);
            if (req == null) return;
            ud.friendRequest.Remove(req);
            Session from = Find(sr.requestParam);
            if (sr.requestParamEx != 0 || from == null || ud.IsFriend(from.ud.serial)) return;
            ud.friends.Add(new FriendData { friend = Short(from.ud) });
            FriendData accepted = new FriendData { friend = Short(ud) };
            from.ud.friends.Add(accepted);
            SendFriends((int)PIDS2C.FriendList, ud.friends);
            // The player who asked gets the one who accepted.
            PacketFriendData nf = Create<PacketFriendData>((int)PIDS2C.NewFriend);
            nf.friend = accepted;
            from.Send(nf);
        }

        void Unfriend(int serial)
        {
            ud.friends.Remove(ud.GetFriend(serial));
            Session other = Find(serial);
            if (other == null) return;
            other.ud.friends.Remove(other.ud.GetFriend(ud.serial));
            other.SendFriends((int)PIDS2C.FriendList, other.ud.friends);
        }

        /// A gift of strength within the day's sending limit of the player's VIP level.
        void OnSendStr(SimpleRequest sr)
        {
            FriendData fd = ud.GetFriend(sr.requestParam);
            Session other = Find(sr.requestParam);
            if (fd == null || other == null || ud.today.send_str_times >= ud.vip.sendStrTimes) return;
            fd.send_str_time = Timer.TimestampNow();
            ud.today.send_str_times++;
            other.ud.GetFriend(ud.serial).strength++;
            other.SendFriends((int)PIDS2C.FriendList, other.ud.friends);
        }

        /// Takes the strength a friend gave while FenvaLia's day limit allows it.
        void OnGetStr(SimpleRequest sr)
        {
            FriendData fd = ud.GetFriend(sr.requestParam);
            if (fd == null || !ud.CanGetStrFromFriend()) return;
            fd.get_str_time = Timer.TimestampNow();
            ud.today.recv_str_times++;
            SetProp(ud.props, "strength", ud.props.GetIntProp("strength") + fd.strength, "friend");
            fd.strength = 0;
        }

        int OnSendMsg(Packet pk)
        {
            PacketMsgData pm = (PacketMsgData)pk;
            Session to = Find(pm.md.recver_serial);
            if (to == null || !ud.IsFriend(to.ud.serial)) return 0;
            pm.md.sender_serial = ud.serial;
            pm.md.sender = ud.name;
            foreach (Session s in new[] { to, this })
            {
                PacketMsgData m = Create<PacketMsgData>((int)PIDS2C.NewMsgData);
                m.md = pm.md;
                s.ud.msgs.Add(pm.md);
                s.Send(m);
            }
            return 0;
        }

        /// The short data of the player of that name, to whisper to.
        int OnSearchChatTarget(Packet pk)
        {
            string name = ((PacketResult)pk).resMsg;
            Session to;
            lock (Program.sessions) to = Program.sessions.FirstOrDefault(s => s.ud != null && s.ud.name == name);
            if (to == null)
            {
                SendResult((int)ProtocolId.ErrorResult, (int)ErrCode.RoleNotFound, name);
                return 0;
            }
            PacketUserShortData p = Create<PacketUserShortData>((int)PIDS2C.ChatTargetInfo);
            p.shortdata = Short(to.ud);
            Send(p);
            return 0;
        }

        /// World chat goes to every player, guild chat to the sender's guild, a whisper to its target and the sender.
        int OnChat(Packet pk)
        {
            PacketChat pc = (PacketChat)pk;
            Session target = pc.channel == (int)ChatChannel.ChatChannelWisper ? Find(pc.targetSerial) : null;
            if (pc.channel == (int)ChatChannel.ChatChannelWisper && target == null) return 0;
            Session[] all;
            lock (Program.sessions) all = Program.sessions.Where(s => s.ud != null).ToArray();
            foreach (Session s in all)
            {
                if (pc.channel == (int)ChatChannel.ChatChannelGuild && s.ud.guild_id != ud.guild_id) continue;
                if (target != null && s != target && s != this) continue;
                PacketChatBroadcast cb = Create<PacketChatBroadcast>((int)PIDS2C.Chat);
                cb.channel = pc.channel;
                cb.type = pc.type;
                cb.createTime = Timer.TimestampNow();
                cb.chatMsg = pc.chatMsg;
                cb.senderSerial = ud.serial;
                cb.senderData = Short(ud);
                if (target != null)
                {
                    cb.receiverSerial = target.ud.serial;
                    cb.receiverData = Short(target.ud);
                }
                s.Send(cb);
                if (s == this) Keep(cb);
            }
            return 0;
        }

        /// Keeps a chat message: guild chat in the sender's guild (FenvaLia's limit), the others here.
        void Keep(PacketChatBroadcast cb)
        {
            GuildData g = guilds.Find(x => x.guildId == ud.guild_id);
            if (cb.channel != (int)ChatChannel.ChatChannelGuild) chats.Insert(0, cb);
            else if (g != null) g.AddGuildChat(cb);
        }

        /// On entering: each channel's kept messages for this player, the newest max_chat_count.
        void SendChatLists()
        {
            GuildData g = guilds.Find(x => x.guildId == ud.guild_id);
            List<PacketChatBroadcast>[] lists = {
                chats.Where(c => c.channel == (int)ChatChannel.ChatChannelWorld).ToList(),
                g == null ? new List<PacketChatBroadcast>() : g.guildchat,
                chats.Where(c => c.channel == (int)ChatChannel.ChatChannelWisper && (c.senderSerial == ud.serial || c.receiverSerial == ud.serial)).ToList() };
            for (int channel = 0; channel < lists.Length; channel++)
            {
                if (lists[channel].Count == 0) continue;
                PacketChatMsgList p = Create<PacketChatMsgList>((int)PIDS2C.ChatList);
                p.channel = channel;
                p.lst = lists[channel].Take(StaticData.GetConstVal("max_chat_count")).ToList();
                Send(p);
            }
        }

        /// The players the server holds, best first by the type's value.
        static List<TopListData_User> Ranking(int type)
        {
            UserData[] all;
            lock (Program.sessions) all = Program.sessions.Where(s => s.ud != null).Select(s => s.ud).ToArray();
            return all.OrderByDescending(topValues[type]).Select((u, i) => new TopListData_User { usd = Short(u), topIndex = i + 1, value = topValues[type](u) }).ToList();
        }

        /// For each type: the player's own rank and value, then the first one's value and name.
        void OnGetTopListGroup(SimpleRequest sr)
        {
            PacketTopListGroup pg = Create<PacketTopListGroup>((int)PIDS2C.TopListGroup);
            for (int type = 0; type < topValues.Length; type++)
            {
                List<TopListData_User> top = Ranking(type);
                TopListData_User self = top.First(t => t.usd.serial == ud.serial);
                pg.lst[type] = new List<IntAndString> { IntAndString.Create(self.topIndex, self.value.ToString()), IntAndString.Create((int)top[0].value, top[0].usd.name) };
            }
            Send(pg);
        }

        void OnGetTopListData(SimpleRequest sr)
        {
            if (sr.requestParam < 0 || sr.requestParam >= topValues.Length) return;
            PacketTopListData pd = Create<PacketTopListData>((int)PIDS2C.TopListData);
            pd.type = sr.requestParam;
            pd.isUser = true;
            pd.lstDataUsers = Ranking(pd.type);
            pd.self = pd.lstDataUsers.First(t => t.usd.serial == ud.serial);
            Send(pd);
        }
    }
}

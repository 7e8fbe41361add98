/*
 * Drives mail, friends, private messages, search, chat and top lists between the shared Game
 * player and a second player logged in through a console Host. Login starts the host, sends a
 * login command as a text line and returns once the host reports OnUserDataOK; each test disposes
 * the host in a using block. Waits on either side start from a mark taken before the action. The
 * host's WaitFor matches callback text that can include a type and field values, such as a list
 * count or a serial. Later tests also build UserData and GuildData objects directly to check mail
 * order, the strength limit and the chat cap.
 */
using System.Collections.Generic;
using System.Linq;
using mmo.Client;
using FenvaLia;
using SelteRenClient;
using Xunit;

namespace Tests
{
    // Mail, friends and private messages, chat and top lists, run through
    // GameClient and the stand-in server; the second player is a console host.
    [Collection("Game")]
    public class SocialTests
    {
        /// <summary>
        /// Returns only after OnUserDataOK, so the second player is logged in before the test sends
        /// it anything or sends anything to it.
        /// </summary>
        static Host Login(Game g, string name)
        {
            Host host = g.StartHost();
            host.Send("LoginComponent.Login " + name + " pw");
            host.WaitFor("OnUserDataOK");
            return host;
        }

        /// <summary>
        /// Polls cond every 10 milliseconds through TestPeer.WaitUntil.
        /// </summary>
        static void Until(System.Func<bool> cond, string what)
        {
            TestPeer.WaitUntil(cond, () => System.Threading.Thread.Sleep(10), what);
        }

        [Fact]
        public void MailArrivesItsAttachmentReachesTheItemsAndItIsDeleted()
        {
            Game g = Game.Get();
            UserData ud = GameData.instance.playerData;
            using (Host host = Login(g, "mailer"))
            {
                int mark = g.Mark();
                // A mail from the host to this player's serial must arrive unread and from
                // "mailer", and that one unread mail makes HasUnreadMail true.
                host.Send("GameData.SendMail " + ud.serial + " 0 x 0 0 0 0 hi hello");
                MailData mail = (MailData)g.WaitFor("GetAMail", mark);
                Assert.Equal("mailer", mail.sender_name);
                Assert.Equal((int)MailState.Unread, mail.state);
                Assert.True(ud.HasUnreadMail());

                mark = g.Mark();
                int before = ud.GetItemCount(50201);
                // A GM mail carries 2 of item 50201; taking its attachment adds them to the items
                // and removes the mail from the list.
                GameData.instance.GMSendCommand("mail 50201 2");
                MailData gift = (MailData)g.WaitFor("GetAMail", mark);
                GameData.instance.GetMailAttachment(gift);
                g.WaitFor("OnMailChanged", mark);
                g.WaitFor("OnItemChanged", mark);
                Assert.Equal(before + 2, ud.GetItemCount(50201));
                Assert.DoesNotContain(gift, ud.mails);

                // DeleteMail is checked at once with no wait, so it removes the mail from the
                // local list before any reply comes back.
                GameData.instance.DeleteMail(mail);
                Assert.DoesNotContain(mail, ud.mails);
            }
        }

        [Fact]
        public void FriendsAreRequestedAcceptedGivenStrengthMessagedAndRemoved()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            using (Host host = Login(g, "befriender"))
            {
                // Asked by the other and refused; then asked of the other and accepted: the one
                // who asked gets the new friend once.
                int mark = g.Mark();
                // The host's friend request arrives as a FriendRequest list, in which the host is
                // found by name to learn its serial.
                host.Send("GameData.SendResPkg " + (int)PIDC2S.AddFriend + " " + gd.playerData.serial + " x");
                var reqs = (List<FriendData>)g.WaitFor("FriendRequest", mark);
                int other = reqs.First(f => f.friend.name == "befriender").friend.serial;
                // Refusing removes the request. The player then asks the host, and the host
                // accepts.
                gd.RefuseFriend(other);
                g.WaitFor("RemoveFriendRequest", mark);
                int hmark = host.Mark();
                gd.SendResPkg((int)PIDC2S.AddFriend, other, "");
                host.WaitFor("FriendRequest", hmark);
                host.Send("GameData.AcceptFriend " + gd.playerData.serial);
                // The host waits until its friend list holds exactly one entry, and only then is
                // the player's side checked.
                host.WaitFor("FriendList List`1 count=1", hmark);
                Assert.Equal(other, ((FriendData)g.WaitFor("OnFriendData", mark)).friend.serial);
                // Single confirms the new friend was added once, even though each side sent a
                // request.
                Assert.Single(gd.playerData.friends, f => f.friend.serial == other);

                mark = g.Mark();
                // The host gives strength, so the friend entry shows 1. Taking 1 of it raises the
                // player's strength prop by one.
                host.Send("GameData.SendFriendStrength " + gd.playerData.serial);
                var list = (List<FriendData>)g.WaitFor("FriendList", mark);
                Assert.Equal(1, list.First(f => f.friend.serial == other).strength);
                int strength = gd.playerData.props.GetIntProp("strength");
                gd.GetFriendStrength(other, 1);
                Assert.Equal(other, g.WaitFor("FriendChanged", mark));
                g.WaitFor("OnMainPropertyChanged", mark);
                Assert.Equal(strength + 1, gd.playerData.props.GetIntProp("strength"));

                gd.SendMsgTo(other, "hi there");
                // The host must receive the message with this player as sender, and the player
                // also gets its own OnMsgData.
                host.WaitFor("OnMsgData MsgData sender_serial=" + gd.playerData.serial, hmark);
                Assert.Equal("hi there", ((MsgData)g.WaitFor("OnMsgData", mark)).content);

                // Once removed, a message to the former friend is not sent.
                mark = g.Mark();
                host.Send("GameData.RemoveFriend " + gd.playerData.serial);
                g.WaitFor("FriendList", mark);
                Assert.False(gd.playerData.IsFriend(other));
                gd.SendMsgTo(other, "gone");
                // The echo round trip is awaited before checking, so an OnMsgData for "gone" would
                // appear among the calls since the mark if one had come.
                GameClient.instance.loginComponent.EchoServer();
                g.WaitFor("OnServerEcho", mark);
                Assert.DoesNotContain("OnMsgData", g.Since(mark));
            }
        }

        [Fact]
        public void FriendSearchFindsThePlayersWhoseNamesContainIt()
        {
            Game g = Game.Get();
            using (Host host = Login(g, "seekable"))
            {
                int mark = g.Mark();
                // Searching by the substring "eekab" returns the host as the only match.
                GameData.instance.SendResPkg((int)PIDC2S.SearchFriend, 0, "eekab");
                var found = (List<FriendData>)g.WaitFor("OnSearchFriendRes", mark);
                Assert.Equal("seekable", found.Single().friend.name);
            }
        }

        [Fact]
        public void MessageHistoryWithAFriendIsLoaded()
        {
            Game g = Game.Get();
            GameData gd = GameData.instance;
            using (Host host = Login(g, "historian"))
            {
                int mark = g.Mark();
                host.Send("GameData.SendResPkg " + (int)PIDC2S.AddFriend + " " + gd.playerData.serial + " x");
                int other = ((List<FriendData>)g.WaitFor("FriendRequest", mark)).First(f => f.friend.name == "historian").friend.serial;
                gd.AcceptFriend(other);
                g.WaitFor("FriendList", mark);
                gd.SendMsgTo(other, "remember me");
                g.WaitFor("OnMsgData", mark);
                // Local messages are cleared so the one read back can only come from the LoadMsg
                // history.
                gd.playerData.msgs.Clear();
                gd.SendSimplePkg((int)PIDC2S.LoadMsg, other);
                g.WaitFor("OnMsgWithFriend", mark);
                Assert.Equal("remember me", gd.playerData.GetMsgWith(other).Single().content);
            }
        }

        [Fact]
        public void WhisperTargetIsFoundByNameAndAnUnknownNameRefused()
        {
            Game g = Game.Get();
            using (Host host = Login(g, "whisperee"))
            {
                int mark = g.Mark();
                // Searching by exact name returns the host's short data, while an unknown name is
                // refused with RoleNotFound.
                ClientChat.instance.SendResPkg((int)PIDC2S.SearchChatTarget, 0, "whisperee");
                Assert.Equal("whisperee", ((UserShortData)g.WaitFor("ChatTargetFound", mark)).name);
                ClientChat.instance.SendResPkg((int)PIDC2S.SearchChatTarget, 0, "nobody_here");
                Assert.Equal((int)ErrCode.RoleNotFound, ((mmo.PacketResult)g.WaitFor("ShowErrorResult", mark)).resCode);
            }
        }

        [Fact]
        public void ChatReachesOthersOnWorldGuildAndWhisper()
        {
            Game g = Game.Get();
            ClientChat chat = ClientChat.instance;
            using (Host host = Login(g, "chatter"))
            {
                int mark = g.Mark();
                int hmark = host.Mark();
                // The host's world line is read first, to learn the host's serial from senderData.
                host.Send("ClientChat.SendChatMsg " + (int)ChatChannel.ChatChannelWorld + " 0 hello_world 0");
                var world = (PacketChatBroadcast)g.WaitFor("ChatMsg", mark);
                Assert.Equal("hello_world", world.chatMsg);
                int other = world.senderData.serial;
                mark = g.Mark();
                chat.SendChatMsg((int)ChatChannel.ChatChannelWorld, 7, "hi_all", 0);
                // The host's broadcast must carry type 7, so the message type set by the sender is
                // passed through to others.
                host.WaitFor("ChatMsg PacketChatBroadcast channel=" + (int)ChatChannel.ChatChannelWorld + " type=7", hmark);
                Assert.Equal("hi_all", ((PacketChatBroadcast)g.WaitFor("ChatMsg", mark)).chatMsg);

                mark = g.Mark();
                chat.SendChatMsg((int)ChatChannel.ChatChannelGuild, 0, "guild_line", 0);
                // The player receives its own guild line on the guild channel.
                Assert.Equal((int)ChatChannel.ChatChannelGuild, ((PacketChatBroadcast)g.WaitFor("ChatMsg", mark)).channel);

                // A whisper's first message names the new partner on both sides; the second does not.
                mark = g.Mark();
                chat.SendChatMsg((int)ChatChannel.ChatChannelWisper, 0, "psst", other);
                Assert.Equal(other, ((UserShortData)g.WaitFor("NewWisperTarget", mark)).serial);
                host.WaitFor("NewWisperTarget UserShortData serial=" + GameData.instance.playerData.serial, hmark);
                host.WaitFor("ChatMsg PacketChatBroadcast channel=" + (int)ChatChannel.ChatChannelWisper, hmark);
                g.WaitFor("ChatMsg", mark);
                mark = g.Mark();
                chat.SendChatMsg((int)ChatChannel.ChatChannelWisper, 0, "again", other);
                g.WaitFor("ChatMsg", mark);
                Assert.DoesNotContain("NewWisperTarget", g.Since(mark));
                // The whisper store keyed by the host's serial holds both messages.
                Assert.Equal(2, chat.wipserMsgByUser[other].Count);
            }
        }

        [Fact]
        public void TopListsRankThePlayersTheServerHolds()
        {
            Game g = Game.Get();
            using (Host host = Login(g, "ranker"))
            {
                // Raising the host to level 99 must put it ahead of the player, so its zero-based
                // index is below the player's topIndex minus one.
                host.Send("GameData.GMSendCommand prop level 99");
                host.WaitFor("OnMainPropertyChanged level");
                int mark = g.Mark();
                ClientTopList.instance.GetTopData(0);
                var data = (PacketTopListData)g.WaitFor("TopListData", mark);
                Assert.True(data.isUser);
                // The list must already be in descending value order.
                Assert.Equal(data.lstDataUsers.OrderByDescending(u => u.value).Select(u => u.value), data.lstDataUsers.Select(u => u.value));
                Assert.Equal(GameData.instance.playerData.serial, data.self.usd.serial);
                Assert.True(data.lstDataUsers.FindIndex(u => u.usd.name == "ranker") < data.self.topIndex - 1);

                ClientTopList.instance.GetTopGroup();
                var group = (PacketTopListGroup)g.WaitFor("TopListGroup", mark);
                // The group holds keys 0 and 1. Group 0's first entry carries the player's rank,
                // and its second entry carries the top player's name.
                Assert.Equal(new[] { 0, 1 }, group.lst.Keys.OrderBy(k => k));
                Assert.Equal(data.self.topIndex, group.lst[0][0].intValue);
                Assert.Equal(data.lstDataUsers[0].usd.name, group.lst[0][1].stringValue);
            }
        }

        [Fact]
        public void MailsSortUnreadFirstThenNewestAndUnreadStateFollowsThem()
        {
            // Unread mails sort first, newest first, and equal times are ordered by lower sender
            // serial; the read mail comes last.
            var ud = new UserData();
            MailData read = new MailData { state = (int)MailState.Read, send_time = 300 };
            MailData oldUnread = new MailData { send_time = 100, sender_serial = 1 };
            MailData newUnread = new MailData { send_time = 200 };
            MailData sameTimeLowSender = new MailData { send_time = 100, sender_serial = 0 };
            Assert.False(ud.HasUnreadMail());
            ud.mails.AddRange(new[] { read, oldUnread, newUnread, sameTimeLowSender });
            ud.SortMails();
            Assert.Equal(new[] { newUnread, sameTimeLowSender, oldUnread, read }, ud.mails);
            // A new mail with read's state, time and id is found at index 3, while a blank mail is
            // not found.
            Assert.Equal(3, ud.GetMailIdx(new MailData { state = (int)MailState.Read, send_time = 300, mail_id = read.mail_id }));
            Assert.Equal(-1, ud.GetMailIdx(new MailData()));
            Assert.True(ud.HasUnreadMail());
            foreach (MailData m in ud.mails) m.state = (int)MailState.Read;
            Assert.False(ud.HasUnreadMail());
        }

        [Fact]
        public void FriendStrengthIsTakenOnlyWithinTheDayLimitAndWhileAFriendGaveSome()
        {
            Game.Get();
            var ud = new UserData();
            var fd = new FriendData();
            ud.friends.Add(fd);
            // With no friend giving strength nothing can be taken. With strength 1, one below
            // vip.recvStrTimes receives today passes and equal to it fails.
            Assert.False(ud.CanGetStrFromFriend());
            fd.strength = 1;
            ud.today.recv_str_times = ud.vip.recvStrTimes - 1;
            Assert.True(ud.CanGetStrFromFriend());
            ud.today.recv_str_times = ud.vip.recvStrTimes;
            Assert.False(ud.CanGetStrFromFriend());
        }

        [Fact]
        public void ChatListsKeepTheNewestMaxChatCountMessages()
        {
            Game g = Game.Get();
            int max = StaticData.GetConstVal("max_chat_count");
            int mark = g.Mark();
            // Sending max+1 world messages overfills the list by one, and the wait counts ChatMsg
            // callbacks since the mark until all have arrived.
            for (int i = 0; i <= max; i++) ClientChat.instance.SendChatMsg((int)ChatChannel.ChatChannelWorld, 0, "m" + i, 0);
            Until(() => g.Since(mark).Count(v => v == "ChatMsg") > max, "all chat messages");
            List<PacketChatBroadcast> world = ClientChat.instance.chatMsg[0];
            // The list keeps max messages with the newest at index 0, so m0 is dropped and m1 is
            // last.
            Assert.Equal(max, world.Count);
            Assert.Equal("m" + max, world[0].chatMsg);
            Assert.Equal("m1", world[max - 1].chatMsg);

            // The guild's own store keeps the same limit.
            var guild = new GuildData();
            // GuildData trims its own store the same way, keeping max with the newest first.
            for (int i = 0; i <= max; i++) guild.AddGuildChat(new PacketChatBroadcast { chatMsg = "g" + i });
            Assert.Equal(max, guild.guildchat.Count);
            Assert.Equal("g" + max, guild.guildchat[0].chatMsg);
        }
    }
}

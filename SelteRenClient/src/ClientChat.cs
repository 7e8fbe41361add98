/*
 * Keeps the client's chat history for three channels, plus whisper conversations grouped by the
 * other user, and passes changes to the view. OnAttach registers the packet handlers and the
 * disconnect handler. A full list from the server replaces one channel's messages, while each
 * single broadcast is put at the front of its channel. Whisper messages also update lastWisperTime
 * and the per-user lists, and each change is reported through owner.NotifyView. A disconnect wipes
 * all of this state, including the chosen targets.
 */
using System.Collections.Generic;

using UnityEngine;
using mmo;
using mmo.Client;
using FenvaLia;
namespace SelteRenClient {
    public class ClientChat : ClientComponent {
        /// <summary>
        /// Set in OnAttach, so it refers to the most recently attached component.
        /// </summary>
        public static ClientChat instance;
        public List<PacketChatBroadcast>[] chatMsg = {
			new List<PacketChatBroadcast>(),//World
			new List<PacketChatBroadcast>(),//Guild
			new List<PacketChatBroadcast>()//wisper
		};
        /// <summary>
        /// Keyed by the serial of the other party in each whisper, whether that user sent or
        /// received it.
        /// </summary>
        public Dictionary<int, List<PacketChatBroadcast>> wipserMsgByUser = new Dictionary<int, List<PacketChatBroadcast>>();

        GameData gameData;
		public override void OnAttach() {
			instance = this;
			gameData = owner.dataComponent as GameData;
			owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
			owner.netConn.AddPacketHandler((int)PIDS2C.Chat, OnPkgChat);
			owner.netConn.AddPacketHandler((int)PIDS2C.ChatList, OnPkgChatList);
			owner.netConn.AddPacketHandler((int)PIDS2C.ChatTargetInfo, OnPkgChatTargetInfo);
		}
		void OnDisconnect(int eventId)
		{
			ClearAll();
		}

		private void ClearAll() 
		{
            foreach (List<PacketChatBroadcast> chat in chatMsg) 
			{
                chat.Clear();
            }
            lastWisperTime = 0;
			wipserMsgByUser.Clear();
			currentTarget = null;
			tempTarget = null;
        }
        int OnPkgChatList(Packet pk) {
            PacketChatMsgList o = pk as PacketChatMsgList;
            // Channels 0, 1 and 2 are world, guild and whisper; any other channel is ignored and
            // the view is not notified.
            if (o.channel < this.chatMsg.Length) {
				// Empties the old list object before the channel is pointed at the server's list,
				// so anything still holding the old list sees it empty.
				chatMsg[o.channel].Clear(); 
                chatMsg[o.channel] = o.lst;
            } else {
                return -1;
            }
            if(o.channel == (int)ChatChannel.ChatChannelWisper) 
			{
                //记录最后一次密语的时间。
                wipserMsgByUser.Clear();
                foreach(PacketChatBroadcast pacBC in chatMsg[o.channel]) 
				{
                    if(lastWisperTime < pacBC.createTime) 
					{
                        lastWisperTime = pacBC.createTime;
                    }
					int otherSerial;
					// When the local user sent the message, the other party is the receiver;
					// otherwise it is the sender.
					if(pacBC.senderData.serial == UserData.instance.serial) 
					{
						otherSerial = pacBC.receiverData.serial;
					} else 
					{
						otherSerial = pacBC.senderData.serial;
					}
					if(!wipserMsgByUser.ContainsKey(otherSerial)) 
					{
						wipserMsgByUser.Add(otherSerial, new List<PacketChatBroadcast>());
					}
					wipserMsgByUser[otherSerial].Add(pacBC);
                }
            }
            owner.NotifyView("ChatList", o.channel);
            return -1;
        }
        int OnPkgChat(Packet pk) {
            PacketChatBroadcast o = pk as PacketChatBroadcast;
            if (o.channel >= this.chatMsg.Length) return -1;
            int channel = o.channel;
            // Newest messages sit at index 0, so trimming drops entries from the end. For example,
            // with a limit of 50 and 50 stored, the oldest message is removed and the insert
            // brings the count back to 50.
            while (chatMsg[channel].Count >= StaticData.GetConstVal("max_chat_count")) 
			{
                chatMsg[channel].RemoveAt(chatMsg[channel].Count - 1);
            }
            chatMsg[channel].Insert(0,o);
            if(o.channel == (int)ChatChannel.ChatChannelWisper)
			{
                if(lastWisperTime < o.createTime) {
                    lastWisperTime = o.createTime;
                }
				int otherSerial;
				UserShortData usd;
				if(o.senderData.serial == UserData.instance.serial) 
				{
					otherSerial = o.receiverData.serial;
					usd = o.receiverData;
				} else 
				{
					otherSerial = o.senderData.serial;
					usd = o.senderData;
				}
				// Per-user lists append, so they run oldest first, unlike the channel lists. The
				// view receives NewWisperTarget only for a user's first message, and before
				// ChatMsg.
				if(wipserMsgByUser.ContainsKey(otherSerial)) 
				{
					wipserMsgByUser[otherSerial].Add(o);
				} else 
				{
					wipserMsgByUser.Add(otherSerial, new List<PacketChatBroadcast>());
					wipserMsgByUser[otherSerial].Add(o);
					owner.NotifyView("NewWisperTarget", usd);
				}
            }
            owner.NotifyView("ChatMsg", o);
            return -1;
        }
        int OnPkgChatTargetInfo(Packet pk) {
            PacketUserShortData o = pk as PacketUserShortData;
			owner.NotifyView("ChatTargetFound", o.shortdata);
            return -1;
        }
        public void SendChatMsg(int channel,int type,string msg,int targetSerial) {
            PacketChat o = Packet.CreateById((int)PIDC2S.Chat) as PacketChat;
            o.channel = channel;
            o.type = type;
            o.chatMsg = msg;
            o.targetSerial = targetSerial;
            owner.netConn.SendPacket(o);
        }

        public void SetCurrentTarget(UserShortData usd) {
            currentTarget = usd;
            // tempTarget is kept only when no whisper has yet been exchanged with this user.
            if(!wipserMsgByUser.ContainsKey(usd.serial)) {
                tempTarget = usd;
            } else {
                tempTarget = null;
            }
        }
        public void ClearCurrentTarget() {
            currentTarget = null;
            tempTarget = null;
        }
        public void SetTempTarget(UserShortData usd) {
            tempTarget = usd;
        }

        public int lastWisperTime;
        public UserShortData currentTarget;    //当前私聊对象。
        public UserShortData tempTarget;   //临时私聊对象：悄悄话还没有发送，此时视为tempTarget.否则视为currenttarget.
	}
}

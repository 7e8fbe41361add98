/*
 * Models one guild: its identity and settings, members and join requests, logs, two shops, per-map
 * stage and damage records, loot queues and recent chat. Pack/Restore and
 * PackShortData/RestoreShortData share a layout that starts with the short record, whose member
 * count tells Restore how many members follow; the Requester pair uses a separate stream. Members
 * are kept in a dictionary keyed by serial, and GetMemCount falls back to the count read from
 * short data when only that part was restored. UpdateMemberDamage keeps each map's damage list
 * sorted by descending total, and AddGuildChat keeps chat newest first and capped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using FenvaLia;

namespace FenvaLia
{
    public class GuildData
    {
        public int guildId;
        public int guildIcon;
        public string guildName;
        public int guildLevel;
        public int guildExp;
        public int liveness;
        public long gold;
        public int gem;
        public int requesterJoinOpt;
        public int requesterLevelMin = 20;
        public string notice;
        public string desc;
        public Dictionary<int, GuildMember> members = new Dictionary<int, GuildMember>();
        public Dictionary<int, UserShortData> requester = new Dictionary<int, UserShortData>();
        public List<GuildLog> logs = new List<GuildLog>();
        public GuildShopData[] shops = new GuildShopData[2];
        //each member damage info for each map#
        public Dictionary<int, List<GuildMemberDamageData>> dmgList = new Dictionary<int, List<GuildMemberDamageData>>();
        //check reward data and current map for offline user#        
        public Dictionary<int, GuildStageData> guildStages = new Dictionary<int, GuildStageData>();
        //wait queue container#
        public Dictionary<int, List<GuildWaitLootUnit>> waitingItemQueue = new Dictionary<int, List<GuildWaitLootUnit>>();

        /// <summary>
        /// Member count read by RestoreShortData; Restore uses it to loop over members, and
        /// GetMemCount uses it when members is empty.
        /// </summary>
        private int memCount;
        /// <summary>
        /// Last id handed out by GetWaitQueueID; starting from 0, the first id is 1.
        /// </summary>
        public int waitQueueSequenceID;

        /// <summary>
        /// Seven skill values; Pack and Restore both walk the whole array, so its length is part of
        /// the stream layout.
        /// </summary>
        public int[] skills = new int[7];
        public Dictionary<int, int> guildStageLoot = new Dictionary<int, int>();
        public List<GuildLootLogItem> lootLogs = new List<GuildLootLogItem>();
        public List<PacketChatBroadcast> guildchat = new List<PacketChatBroadcast>();

        public GuildData()
        {
            // Raises the default minimum join level to the configured floor when that floor is
            // higher, e.g. a floor of 25 turns 20 into 25; RestoreShortData later overwrites this
            // value.
            int cmin = StaticData.GetConstVal("guild_member_lvmin");
            if(requesterLevelMin < cmin)
            {
                requesterLevelMin = cmin;
            }
        }

        public List<GuildMember> GetMemberSort()
        {
            List<GuildMember> res = new List<GuildMember>();
            res.AddRange(members.Values);
            // Orders by guild rank from high to low, then level from high to low, then most recent
            // login first, then lower serial first.
            res.Sort(delegate(GuildMember left, GuildMember right)
            {
                if(left.guildRank > right.guildRank)
                    return -1;
                else if(left.guildRank < right.guildRank)
                    return 1;
                else if(left.level > right.level)
                    return -1;
                else if(left.level < right.level)
                    return 1;
                else if(left.last_login_time > right.last_login_time)
                    return -1;
                else if(left.last_login_time < right.last_login_time)
                    return 1;
                else if(left.serial < right.serial)
                    return -1;
                else
                    return 1;
            });
            return res;
        }

        public static Dictionary<int, int> expLevelUp;
        public static int max_guild_level = 10;
        /// <summary>
        /// Fills the shared level-up table from the resource and sets max_guild_level to one more
        /// than the value ParseDictionary returns, e.g. 9 gives 10.
        /// </summary>
        public static int LoadExp(string res)
        {
            expLevelUp = new Dictionary<int, int>();
            int ret = mmo.TableReader.ParseDictionary(StaticData.LoadContent(res), expLevelUp);
            max_guild_level = ret + 1;
            return ret;
        }
        public int GetMemCount()
        {
            // Members are absent when only short data was restored, so the count read from the
            // stream stands in.
            if (members.Count == 0)
                return memCount;
            return members.Count;
        }

        public int GetOfficialCount()
        {
            int count = 0;
            foreach(GuildMember mem in members.Values)
            {
                if (mem.guildRank == (int)GuildRank.Official)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Returns the serial of the first Official in enumeration order; failing that, the first
        /// Normal member's serial; 0 when neither exists.
        /// </summary>
        public int GetFirstVp()
        {
            int firstNormalSerial = 0;
            foreach(GuildMember mem in members.Values)
            {
                if (mem.guildRank == (int)GuildRank.Official)
                    return mem.serial;
                if (firstNormalSerial == 0 && mem.guildRank == (int)GuildRank.Normal)
                    firstNormalSerial = mem.serial;
            }
            return firstNormalSerial;
        }

        public void OnChatMsgLoaded()
        {
            foreach(PacketChatBroadcast cb in guildchat)
            {
                // Copies this guild's name into each loaded message's sender data, so guildName
                // must be set before this runs.
                cb.senderData.guildName = guildName;
            }
        }

        /// <summary>
        /// guildName and desc are written with BinaryWriter.Write(string), which rejects null, so
        /// both must be set before packing.
        /// </summary>
        public void PackShortData(BinaryWriter bw)
        {
            bw.Write(guildId);
            bw.Write(guildIcon);
            bw.Write(guildName);
            bw.Write(guildLevel);
            bw.Write(guildExp);
            bw.Write(liveness);
            bw.Write(requesterJoinOpt);
            bw.Write(requesterLevelMin);
            bw.Write(desc);
            // The member count ends the short record; Restore uses it to know how many packed
            // members follow.
            bw.Write(members.Count);
        }

        /// <summary>
        /// Full layout: the short record, each member, notice, the log count and logs, gold as a
        /// long, gem, then all seven skill ints.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            PackShortData(bw);
            foreach (GuildMember mem in members.Values)
            {
                mem.Pack(bw);
            }
            bw.Write(notice);
            bw.Write(logs.Count);
            foreach (GuildLog log in logs)
            {
                log.Pack(bw);
            }
            bw.Write(gold);
            bw.Write(gem);
            foreach(int i in skills )
            {
                bw.Write(i);
            }
        }

        public void RestoreShortData(BinaryReader br)
        {
            guildId = br.ReadInt32();
            guildIcon = br.ReadInt32();
            guildName = br.ReadString();
            guildLevel = br.ReadInt32();
            guildExp = br.ReadInt32();
            liveness = br.ReadInt32();
            requesterJoinOpt = br.ReadInt32();
            requesterLevelMin = br.ReadInt32();
            desc = br.ReadString();
            memCount = br.ReadInt32();
        }

        /// <summary>
        /// Adds into members and logs without clearing them, and members.Add throws on a repeated
        /// serial, so use it on a fresh instance.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            RestoreShortData(br);
            for (int i = 0; i < memCount; i++)
            {
                GuildMember mem = new GuildMember();
                mem.Restore(br);
                members.Add(mem.serial, mem);
            }
            notice = br.ReadString();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                GuildLog log = new GuildLog();
                log.Restore(br);
                logs.Add(log);
            }
            gold = br.ReadInt64();
            gem = br.ReadInt32();
            for(int i = 0; i < skills.Length; i++ )
            {
                skills[i] = br.ReadInt32();
            }
        }

        /// <summary>
        /// Layout is a count followed by each requester's packed data.
        /// </summary>
        public void PackRequester(BinaryWriter bw)
        {
            bw.Write(requester.Count);
            foreach (UserShortData data in requester.Values)
            {
                data.Pack(bw);
            }
        }

        public void RestoreRequester(BinaryReader br)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                UserShortData data = new UserShortData();
                data.Restore(br);
                // Requesters are keyed by serial, so a repeated serial in the stream makes Add
                // throw.
                requester.Add(data.serial, data);
            }
        }

        /// <summary>
        /// Creates new shop objects first because RefreshShopItems appends to their lists; shop 0
        /// draws from the normal table and shop 1 from the good table.
        /// </summary>
        public void RefreshShop()
        {
            shops[0] = new GuildShopData();
            shops[0].shopType = 0;
            GuildShopInfo.normal.RefreshShopItems(this, shops[0]);
            shops[1] = new GuildShopData();
            shops[1].shopType = 1;
            GuildShopInfo.good.RefreshShopItems(this, shops[1]);
        }

        /// <summary>
        /// Shifts each member's liveness window by one: the oldest value at the end is dropped and
        /// a 0 is pushed at index 0, so an 8-slot list stays 8 long; an empty list would throw.
        /// </summary>
        public void RefreshMemberLiveness()
        {
            foreach(GuildMember gm in members.Values)
            {
                gm.liveness.RemoveAt(gm.liveness.Count - 1);
                gm.liveness.Insert(0, 0);
            }
        }

        public GuildStageData GetGuildStageData(int mapID)
        {
            if(guildStages.ContainsKey(mapID))
            {
                return guildStages[mapID];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps each map's list sorted by totalDamage in descending order with one entry per user,
        /// and returns true only when the list changed.
        /// </summary>
        public bool UpdateMemberDamage(GuildMemberDamageData dmgData)
        {
            if(dmgData == null)
            {
                return false;
            }

            List<GuildMemberDamageData> ddList;

            if(dmgList.ContainsKey(dmgData.mapId))
            {
                ddList = dmgList[dmgData.mapId];
                bool entryExists = false;
                int dmgIndex = 0;

                for(dmgIndex = 0; dmgIndex < ddList.Count; dmgIndex++)
                {
                    if(ddList[dmgIndex].user_serial == dmgData.user_serial)
                    {
                        entryExists = true;
                        break;
                    }
                }

                if(entryExists == false)
                {
                    //no this user data record#
                    int insertPos = 0;
                    // A new user goes after every entry with equal or higher damage; inserting 60
                    // into [100, 60, 40] lands at index 2 and gives [100, 60, 60, 40].
                    while(insertPos < ddList.Count && ddList[insertPos].totalDamage >= dmgData.totalDamage)
                    {
                        insertPos++;
                    }
                    ddList.Insert(insertPos, dmgData);

                    return true;
                }
                else                                            
                {
                    //check the record#

                    if(ddList[dmgIndex].totalDamage >= dmgData.totalDamage)
                    {
                        //no need update#                        
                        return false;
                    }
                    else
                    {
                        //remove original record#
                        ddList.RemoveAt(dmgIndex);

                        //find new entry index for this user record#
                        bool foundPos = false;

                        // The user's damage only grows here, so its new slot is at or before the
                        // old index and only earlier entries are scanned. For example, [100, 80,
                        // 50] with the user at 50 rising to 90 removes 50, finds 80 < 90 at index
                        // 1 and gives [100, 90, 80].
                        for(int index = 0; index < dmgIndex; index++)
                        {
                            if(ddList[index].totalDamage < dmgData.totalDamage)
                            {
                                ddList.Insert(index, dmgData);

                                foundPos = true;

                                break;
                            }
                        }

                        if (foundPos == false)
                        {
                            //insert it in origin location#
                            ddList.Insert(dmgIndex, dmgData);
                        }
                    }
                }
            }
            else
            {
                //add new map data#
                ddList = new List<GuildMemberDamageData>();
                ddList.Add(dmgData);
                
                // The first record for a map starts a one-element list.
                dmgList.Add(dmgData.mapId, ddList);                
            }

            return true;
        }

        public int GetWaitQueueID()
        {
            waitQueueSequenceID = waitQueueSequenceID + 1;

            return waitQueueSequenceID;
        }

        /// <summary>
        /// Copies the stage's monster ids for the current fightStep row into monsterID; does
        /// nothing when the map has no stage record.
        /// </summary>
        public void CalMonsterID(int mapID)
        {
            GuildStageData gsData = GetGuildStageData(mapID);

            if(gsData == null)
            {
                return;
            }

            StageInfo si = StageInfo.table[gsData.stageId];

            for(int i = 0; i < StaticData.GuildStageMonsterMaxCount; i++)
            {
                gsData.monsterID[i] = si.monsterId[gsData.fightStep, i];
            }
        }

        /// <summary>
        /// Removes messages from the end until there is room, then puts the new one first, so index
        /// 0 holds the newest and older messages drop off the end.
        /// </summary>
        public void AddGuildChat(PacketChatBroadcast pkg)
        {
            while(guildchat.Count >= StaticData.GetConstVal("max_chat_count"))
            {
                guildchat.RemoveAt(guildchat.Count - 1);
            }
            guildchat.Insert(0, pkg);
        }

        // update the associated data structure if actor base info changed;
        public void OnUserChangeBaseInfo(UserData player)
        {
            // Non-members are ignored; otherwise the stored entry is refreshed from the player
            // through Copy.
            if (!members.ContainsKey(player.serial))
                return;

            GuildMember gm = members[player.serial] as GuildMember;
            gm.Copy(player);
        }
    }
}

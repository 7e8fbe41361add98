/*
 * Holds one player's client-side state and derives from it what screens and checks need: team
 * layouts, upgrade and reward availability, quest lists and progress, map star boxes, shop and
 * refresh prices. Most scalar values are not fields but typed getters and setters over the
 * string-keyed property bag `props`. Collections such as `roles`, `items`, `stages`, `mails`,
 * `missions` and `questDone` hold the rest. Several members depend on a prior rebuild:
 * `heroInTeam` is only current after `CalcHeroTeam`, and `questList` and `questFinished` are only
 * current after `CalcQuestThreadDone`. `Pack` and `Restore` write and read a subset of this state
 * in one fixed order, so the two must change together.
 */
using System;
using System.Collections.Generic;
using mmo;
using System.IO;
using System.Threading;

namespace FenvaLia
{
    public class UserData
    {
        /// <summary>
        /// Static slot for a shared `UserData`; nothing in this class assigns it, so it stays null
        /// until a caller sets it.
        /// </summary>
        public static UserData instance;
        public int tempPriv;
        /// <summary>
        /// Static and shared by every instance. It supplies the high 32 bits of `GenerateUniqueID`
        /// and the part after "x" in `GetInviteCode`, and it is 0 until set.
        /// </summary>
        public static int server_id = 0;
        public string name
        {
            get { return props.GetStrProp("name"); }
            // Each single quote is replaced by a double quote before storing, so a name read back
            // never contains a single quote.
            set { props.SetProp("name", value.Replace("'","\""), ""); }
        }
        public string guildName = "";
        public string signature
        {
            // The `?? ""` turns a missing or null stored value into an empty string, so callers
            // can use the result without a null check.
            get { return props.GetStrProp("signature")??""; }
            set { props.SetProp("signature", value.Replace("'","\""), ""); }
        }
        public int serial
        {
            // Read-only here; the serial comes from the "user_serial" property. It is the low part
            // of `GenerateUniqueID` and the first part of the invite code.
            get { return props.GetIntProp("user_serial");}
        }
        public int level
        {
            get { return props.GetIntProp("level"); }
            set { props.SetProp("level", value, ""); }
        }
        public int iconHeroId
        {
            get { return props.GetIntProp("icon_hero"); }
            set { props.SetProp("icon_hero", value, ""); }
        }
        public HeroData iconHero
        {
            // Builds a new `HeroData` on every read with only `heroId` set. It is not the owned
            // hero from `roles`, so level, star and the other fields keep their defaults.
            get { return new HeroData() { heroId = iconHeroId}; }
        }
        public int last_login_time
        {
            get { return props.GetIntProp("last_login_time"); }
            set { props.SetProp("last_login_time", value, ""); }
        }
        public int fame
        {
            get { return props.GetIntProp("fame"); }
            set { props.SetProp("fame", value, ""); }
        }
        public int total_charge_gem
        {
            get { return props.GetIntProp("total_charge_gem"); }
            set { props.SetProp("total_charge_gem", value, ""); }
        }
        // 当前玩家主线任务进度
        public int cur_quest
        {
            get { return props.GetIntProp("cur_quest"); }
            set { props.SetProp("cur_quest", value, ""); }
        }
        // 统计整支队伍的装备星级
        public int total_equipment_star
        {
            // Recomputed on every read by summing `equipment_star` over every owned hero; 0 when
            // `roles` is empty. `GetQuestProgress` reports it for `equip_starup_times`.
            get {
                int total = 0;
                foreach (HeroData hd in roles.Values)
                {
                    total += hd.equipment_star;
                }
                return total;
            }
        }
        // 统计队伍的技能等级
        public int total_skill_lv
        {
            // Counts skill upgrades rather than levels: each skill adds its level minus 1, so
            // level 1 counts as nothing. For example, skills at levels 1, 3 and 2 give 0 + 2 + 1 =
            // 3. This is the progress value for `skillup_times`.
            get {
                  int total = 0;
                  foreach (HeroData hd in roles.Values)
                  {
                      foreach (int val in hd.skillLevel)
                      {
                          total += (val - 1);
                      }
                  }
                  return total;
            }
        }
        // vip等级
        public int priv
        {
            get { return props.GetIntProp("priv"); }
            set { props.SetProp("priv", value, ""); }
        }
        // 玩家经验
        public int exp
        {
            get { return props.GetIntProp("exp"); }
        }
        // 玩家金币
        public int gold
        {
            get { return props.GetIntProp("gold"); }
        }
        // 玩家钻石数量
        public int gem
        {
            get { return props.GetIntProp("gem"); }
        }
        // 玩家荣誉值
        public int medal
        {
            get { return props.GetIntProp("medal"); }
        }
        // 玩家KDP
        public int dkp
        {
            get { return props.GetIntProp("dkp"); }
        }
        // 竞技场排名
        public int rank
        {
            get { return props.GetIntProp("rank"); }
        }
        public int rank_top
        {
            get { return props.GetIntProp("rank_top"); }
        }
        public int trailMoney
        {
            // The property key is "trial_money", which differs from the member name; `TestPrice`
            // checks this value for currency item 50014.
            get { return props.GetIntProp("trial_money"); }
        }
        // 当前体力
        public int strength
        {
            get { return props.GetIntProp("strength"); }
        }
        // 上次增加体力的时间
        public int add_str_time
        {
            get { return props.GetIntProp("add_str_time"); }
        }

        // 当前角色拥有的技能点数量
        public int skillpoint
        {
            get { return props.GetIntProp("skillpoint"); }
        }

        // 当前角色技能点更新日期
        public int skillpoint_time
        {
            get { return props.GetIntProp("skillpoint_time"); }
        }

        // 玩家上次钻石抽卡时间
        public int summon_ts0
        {
            get { return props.GetIntProp("summon_ts0"); }
        }

        // 玩家上次免费金币抽卡时间
        public int summon_ts1
        {
            get { return props.GetIntProp("summon_ts1"); }
        }

        public int summon_ts2
        {
            get { return props.GetIntProp("summon_ts2"); }
        }

        // 玩家10次十连抽的情况
        public int summon_times0
        {
            get { return props.GetIntProp("summon_times0"); }
        }

        public int summon_times1
        {
            get { return props.GetIntProp("summon_times1"); }
        }

        public int summon_times2
        {
            get { return props.GetIntProp("summon_times2"); }
        }

        public int total_login_days
        {
            get { return props.GetIntProp("total_login_days"); }
        }
        public int TestTotalLoginRewardState(int days)
        {
            // `next` is the first day whose reward has not yet been claimed.
            int next = this.total_login_reward + 1;
            // Returns 1 only for exactly the next unclaimed day, and only while claims are behind
            // total login days. For example, with 3 claimed and 5 days logged: days 4 gives 1,
            // days 2 gives 2, and days 5 gives 0 because day 4 must be claimed first.
            if (days == next && total_login_reward < total_login_days)
                return 1; // 可领取
            if (days <= total_login_reward)
                return 2; // 已领取
            return 0; // 无法领取
        }
        public bool HasTotalLoginRewardToGet()
        {
            // Claiming is also capped by the number of rows in `LoginRewardInfo.table`, so logging
            // more days than there are rewards does not leave a reward pending.
            return total_login_reward < total_login_days && total_login_reward < LoginRewardInfo.table.Count;
        }
        public int total_login_reward
        {
            get { return props.GetIntProp("total_login_reward"); }
        }
        
        // 玩家本月可签到的次数
        public int check_in_times
        {
            get { return props.GetIntProp("check_in_times"); }
        }

        // 玩家上次签到的日期
        public int last_check_in_date
        {
            get { return props.GetIntProp("last_check_in_date"); }
        }
        // 玩家等级礼包领取情况
        public int level_reward
        {
            get { return props.GetIntProp("level_reward"); }
        }
        // 玩家充值情况
        public int charge_flag
        {
            get { return props.GetIntProp("charge_flag"); }
            set { props.SetProp("charge_flag", value, ""); }
        }
         
        // 根据条件判断充值情况是否下可见
        public bool ChargeInfoVisible(ChargeInfo info)
        {
            // A buy-once offer disappears after its charge bit is set. An offer with a positive
            // `prevChargeId` stays hidden until that earlier charge is done; 0 or less means no
            // prerequisite.
            if (info.buyOnce && ChargeIdDone(info.chargeId))
                return false;
            if (info.prevChargeId > 0 && !ChargeIdDone(info.prevChargeId))
                return false;
            return true;
        }
         // 判断玩家是否有未读邮件
        public bool HasUnreadMail()
        {
            // A mail counts as unread when `state` is 0; an empty list gives false.
            foreach (MailData md in mails)
            {
                if (md.state == 0)
                    return true;
            }
            return false;
        }
        // 邮件排列顺序
        public void SortMails()
        {
            // Sort keys in order: `state` ascending (unread 0 first), then `send_time` descending
            // so newer mail comes first, then `sender_serial` ascending, then `mail_id` ascending.
            // The comparer returns 0 only when all four keys are equal.
            mails.Sort(delegate(MailData left, MailData right)
            {
                if (left.state < right.state)
                    return -1;
                if (left.state > right.state)
                    return 1;

                if (left.send_time > right.send_time)
                    return -1;
                if (left.send_time < right.send_time)
                    return 1;

                if (left.sender_serial < right.sender_serial)
                    return -1;
                if (left.sender_serial > right.sender_serial)
                    return 1;

                if (left.mail_id < right.mail_id)
                    return -1;
                if (left.mail_id > right.mail_id)
                    return 1;
                return 0;
            });
        }
        // 获取当前emails经排序后mail的index
        public int GetMailIdx(MailData mail)
        {
            // Matches with `SameAs` rather than by reference. The index refers to the current
            // order of `mails`, so it is only meaningful after the last `SortMails`. Returns -1
            // when there is no match.
            for (int i = 0; i < mails.Count; i++)
            {
                if (mail.SameAs(mails[i]))
                    return i;
            }
            return -1;
        }

        public long GenerateUniqueID()
        {
            // The value is widened to long before the shift. An int shifted by 32 would shift by 0
            // in C#, so the server id would not move into the high half. Example: server_id 3 and
            // serial 7 give 3·2^32 + 7 = 12884901895.
            long uid = server_id;
            return (uid << 32) + serial;
        }
        public string GetInviteCode()
        {
            // Example: serial 1234567 on server 2 gives "1234567x2".
            return serial.ToString() + "x" + server_id.ToString();
        }
        public int InviteeSum(int infoId)
        {
            // Award info 1 counts every invitee regardless of condition, and no table row is read
            // for it.
            if (infoId == 1)
                return listInvitee.Count;
            // Any other id must exist in `InviteeAwardInfo.table`, or the indexer throws
            // `KeyNotFoundException`.
            InviteeAwardInfo info = InviteeAwardInfo.table[infoId];
            int line = info.line;
            int sum = 0;
            foreach (InviteeInfo invitee in listInvitee)
            {
                // An invitee counts when the chosen metric reaches `line`: condition 2 checks hero
                // count, 3 checks level, 4 checks charge. Any other condition value counts nobody,
                // so the sum is 0.
                switch (info.condition)
                {
                    case 2:
                        if (invitee.invitee_hero >= line)
                            sum++;
                        break;
                    case 3:
                        if (invitee.invitee_lv >= line)
                            sum++;
                        break;
                    case 4:
                        if (invitee.invitee_charge >= line)
                            sum++;
                        break;
                }
            }
            return sum;
        }
        public bool HasInviteAwardToGet()
        {
            foreach (InviteeAwardInfo info in InviteeAwardInfo.table.Values)
            {
                int sum = InviteeSum(info.infoId);
                // The number of times this award was already claimed is stored in a property named
                // "invite_award" plus the award id, for example "invite_award3".
                int got = props.GetIntProp("invite_award" + info.infoId.ToString());
                // An award is pending when more invitees qualify than have been claimed and the
                // claims are still under `maxTimes`. For example, sum 3, got 2 and maxTimes 5
                // gives true, while got 5 gives false.
                if (sum > got && got < info.maxTimes)
                    return true;
            }
            return false;
        }

        /*
         * 玩家更新时间
         */
        public DateTime update_time
        {
            // Read through `GetDateTimeProp`, unlike the int-valued properties around it.
            get { return props.GetDateTimeProp("update_time"); }
        }
        // 玩家竞技场获胜次数
        public int ladderWin
        {
            // Backed by the "total_ladder_win" property; `GetLadderShowData` copies it into
            // `winCount`.
            get { return props.GetIntProp("total_ladder_win"); }
        }
        // 玩家军团ID
        public int guild_id
        {
            get { return props.GetIntProp("guild_id"); }
        }

        // 军团在军团里的头衔
        public int guild_rank
        {
            get { return props.GetIntProp("guild_rank"); }
        }
        // 军团在军团里的技能
        public int guild_skill
        {
            get { return props.GetIntProp("guild_skill"); }
        }

        // 玩家战力系数
        public int maxFightScore
        {
            // Backed by the "max_power5" property, which is the same key `GetQuestProgress` reads
            // for `QuestTarget.max_power5`.
            get { return props.GetIntProp("max_power5"); }
        }

        // 玩家退出帮会申请的时间
        public int guild_quit_time
        {
            get {return props.GetIntProp("guild_quit_time"); }
            set { props.SetProp("guild_quit_time", value, ""); }
        }

        // 玩家当前新手引导步数
        public int tutorial_step
        {
            get { return props.GetIntProp("tutorial_step"); }
            set { props.SetProp("tutorial_step", value, ""); }
        }

        public int duel_count
        {
            get { return props.GetIntProp("duel_count"); }
            set { props.SetProp("duel_count", value, ""); }
        }

        public int duel_win
        {
            get { return props.GetIntProp("duel_win"); }
            set { props.SetProp("duel_win", value, ""); }
        }

        public int rtpvp_funwin
        {
            get { return props.GetIntProp("rtpvp_funwin"); }
            set { props.SetProp("rtpvp_funwin", value, ""); }
        }

        public int rtpvp_funcount
        {
            get { return props.GetIntProp("rtpvp_funcount"); }
            set { props.SetProp("rtpvp_funcount", value, ""); }
        }

        public int levelup_time
        {
            get { return props.GetIntProp("levelup_time"); }
            set { props.SetProp("levelup_time", value, ""); }
        }

        public int total_fightscore
        {
            get { return props.GetIntProp("total_fightscore"); }
            set { props.SetProp("total_fightscore", value, ""); }
        }

        public int wb_coin
        {
            get { return props.GetIntProp("wb_coin"); }
            set { props.SetProp("wb_coin", value, ""); }
        }
        // 玩家私聊记录，按好友分开
        public List<MsgData> GetMsgWith(int friendSerial)
        {
            List<MsgData> msgWith = new List<MsgData>();
            // Keeps messages in either direction with the friend, in the order they appear in
            // `msgs`. Messages between other users are dropped.
            foreach (MsgData md in msgs)
            {
                if (md.sender_serial == friendSerial || md.recver_serial == friendSerial)
                {
                    msgWith.Add(md);
                }
            }
            return msgWith;
        }

        /// <summary>
        /// Generic int-to-int store, written and read by `Pack` and `Restore` as key/value pairs.
        /// </summary>
        public Dictionary<int, int> commonValues = new Dictionary<int, int>();
        /// <summary>
        /// Needed because `GetCommonValue` returns 0 for a missing key, so a stored 0 and an absent
        /// entry only differ here.
        /// </summary>
        public bool HasCommonValue(int cId)
        {
            return commonValues.ContainsKey(cId);
        }

        public int GetCommonValue(int cId)
        {
            if (commonValues.ContainsKey(cId))
            {
                return commonValues[cId];
            }
            else
            {
                return 0;
            }
        }
        public void SetCommonValue(int cId, int cValue)
        {
            // Inserts or overwrites, so repeated calls with the same `cId` keep only the last
            // value.
            if (commonValues.ContainsKey(cId))
            {
                commonValues[cId] = cValue;
            }
            else
            {
                commonValues.Add(cId, cValue);
            }
        }

        // 玩家商店信息
        public Dictionary<int, ShopData> shops = new Dictionary<int, ShopData>();
        // 玩家军团科技信息
        public Dictionary<int, int> legionTechDic = new Dictionary<int, int>();
        // 玩家使用的军团技能
        public int[] legionSkillUsed = new int[3];
        //玩家今日信息
        public TodayData today = new TodayData();
        //玩家所有可用英雄
        public Dictionary<int, HeroData> roles = new Dictionary<int, HeroData>();
        // 玩家上阵英雄列表
        public HeroData[,] heroInTeam = new HeroData[5, 20];

        //玩家邮件列表
        public List<MailData> mails = new List<MailData>();
        //玩家私聊消息列表
        public List<MsgData> msgs = new List<MsgData>();
        // 各种物品掉落cd
        public Dictionary<int, int> dropCD = new Dictionary<int, int>();
        // 玩家历史招募记录
        public List<InviteeInfo> listInvitee = new List<InviteeInfo>();

        /// <summary>
        /// Guild ids the player has applied to. `Pack` writes them as a count followed by the ids.
        /// </summary>
        public List<int> guildInRequest = new List<int>();

        //玩家所有物品列表
        public Dictionary<int, ItemData> items = new Dictionary<int, ItemData>();
        // 玩家章节宝箱领取情况
        public Dictionary<int, MapAwardState> mapAwardState = new Dictionary<int, MapAwardState>();
        // 玩家完成关卡情况
        public Dictionary<int, StageData> stages = new Dictionary<int, StageData>();
        // 玩家今日攻打BOSS次数
        public Dictionary<int, int> guildMapTimes = new Dictionary<int, int>();
        /// <summary>
        /// Not part of `Pack` or `Restore`, so it must be filled by some other path.
        /// </summary>
        public UserTreasureData treasure = new UserTreasureData();
        // 玩家好友列表
        public List<FriendData> friends = new List<FriendData>();
        /// <summary>
        /// Pending friend requests, searched by `GetFriendRequestBySerial`. Kept apart from
        /// `friends`, so `IsFriend` and `GetFriend` do not see them.
        /// </summary>
        public List<FriendData> friendRequest = new List<FriendData>();

        // 所有剧情任务信息
        public Dictionary<int, DateTime> questDone = new Dictionary<int, DateTime>();
        // 玩家各线任务进度表示
        public Dictionary<int, int> questThreadDone = new Dictionary<int, int>();
        // 玩家各线任务列表
        public List<int>[] questList = new List<int>[2];
        // 可完成的成就任务
        public List<int> questFinished = new List<int>();
        /// <summary>
        /// Backing store for nearly every scalar property above, keyed by strings such as "gold" or
        /// "level". `GetQuestProgress` reads many keys by `QuestTarget` name. The whole bag is
        /// serialized in the middle of `Pack` through `PackTo` and `RestoreFrom`.
        /// </summary>
        public mmo.PropMgr props = new mmo.PropMgr();

        /// <summary>
        /// Each SortedDictionary enumerates its fight records in ascending Int64 key order.
        /// </summary>
        public SortedDictionary<Int64, FightRecord> robFightRecords = new SortedDictionary<Int64, FightRecord>();
        public SortedDictionary<Int64, FightRecord> ladderFightRecords = new SortedDictionary<Int64, FightRecord>();
        public SortedDictionary<Int64, FightRecord> rtpvpFightRecords = new SortedDictionary<Int64, FightRecord>();

        //玩家远征情况
        public UserFarData farData = new UserFarData();

        // 玩家的任务
        public List<MissionData> missions = new List<MissionData>();

        /// <summary>
        /// Holds the heroes built by `CreateRTPvPHeroes`. `SwapTempHero` exchanges this dictionary
        /// with `roles`.
        /// </summary>
        public Dictionary<int, HeroData> tempHeroes = new Dictionary<int, HeroData>();



        /// <summary>
        /// Static map from experience item id to experience per item, shared by all instances. It
        /// is null until `InitExpItems` runs.
        /// </summary>
        public static Dictionary<int, int> expItems;
        public static void InitExpItems()
        {
            // Built only once, so later changes to the constant table are not picked up. Reads
            // keys "ExpItemId0" to "ExpItemId3" and "ExpItemExp0" to "ExpItemExp3". `Add` throws
            // if two of those ids are equal.
            if (expItems == null)
            {
                expItems = new Dictionary<int, int>();
                for (int i = 0; i < 4; i++)
                {
                    expItems.Add(StaticData.GetConstVal("ExpItemId" + i.ToString()), StaticData.GetConstVal("ExpItemExp" + i.ToString()));
                }
            }
        }
        #region HeroPart
        /// <summary>
        /// Rebuilds the `heroInTeam` grid from each hero's `pos` array, where `pos[teamIdx]` is a
        /// 1-based slot and 0 means not in that team. For example, `pos[2] == 4` places the hero at
        /// `heroInTeam[2, 3]`. Run this after roles or positions change; `GetLadderShowData` and
        /// `GetRobShowData` read the grid and do not rebuild it.
        /// </summary>
        public void CalcHeroTeam()
        {
            // The grid is cleared first so heroes removed from a team do not linger in their old
            // cells.
            for (int teamIdx = 0; teamIdx < 5; teamIdx++)
            {
                for (int i = 0; i < 15; i++)
                {
                    heroInTeam[teamIdx, i] = null;
                }
            }
            foreach (HeroData hd in roles.Values)
            {
                for (int teamIdx = 0; teamIdx < 5; teamIdx++)
                {
                    if (hd.pos[teamIdx] > 0)
                    {
                        heroInTeam[teamIdx, hd.pos[teamIdx] - 1] = hd;
                    }
                }
            }
        }
        public List<int> GetRecommendTeam(int teamIdx)
        {
            // Strongest hero so far of `iconType` 0 (`bestHero0`) and of `iconType` 1
            // (`bestHero1`), with their powers. A hero id of 0 means none found yet.
            int bestHero0 = 0;
            int bestPower0 = 0;
            int bestHero1 = 0;
            int bestPower1 = 0;
            // Every other hero is encoded as power × 1000 + heroId, so an integer sort orders by
            // power first and then by id. The `% 1000` decode below recovers the id only while
            // hero ids stay below 1000.
            List<int> candidates = new List<int>();
            foreach (HeroData hd in roles.Values)
            {
                HeroInfo info = HeroInfo.table[hd.heroId];
                // Team 2 only considers heroes whose `far_state` is above 0.
                if (teamIdx == 2 && hd.far_state <= 0)
                    continue;
                if (info.iconType == 0)
                {
                    // When a stronger hero of this icon type appears, the previous best is moved
                    // back into `candidates`. For example, A (power 50) then B (power 80) leaves B
                    // as best and adds 50 × 1000 + A.
                    if (bestHero0 == 0 || hd.power > bestPower0)
                    {
                        if (bestHero0 > 0)
                            candidates.Add(roles[bestHero0].power * 1000 + bestHero0);
                        bestHero0 = hd.heroId;
                        bestPower0 = hd.power;
                    }
                    else
                        candidates.Add(hd.power * 1000 + hd.heroId);
                }
                else if (info.iconType == 1)
                {
                    if (bestHero1 == 0 || hd.power > bestPower1)
                    {
                        if (bestHero1 > 0)
                            candidates.Add(roles[bestHero1].power * 1000 + bestHero1);
                        bestHero1 = hd.heroId;
                        bestPower1 = hd.power;
                    }
                    else
                        candidates.Add(hd.power * 1000 + hd.heroId);
                }
                else
                {
                    candidates.Add(hd.power * 1000 + hd.heroId);
                }
            }
            // Ascending order, so the loop at 635 walks from the end and takes the highest power
            // first.
            candidates.Sort();
            int count0 = 0;
            int count1 = 0;
            int count2 = 0;
            List<int> team = new List<int>();
            // The two per-type best heroes join unconditionally, but they still count toward the
            // per-position caps used below.
            if (bestHero0 > 0)
            {
                team.Add(bestHero0);
                if (HeroInfo.table[bestHero0].fightPosIndex == 0)
                    count0++;
                else if (HeroInfo.table[bestHero0].fightPosIndex == 1)
                    count1++;
                else
                    count2++;
            }
            if (bestHero1 > 0)
            {
                team.Add(bestHero1);
                if (HeroInfo.table[bestHero1].fightPosIndex == 0)
                    count0++;
                else if (HeroInfo.table[bestHero1].fightPosIndex == 1)
                    count1++;
                else
                    count2++;
            }
            // Stops at the limit (5 from `GetLimitTeamCount`) or when candidates run out. A hero
            // whose position group is full is skipped, not kept for later. Caps are 3 for position
            // 0, 10 for position 1 and 5 for position 2.
            for (int i = candidates.Count - 1; i >= 0 && team.Count < GetLimitTeamCount(teamIdx); i--)
            {
                int heroId = candidates[i] % 1000;
                int posIndex = HeroInfo.table[heroId].fightPosIndex;
                if (posIndex == 0)
                {
                    if (count0 < 3)
                    {
                        team.Add(heroId);
                        count0++;
                    }
                }
                else if (posIndex == 1)
                {
                    if (count1 < 10)
                    {
                        team.Add(heroId);
                        count1++;
                    }
                }
                else if (posIndex == 2)
                {
                    if (count2 < 5)
                    {
                        team.Add(heroId);
                        count2++;
                    }
                }
            }
            return team;
        }
        public HeroData FindHeroByPos(int teamIdx, int pos)
        {
            // Returns the first match in dictionary order. With `pos` 0 it returns any hero not in
            // that team, which is why `SetHeroPos` only calls it for a positive `newPos`.
            foreach (HeroData hd in roles.Values)
            {
                if (hd.pos[teamIdx] == pos)
                    return hd;
            }
            return null;
        }
        public List<HeroData> GetSortHeroList(int iconType, int orderType)
        {
            List<HeroData> listHeros = new List<HeroData>();
            foreach (HeroData role in roles.Values)
            {
                // A negative `iconType` accepts every hero; otherwise the hero's `HeroInfo` icon
                // type must match exactly.
                if (iconType < 0 || iconType == HeroInfo.table[role.heroId].iconType)
                {
                    listHeros.Add(role);
                }
            }
            if (listHeros.Count > 1)
            {
                listHeros.Sort(
                    delegate(HeroData left, HeroData right)
                    {
                        // `orderType` 1 puts lower `missionId` first. `orderType` 2 puts heroes
                        // with `far_state` above 0 first. Other values skip straight to the shared
                        // keys below.
                        if (orderType == 1)
                        {
                            if (left.missionId < right.missionId)
                                return -1;
                            if (left.missionId > right.missionId)
                                return 1;
                        }
                        else if (orderType == 2)
                        {
                            if (left.far_state > 0 && right.far_state <= 0)
                                return -1;
                            if (left.far_state <= 0 && right.far_state > 0)
                                return 1;
                        }

                        // Shared keys: level descending, quality descending, star descending, then
                        // heroId ascending as the final tie-break.
                        if (left.level > right.level)
                            return -1;
                        if (left.level < right.level)
                            return 1;

                        if (left.quality > right.quality)
                            return -1;
                        if (left.quality < right.quality)
                            return 1;

                        // 星上相同
                        if (left.star > right.star)
                            return -1;
                        if (left.star < right.star)
                            return 1;

                        if (left.heroId < right.heroId)
                            return -1;
                        return 1;
                    }
                    );
            }
            return listHeros;
        }
        public List<HeroData> GetHeroListBy(int heroId, int quality)
        {
            List<HeroData> listHeros = new List<HeroData>();
            foreach (HeroData role in roles.Values)
            {
                // `roles` is keyed by `heroId` (see `AddHero` and `Restore`), so this list holds
                // at most one hero.
                if (role.heroId == heroId && role.quality == quality)
                {
                    listHeros.Add(role);
                }
            }
            return listHeros;
        }
        public int CountHeroByStar(int star)
        {
            int count = 0;
            foreach (var hero in roles)
            {
                // Inclusive threshold: a 5-star hero counts for star 3, 4 and 5.
                // `GetQuestProgress` uses this for `star3_hero` to `star5_hero`.
                if (hero.Value.star >= star)
                    count++;
            }
            return count;
        }
        public int CountEquipByColor(int color)
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                foreach (EquipmentData ed in hero.equips)
                {
                    // Empty slots (null or `itemId` 0) are skipped. An equipment piece counts when
                    // its color is at or above the threshold.
                    if (ed != null && ed.itemId != 0 && ed.GetColor() >= color)
                        count++;
                }
            }
            return count;
        }
        public int CountHeroStarUpTimes()
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                // Star-ups are measured from each hero's initial star in its info, so a hero that
                // started at 2 stars and is now at 4 adds 2.
                count += hero.star - hero.info.initStar;
            }
            return count;
        }
        public int CountHeroColorUpTimes()
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                // Adds the raw quality of each hero, treating each quality step above 0 as one
                // color-up.
                count += hero.quality;
            }
            return count;
        }
        /// <summary>
        /// 统计玩家指定类型英雄的数量
        /// </summary>
        public int CountHeroByQuality(int heroId, int quality)
        {
            return GetHeroListBy(heroId, quality).Count;
        }
        private int CountHeroOverQuality(int q)
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                // Inclusive threshold, used by `quality1_times` to `quality8_times` with q from 1
                // to 8.
                if (hero.quality >= q)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// 统计玩家指定品阶英雄的数量
        /// </summary>
        public int CountHeroByColor(int color)
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                // Exact match on `color`, unlike the at-or-above counts nearby.
                if (hero.color == color)
                    count++;
            }
            return count;
        }
        public int GetLimitTeamCount(int teamIdx)
        {
            // Every team currently has the same limit of 5; `teamIdx` is not used.
            return 5;
        }
        public int CountHeroInTeam(int teamIdx)
        {
            int count = 0;
            foreach (HeroData m_HeroData in roles.Values)
            {
                // A hero is in a team when its `pos` entry for that team is positive.
                if (m_HeroData.pos[teamIdx] > 0)
                    count++;
            }
            return count;
        }
        public int CountHeroInSubTeam(int teamIdx, int subTeam)
        {
            int count = 0;
            foreach (HeroData hero in roles.Values)
            {
                if (hero.pos[teamIdx] > 0)
                {
                    // The sub-team is the hero's `fightPosIndex` from `HeroInfo`, not derived from
                    // its slot number.
                    if (HeroInfo.table[hero.heroId].fightPosIndex == subTeam)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        public List<HeroData> GetTeam(int teamIdx)
        {
            List<HeroData> team = new List<HeroData>();
            foreach (HeroData heroData in roles.Values)
            {
                if (heroData.pos[teamIdx] > 0)
                    team.Add(heroData);
            }
            return team;
        }
        public List<HeroData> GetSubTeam(int teamIdx, int subTeam)
        {
            List<HeroData> team = new List<HeroData>();
            foreach (HeroData heroData in roles.Values)
            {
                if (heroData.pos[teamIdx] > 0)
                {
                    if (HeroInfo.table[heroData.heroId].fightPosIndex == subTeam)
                    {
                        team.Add(heroData);
                    }
                }
            }
            return team;
        }
        bool TeamPosFree(int teamIdx, int pos)
        {
            // Rebuilds the team list on every call, so a scan of k slots costs k passes over
            // `roles`.
            List<HeroData> team = GetTeam(teamIdx);
            foreach (HeroData hero in team)
            {
                if (hero.pos[teamIdx] == pos)
                    return false;
            }
            return true;
        }
        public int GetSubTeamLimit(int teamIdx, int subTeam)
        {
            // Sub-team 0 holds up to 3 heroes; any other sub-team holds up to 10.
            if (subTeam == 0)
                return 3;
            return 10;
        }
        public int GetSubTeamPosIndexStart(int subTeam)
        {
            // Sub-team 0 starts at slot 1 and every other sub-team at slot 6. With the limits
            // above, sub-team 0 covers slots 1 to 3 and the others slots 6 to 15.
            int posIndexStart = 0;
            if (subTeam != 0)
                posIndexStart = 5;
            return posIndexStart + 1;
        }
        public static int GetSubTeamByPosition(int position)
        {
            // Slots below 6 map to sub-team 1 and the rest to sub-team 2. For example, 5 gives 1
            // and 6 gives 2. These numbers differ from the 0-based `fightPosIndex` used elsewhere.
            if (position < 6)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }
        public static int GetIndexInSubTeamByPosition(int position)
        {
            // Slots 1 to 5 keep their number and later slots drop by 5, so slot 8 is index 3 in
            // its sub-team.
            if (position < 6)
            {
                return position;
            }
            else
            {
                return position - 5;
            }
        }
        public ErrCode GetFightPosForHero(HeroData hero, int teamIdx, out int pos)
        {
            pos = 0;
            int limitCount = GetLimitTeamCount(teamIdx);
            // The whole-team limit is checked before the sub-team limit, so a full team reports
            // `TeamFull` even when the sub-team has room.
            if (CountHeroInTeam(teamIdx) >= limitCount)
                return ErrCode.TeamFull;
            int suboffset = HeroInfo.table[hero.heroId].fightPosIndex;
            int subTeamLimit = GetSubTeamLimit(teamIdx, suboffset);

            if (CountHeroInSubTeam(teamIdx, suboffset) >= subTeamLimit)
                return ErrCode.SubTeamFull;
            int startoffset = GetSubTeamPosIndexStart(suboffset);
            // Takes the lowest free slot in the sub-team's range. For example, a position-0 hero
            // with heroes at slots 1 and 2 gets slot 3. If no slot in the range is free, `OK` is
            // still returned and `pos` stays 0.
            for (int k = startoffset; k < startoffset + subTeamLimit; k++)
            {
                if (TeamPosFree(teamIdx, k))
                {
                    pos = k;
                    break;
                }
            }
            return ErrCode.OK;
        }
        public void SetHeroPos(int heroId, int teamIdx, int newPos)
        {
            HeroData hero = roles[heroId];
            if (newPos > 0)
            {
                // If another hero occupies `newPos`, it takes this hero's old slot. That old slot
                // may be 0, which removes the other hero from the team. For example, A at 2 and B
                // at 4 with A moved to 4 leaves B at 2. `heroInTeam` is not touched;
                // `CalcHeroTeam` must be run again.
                HeroData p2 = FindHeroByPos(teamIdx, newPos);
                if (p2 != null)
                {
                    p2.pos[teamIdx] = hero.pos[teamIdx];
                }
            }
            hero.pos[teamIdx] = newPos;
        }
        public bool TestHeroEquipment(HeroData hd)
        {
            // Checks the six equipment slots; only positive codes from `TestHeroSlot` count, so -1
            // (slot closed) and 0 (nothing to do) are ignored.
            for (int i = 0; i < 6; i++)
            {
                int st = TestHeroSlot(hd, i);
                if (st > 0)
                    return true;
            }
            return false;
        }
        // 返回值 -1 插槽不开启，0 没有可升级 1 有足够材料继续升级 2 升级费用不足 3 升星经验不足 4 进阶费用不足
        public int TestHeroSlot(HeroData hero, int slot)
        {
            // The order of checks decides the code. An empty slot gives 1 if the next equipment
            // item is owned. Otherwise it tries a level-up (2), then a star-up (3), then an
            // advance (4). -1 is returned only after the first two fail and no next equipment
            // exists.
            int eqitemNext = hero.GetNextEquipmentId(slot);
            if (hero.equips[slot].itemId <= 0)
            {
                if (GetItemCount(eqitemNext) <= 0)
                    return 0;
                return 1;
            }
            EquipmentData eqdata = hero.equips[slot];
            // Code 2 is returned when the slot is below the hero's level and gold covers the cost
            // of one more level.
            if (eqdata.slotLv < hero.level)
            {
                int lvUpCost = eqdata.LevelUpCost(1);
                if (gold >= lvUpCost)
                {
                    return 2;
                }
            }
            if (eqdata.star < eqdata.GetStarMax())
            {
                // Star-up experience on hand is each material's count times its experience value.
                // For example, 3 of a 20-exp material plus 2 of a 30-exp material give 120, which
                // reaches a need of 100 and returns 3.
                int star_exp_need = StaticData.starUpExpNeed[eqdata.star];
                int star_exp_own = 0;
                for (int i = 0; i < StaticData.starUpMatItemId.Length; i++)
                {
                    int item_count = GetItemCount(StaticData.starUpMatItemId[i]);
                    star_exp_own += item_count * StaticData.starUpMatItemExp[i];
                }
                if (star_exp_own >= star_exp_need)
                {
                    return 3;
                }
            }
            if (eqitemNext <= 0)
                return -1;
            // An advance also needs the next item's formula gold and a hero level at or above the
            // new equipment's level; if either is missing the result is 0.
            if (TestItemMaterial(eqitemNext))
            {
                if (this.gold < ItemInfo.table[eqitemNext].form.goldNeed)
                    return 0;
                if (hero.level < ItemInfo.table[eqitemNext].equipmentInfo.level)
                    return 0;
                return 4;
            }
            return 0;
        }
        public bool TestItemMaterial(int itemId)
        {
            // Items without a formula cannot be crafted, so they fail immediately.
            if (ItemInfo.table[itemId].form == null)
                return false;
            // Counts are copied into a scratch dictionary so the recursive check can deduct
            // materials without touching `items`.
            Dictionary<int, int> ownItems = new Dictionary<int, int>();
            foreach (ItemData item in items.Values)
            {
                ownItems.Add(item.itemId, item.count);
            }
            return CheckFormulaMaterial(ItemInfo.table[itemId].form, ownItems);
        }
        bool CheckFormulaMaterial(Formula form, Dictionary<int, int> ownItems)
        {
            if (form == null)
                return false;
            for (int i = 0; i < form.material.Count; i++)
            {
                int itemNeedCount = form.material[i].count;
                // Enough stock is deducted at once. Otherwise the owned amount only lowers the
                // shortfall.
                if (ownItems.ContainsKey(form.material[i].itemId))
                {
                    if (ownItems[form.material[i].itemId] >= form.material[i].count)
                    {
                        ownItems[form.material[i].itemId] -= form.material[i].count;
                        itemNeedCount = 0;
                    }
                    else
                    {
                        itemNeedCount -= ownItems[form.material[i].itemId];
                    }
                }
                // Each missing unit must be craftable from its own formula, checked recursively
                // against the same scratch counts so shared sub-materials are not counted twice.
                // For example, needing 3 with 1 owned runs two sub-checks. A material with no
                // formula fails, because the recursive call receives null.
                for (int k = 0; k < itemNeedCount; k++)
                {
                    if (!CheckFormulaMaterial(ItemInfo.table[form.material[i].itemId].form, ownItems))
                        return false;
                }
            }
            return true;
        }
        public ErrCode TestHeroSkillUp(HeroData hero, int lvUp, int skillIndex)
        {
            // Skill points are checked against the requested `lvUp` before it is clamped below.
            if (skillpoint < lvUp)
            {
                return ErrCode.NeedMoreSkillPoint;
            }
            SkillInfo skill = hero.GetSkill(skillIndex);
            if (hero.skillLevel[skillIndex] >= skill.maxLevel)
                return ErrCode.SkillLevelLimit;
            if (hero.skillLevel[skillIndex] >= hero.level)
                return ErrCode.SkillLevelLimit;
            // Clamps so the skill does not pass the hero's level. For example, skill 5, hero level
            // 7 and `lvUp` 4 become `lvUp` 2, and the costs for levels 5 and 6 are summed.
            if (hero.skillLevel[skillIndex] + lvUp > hero.level)
                lvUp = hero.level - hero.skillLevel[skillIndex];
            int total_cost = 0;
            for (int i = hero.skillLevel[skillIndex]; i < hero.skillLevel[skillIndex] + lvUp; i++)
            {
                int cost = 0;
                SkillLevelUpCostInfo.GetLevelUpCost(i, out cost);
                total_cost += cost;
            }
            if (gold < total_cost)
                return ErrCode.NoEnoughGold;
            return ErrCode.OK;
        }
        
        public int GetFightScoreByTeamIdx(int teamIdx)
        {
            int total = 0;
            foreach (HeroData h in roles.Values)
            {
                if (h.pos[teamIdx] > 0)
                {
                    // Uses `HeroInfo.GetHeroFightScore` rather than the hero's `power` field, so
                    // it can differ from `CalAllHeroFightScore`.
                    total += HeroInfo.GetHeroFightScore(h);
                }
            }
            return total;
        }
        #endregion HeroPart
        #region HeroCanBeStronger
        public int HeroCanBeStronger(int teamIdx)
        {
            // Returns the first qualifying hero in dictionary enumeration order, or 0 when none
            // qualifies.
            foreach (HeroData h in roles.Values)
            {
                if (h.pos[teamIdx] > 0 && h.CanBeStronger())
                {
                    return h.heroId;
                }
            }
            return 0;
        }
        public int HeroEquipCanBeStronger(int teamIdx)
        {
            foreach (HeroData h in roles.Values)
            {
                if (h.pos[teamIdx] > 0 && TestHeroEquipment(h))
                {
                    return h.heroId;
                }
            }
            return 0;
        }
        public int HeroSkillCanBeStronger(int teamIdx)
        {
            foreach (HeroData h in roles.Values)
            {
                if (h.pos[teamIdx] > 0)
                {
                    // Any skill below the hero's level qualifies; gold and skill points are not
                    // checked here.
                    foreach (int lv in h.skillLevel)
                    {
                        if (lv < h.level)
                        {
                            return h.heroId;
                        }
                    }
                }
            }
            return 0;
        }
        public bool LegionSkillCanBeStronger()
        {
            // Unused entries whose id is not in `legionTechDic` are skipped; any tech level below
            // 9 counts as upgradable.
            foreach (int legionId in legionSkillUsed)
            {
                if (legionTechDic.ContainsKey(legionId))
                {
                    if (legionTechDic[legionId] < 9)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion HeroCanBeStronger
        #region StageAndMap
        /// <summary>
        /// 判断宝箱是否可领取，如果已领取则为2
        /// </summary>
        public int GetMapAwardBoxState(int mapId, int boxIdx)
        {
            if (mapAwardState.ContainsKey(mapId))
            {
                // Returns the raw stored state; a map with no record gives 0. `boxIdx` must be
                // inside `boxState`.
                return mapAwardState[mapId].boxState[boxIdx];
            }
            return 0;
        }
        public int GetMapAwardBoxShowState(int mapId, int boxIdx)
        {
            if (mapAwardState.ContainsKey(mapId))
            {
                // Result 2 means claimed, 1 claimable, 0 not enough stars yet.
                if (mapAwardState[mapId].boxState[boxIdx] > 0)
                {
                    return 2;
                }
            }
            int maxStar = 0;
            int curStar = GetMapStars(mapId, out maxStar);
            // Box thresholds are thirds of the maximum. With 10 stages the max is 30 and the
            // thresholds are 10, 20 and 30; with 7 stages they are 7, 14 and 21. The max is always
            // stages × 3, so `maxStar / 3` divides exactly.
            if (curStar < maxStar / 3 * (boxIdx + 1))
            {
                return 0;
            }
            return 1;
        }

        public bool CanGetMapAward(int mapId)
        {
            int maxStar = 0;
            int curStar = GetMapStars(mapId, out maxStar);
            // A map with no record uses a fresh `MapAwardState`, so every box counts as unclaimed
            // and the box count comes from its default array.
            MapAwardState mas = new MapAwardState();
            if (mapAwardState.ContainsKey(mapId))
                mas = mapAwardState[mapId];
            for (int boxIdx = 0; boxIdx < mas.boxState.Length; boxIdx++)
            {
                if (curStar >= maxStar / 3 * (boxIdx + 1) && mas.boxState[boxIdx] <= 0)
                    return true;
            }
            return false;
        }
        public int GetMapStars(int mapId, out int maxStar)
        {
            MapInfo m = MapInfo.table[mapId];
            // Each stage is worth up to 3 stars; stages never played add nothing.
            maxStar = m.stages.Count * 3;
            int curStar = 0;
            foreach (int i in m.stages)
            {
                if (stages.ContainsKey(i))
                {
                    curStar += stages[i].stars;
                }
            }
            return curStar;
        }
        public int GetCurMapChapter(int mapType)
        {
            // A constant of 0 or less opens every map of the type, and larger values are capped at
            // the number of maps.
            int openCount = StaticData.GetConstVal("open_map_index");
            if (openCount <= 0)
                openCount = MapInfo.tableInType[mapType].Count;
            if (openCount > MapInfo.tableInType[mapType].Count)
                openCount = MapInfo.tableInType[mapType].Count;
            // Elite maps scan backwards and return the chapter of the latest map whose first stage
            // has any stars. If none has, chapter 1 is returned.
            if (mapType == (int)MapType.Elite)
            {
                for (int j = openCount - 1; j >= 0; j--)
                {
                    MapInfo map = MapInfo.tableInType[mapType][j];
                    if (GetStageStars(map.firstStageId) > 0)
                        return map.mapChapter;
                }
            }
            else
            {
                // Other map types return the chapter of the first map whose last stage has no
                // stars. If all open maps are cleared, `openCount` itself is returned.
                for (int j = 0; j < openCount; j++)
                {
                    MapInfo mi = MapInfo.tableInType[mapType][j];
                    if (GetStageStars(mi.lastStageId) <= 0)
                        return mi.mapChapter;
                }
                return openCount;
            }
            return 1;
        }
        public StageInfo GetCurStageInfo(int mapType)
        {
            int idx = GetCurMapChapter(mapType);
            // Uses the chapter number as a 1-based index into the type's map list.
            MapInfo m = MapInfo.tableInType[mapType][idx - 1];
            foreach (int i in m.stages)
            {
                // The first stage with no record or 0 stars is current; null is returned when
                // every stage of that map has stars.
                if (!stages.ContainsKey(i) || stages[i].stars == 0)
                {
                    return StageInfo.table[i];
                }
            }
            return null;
        }
        public int GetCurStageId(int mapId)
        {
            MapInfo m = MapInfo.table[mapId];
            foreach (int i in m.stages)
            {
                if (!stages.ContainsKey(i) || stages[i].stars == 0)
                {
                    return i;
                }
            }
            // -1 means every stage of the map has stars.
            return -1;
        }
        public int GetCurStageIdx(int mapId)
        {
            MapInfo m = MapInfo.table[mapId];
            int idx;
            for (idx = 0; idx < m.stages.Count; idx++ )
            {
                int stageId = m.stages[idx]; 
                if (!stages.ContainsKey(stageId) || stages[stageId].stars == 0)
                {
                    return idx;
                }
            }
            // When every stage has stars this returns `m.stages.Count`, one past the last index,
            // rather than -1 as `GetCurStageId` does.
            return idx;
        }
        public int GetStageStars(int mapId, int stageIdx)
        {
            MapInfo m = MapInfo.table[mapId];
            // `stageIdx` must be a valid index into the map's stage list.
            int stId = m.stages[stageIdx];
            return GetStageStars(stId);
        }
        public int GetStageStars(int stageId)
        {
            if (stages.ContainsKey(stageId))
                return stages[stageId].stars;
            return 0;
        }
        /// <summary>
        /// 获取今日攻打某个Boss的次数
        /// </summary>
        public int GetGuildMapTimes(int mapId)
        {
            if (guildMapTimes.ContainsKey(mapId))
            {
                return guildMapTimes[mapId];
            }
            return 0;
        }
        public void AddGuildMapTimes(int mapId, int times)
        {
            if (guildMapTimes.ContainsKey(mapId))
            {
                // Adds to today's count instead of replacing it; a map seen for the first time
                // starts at `times`.
                guildMapTimes[mapId] += times;
            }
            else
            {
                guildMapTimes.Add(mapId, times);
            }
        }
        #endregion StageAndMap
        #region FriendProcess
        public FriendData GetFriend(int friendSerial)
        {
            foreach (FriendData f in friends)
            {
                // Returns the first friend whose serial matches, or null.
                if (f.friend.serial == friendSerial)
                {
                    return f;
                }
            }
            return null;
        }

        public FriendData GetFriend(String friendName)
        {
            foreach (FriendData f in friends)
            {
                // String `==` compares ordinally and is case-sensitive, so names must match
                // exactly.
                if (f.friend.name == friendName)
                {
                    return f;
                }
            }
            return null;
        }

        public FriendData GetFriendRequestBySerial(int friendSerial)
        {
            foreach (FriendData f in friendRequest)
            {
                if (f.friend.serial == friendSerial)
                {
                    return f;
                }
            }
            return null;
        }
        public bool IsFriend(int serial)
        {
            foreach (FriendData f in friends)
            {
                if (f.friend.serial == serial)
                {
                    return true;
                }
            }
            return false;
        }
        public bool CanGetStrFromFriend()
        {
            // Both conditions are needed: today's receive count must be below the VIP limit, and
            // at least one friend must have strength above 0 to give.
            if (today.recv_str_times < vip.recvStrTimes)
            {
                foreach (FriendData fd in friends)
                {
                    if (fd.strength > 0)
                        return true;
                }
            }
            return false;
        }
        #endregion FriendProcess
        #region QuestPart
        public void CalcQuestThreadDone()
        {
            // Rebuilds from scratch: thread progress, both quest lists and the finished set are
            // all reset here.
            questThreadDone.Clear();
            for (int questType = 0; questType < 2; questType++)
            {
                questList[questType] = new List<int>();
            }
            // For every completed quest, the highest quest id reached in its thread is kept, which
            // assumes ids rise along a thread. Daily-refresh quests count only when their
            // completion falls on the current game day.
            foreach (KeyValuePair<int, DateTime> kv in questDone)
            {
                QuestInfo ql = QuestInfo.table[kv.Key];
                if (ql.questType == (int)ChallengeType.DayRefresh)
                {
                    // Compares game day numbers, so a daily quest done on a previous game day is
                    // ignored.
                    if (mmo.Timer.GameNowDay() == mmo.Timer.GetDay(mmo.Timer.ToGameDateTime(kv.Value)))
                    {
                        if (questThreadDone.ContainsKey(ql.questThreadId))
                        {
                            if (questThreadDone[ql.questThreadId] < ql.questId)
                            {
                                questThreadDone[ql.questThreadId] = ql.questId;
                            }
                        }
                        else
                        {
                            questThreadDone.Add(ql.questThreadId, ql.questId);
                        }
                    }
                }
                else if (ql.questType == (int)ChallengeType.NoRefresh)
                {
                    if (questThreadDone.ContainsKey(ql.questThreadId))
                    {
                        if (questThreadDone[ql.questThreadId] < ql.questId)
                        {
                            questThreadDone[ql.questThreadId] = ql.questId;
                        }
                    }
                    else
                    {
                        questThreadDone.Add(ql.questThreadId, ql.questId);
                    }
                }
            }

            questFinished.Clear();
            // 依照角色等级及已经完成的关卡计算目前剩余关卡情况
            for (int qt = 0; qt < 2; qt++)
            {
                foreach (KeyValuePair<int, List<int>> kv in QuestInfo.threadTable[qt])
                {
                    int questId = 0;
                    // The next quest in a thread is the follow-up of the highest one done, or the
                    // thread's first quest when none is done. A thread whose last done quest has
                    // no follow-up contributes nothing.
                    if (questThreadDone.ContainsKey(kv.Key))
                    {
                        QuestInfo ql = QuestInfo.table[questThreadDone[kv.Key]];
                        if (ql.nextQuestId > 0)
                        {
                            questId = ql.nextQuestId;
                        }
                    }
                    else
                    {
                        questId = kv.Value[0];
                    }
                    // Only visible quests are listed. Finished ones are recorded in
                    // `questFinished` and placed at the front.
                    if (questId > 0 && QuestVisible(QuestInfo.table[questId]))
                    {
                        if (TestQuestFinished(QuestInfo.table[questId]))
                        {
                            questFinished.Add(questId);
                            questList[qt].Insert(0, questId);
                        }
                        else
                        {
                            questList[qt].Add(questId);
                        }
                    }
                }
                // Finished quests come first; within each group a higher `sortRate` comes first.
                // For example, unfinished quests with rates 5 and 9 are ordered 9 then 5.
                questList[qt].Sort(delegate(int left, int right)
                {
                    if (questFinished.Contains(left))
                    {
                        if (questFinished.Contains(right))
                            return QuestInfo.table[right].sortRate - QuestInfo.table[left].sortRate;
                        return -1;
                    }
                    if (questFinished.Contains(right))
                        return 1;
                    return QuestInfo.table[right].sortRate - QuestInfo.table[left].sortRate;
                });
            }
        }
        public void OnQuestDone(int questId)
        {
            QuestInfo qif = QuestInfo.table[questId];
            // Removed from the finished set before the type check, so this happens for every quest
            // type.
            questFinished.Remove(questId);
            // Only types 0 and 1 have lists in `questList`.
            if (qif.questType >= 2)
                return;
            for (int questTableIndex = 0; questTableIndex < questList[qif.questType].Count; questTableIndex++)
            {
                if (questList[qif.questType][questTableIndex] == questId)
                {
                    // If the follow-up is visible and already finished it takes the done quest's
                    // place, keeping its spot near the front. If it is visible but unfinished, the
                    // done quest is removed and the follow-up appended at the end. Otherwise the
                    // done quest is just removed.
                    if (qif.nextQuestId > 0 && QuestVisible(QuestInfo.table[qif.nextQuestId]))
                    {
                        if (TestQuestFinished(QuestInfo.table[qif.nextQuestId]))
                        {
                            questList[qif.questType][questTableIndex] = qif.nextQuestId;
                            questFinished.Add(qif.nextQuestId);
                        }
                        else
                        {
                            questList[qif.questType].RemoveAt(questTableIndex);
                            questList[qif.questType].Add(qif.nextQuestId);
                        }
                    }
                    else
                    {
                        questList[qif.questType].RemoveAt(questTableIndex);
                    }
                    // Only the first matching entry is handled.
                    break;
                }
            }
        }
        public bool CalcQuestListFinished()
        {
            bool recalced_result = false;
            for (int qt = 0; qt < 2; qt++)
            {
                foreach (int id in questList[qt])
                {
                    // Re-tests every listed quest both ways, so progress that drops back below the
                    // target moves a quest out of `questFinished`.
                    if (!questFinished.Contains(id) && TestQuestFinished(QuestInfo.table[id]))
                    {
                        questFinished.Add(id);
                        recalced_result = true;
                    }
                    if (questFinished.Contains(id) && !TestQuestFinished(QuestInfo.table[id]))
                    {
                        questFinished.Remove(id);
                        recalced_result = true;
                    }
                }
            }
            if (recalced_result)
            {
                for (int qt = 0; qt < 2; qt++)
                {
                    // This comparer only moves finished quests ahead and returns 0 otherwise.
                    // `List.Sort` is not stable, so the `sortRate` order inside each group is not
                    // guaranteed to survive.
                    questList[qt].Sort(delegate(int left, int right)
                    {
                        if (questFinished.Contains(left) && !questFinished.Contains(right))
                            return -1;
                        if (!questFinished.Contains(left) && questFinished.Contains(right))
                            return 1;
                        return 0;
                    });
                }
            }

            // True when any quest changed state, so callers can tell whether to refresh.
            return recalced_result;
        }
        #endregion QuestPart
        #region MissionProcess
        // 统计派遣中的任务数量
        public int CountMissionInProgress()
        {
            int count = 0;
            foreach (MissionData md in missions)
            {
                // `state` 1 counts as dispatched, whether or not its time has run out.
                if (md.state == 1)
                    count++;
            }
            return count;
        }
        public MissionData GetMissionById(int mId)
        {
            foreach (MissionData md in missions)
            {
                if (md.missionId == mId)
                    return md;
            }
            return null;
        }

        // 判断玩家是否有已完成的任务
        public bool HasFinishedMission()
        {
            foreach (MissionData md in missions)
            {
                // Finished means dispatched (`state` 1) with no seconds remaining.
                if (md.state == 1 && md.remainSeconds <= 0)
                {
                    return true;
                }
            }
            return false;
        }

        // 任务排列顺序
        public void SortMissions()
        {
            // Resulting order: dispatched missions that are done (lower color first), then idle
            // missions (mission id 1 first, then higher color first), then dispatched missions
            // still running (lower color first). `missionSerial` ascending breaks remaining ties.
            // Any nonzero `state` is treated like 1 here.
            missions.Sort(delegate(MissionData left, MissionData right)
            {
                if (left.state == 0)
                {
                    if (right.state == 0)
                    {
                        if (left.missionId == 1)
                            return -1;
                        if (right.missionId == 1)
                            return 1;
                        if (right.info.color > left.info.color)
                            return 1;
                        if (right.info.color < left.info.color)
                            return -1;
                    }
                    else
                    {
                        if (right.remainSeconds <= 0)
                            return 1;
                        else
                            return -1;
                    }
                }
                else
                {
                    if (right.state == 0)
                    {
                        if (left.remainSeconds <= 0)
                            return -1;
                        else
                            return 1;
                    }
                    else
                    {
                        if (left.remainSeconds <= 0)
                        {
                            if (right.remainSeconds <= 0)
                            {
                                if (left.info.color < right.info.color)
                                    return -1;
                                if (left.info.color > right.info.color)
                                    return 1;
                            }
                            else
                                return -1;
                        }
                        else
                        {
                            if (right.remainSeconds <= 0)
                                return 1;

                            if (left.info.color < right.info.color)
                                return -1;
                            if (left.info.color > right.info.color)
                                return 1;
                        }
                    }
                }
                if (left.missionSerial < right.missionSerial)
                    return -1;
                return 1;
            });
        }
        public void UpdateMission(MissionData md)
        {
            foreach (MissionData m in missions)
            {
                // Existing missions are matched by `missionSerial` and updated in place with
                // `Copy`, so references to the object stay valid.
                if (m.missionSerial == md.missionSerial)
                {
                    m.Copy(md);
                    // A dispatched mission tags each of its heroes with `missionId`; hero ids of 0
                    // or less are skipped, and any other id must be in `roles`.
                    if (m.state == 1)
                    {
                        for (int i = 0; i < m.heroId.Length; i++)
                        {
                            if (m.heroId[i] > 0)
                                roles[m.heroId[i]].missionId = m.missionId;
                        }
                    }
                    return;
                }
            }
            // A mission not found is appended as given, without tagging its heroes.
            missions.Add(md);
        }
        public bool RemoveMission(int missionSerial)
        {
            foreach (MissionData mission in missions)
            {
                if (mission.missionSerial == missionSerial)
                {
                    for (int i = 0; i < mission.heroId.Length; i++)
                    {
                        // Heroes are freed by resetting `missionId` to 0, which is what
                        // `GetCommendHerosForMission` treats as available.
                        if (mission.heroId[i] > 0)
                            roles[mission.heroId[i]].missionId = 0;
                    }
                    missions.Remove(mission);
                    // Returns right after `Remove`, because continuing the `foreach` over a
                    // modified list would throw `InvalidOperationException`.
                    return true;
                }
            }
            return false;
        }
        public List<HeroData> GetCommendHerosForMission(MissionData md)
        {
            List<HeroData>[] listCommend = new List<HeroData>[3];
            for (int i = 0; i < 3; i++)
            {
                listCommend[i] = new List<HeroData>();
            }
            List<HeroData> listAll = new List<HeroData>();
            foreach (HeroData hd in roles.Values)
            {
                // Only idle heroes with enough power are considered. Heroes the mission
                // specifically needs go to the front of `listAll` and into all three per-slot
                // lists; the rest are appended.
                if (hd.missionId == 0 && hd.power >= md.info.powerNeed)
                {
                    if (md.NeedHero(hd))
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            listCommend[i].Add(hd);
                        }
                        listAll.Insert(0, hd);
                    }
                    else
                        listAll.Add(hd);
                }
            }
            // Fewer than three needed heroes means no trio can be formed, so the plain list is
            // returned.
            if (listCommend[0].Count <= 0)
                return listAll;
            if (listCommend[1].Count >= 1)
            {
                // The second list drops its first hero and the third list its first two. With
                // needed heroes A, B and C, the lists become [A, B, C], [B, C] and [C], which
                // trims repeated orderings of the same trio.
                listCommend[1].RemoveAt(0);
            }
            else
                return listAll;
            if (listCommend[2].Count >= 2)
            {
                listCommend[2].RemoveAt(0);
                listCommend[2].RemoveAt(0);
            }
            else
                return listAll;
            HeroData bestRate1 = null;
            HeroData bestRate2 = null;
            HeroData bestRate3 = null;
            int bestRateValue = 0;
            // Rates are computed on a copy so `md` keeps its own hero ids; the copy's `heroId`
            // must hold at least three entries.
            MissionData temp_md = new MissionData();
            temp_md.Copy(md);
            for (int i = 0; i < listCommend[0].Count; i++)
            {
                temp_md.heroId[0] = listCommend[0][i].heroId;
                for (int j = 0; j < listCommend[1].Count; j++)
                {
                    temp_md.heroId[1] = listCommend[1][j].heroId;
                    for (int k = 0; k < listCommend[2].Count; k++)
                    {
                        temp_md.heroId[2] = listCommend[2][k].heroId;
                        // Combinations that reuse a hero are skipped.
                        if (temp_md.heroId[0] != temp_md.heroId[1]
                            && temp_md.heroId[1] != temp_md.heroId[2]
                            && temp_md.heroId[0] != temp_md.heroId[2])
                        {
                            int this_rate = temp_md.CalcRate(this);
                            if (this_rate > bestRateValue)
                            {
                                bestRateValue = this_rate;
                                bestRate1 = listCommend[0][i];
                                bestRate2 = listCommend[1][j];
                                bestRate3 = listCommend[2][k];
                                // A rate of 100 or more ends all three loops early and keeps that
                                // trio.
                                if (bestRateValue >= 100)
                                    break;
                            }
                        }
                    }
                    if (bestRateValue >= 100)
                        break;
                }
                if (bestRateValue >= 100)
                    break;
            }

            // If no trio rated above 0, the full candidate list is returned instead of a trio.
            if (bestRateValue == 0)
                return listAll;
            List<HeroData> retVal = new List<HeroData>();
            retVal.Add(bestRate1);
            retVal.Add(bestRate2);
            retVal.Add(bestRate3);
            return retVal;
        }
        #endregion MissionProcess
        #region SummonProcess
        public void GetOtherHero(List<int> listCanSummon, List<int> listCanNotSummon, int nFilterType)
        {
            foreach (HeroInfo m_HeroInfo in HeroInfo.table.Values)
            {
                // A negative filter accepts every icon type; owned heroes (keyed by `typeId` in
                // `roles`) are skipped.
                if (m_HeroInfo.iconType == nFilterType || nFilterType < 0)
                {
                    if (roles.ContainsKey(m_HeroInfo.typeId))
                    {
                        continue;
                    }
                    // Enough soul stones puts the hero in the summonable list. Some stones, or
                    // `showInList` equal to 1, put it in the other list; any remaining hero is
                    // left out. Both lists are appended to and not cleared.
                    if (GetItemCount(m_HeroInfo.soulStoneId) >= ItemInfo.table[m_HeroInfo.soulStoneId].needCount)
                    {
                        listCanSummon.Add(m_HeroInfo.typeId);
                        continue;
                    }
                    if (GetItemCount(m_HeroInfo.soulStoneId) > 0)
                        listCanNotSummon.Add(m_HeroInfo.typeId);
                    else if (m_HeroInfo.showInList == 1)
                    {
                        listCanNotSummon.Add(m_HeroInfo.typeId);
                    }
                }
            }
        }
        #endregion
        public HeroImproveState GetHeroImproveState(HeroData hd)
        {
            // Checks run in a fixed priority: star-up, color-up, equipment, then level-up. The
            // first that passes decides the state.
            if (TestHeroStarUp(hd) == ErrCode.OK)
                return HeroImproveState.StarUp;
            if (TestHeroColorUp(hd,null) == ErrCode.OK)
                return HeroImproveState.ColorUp;
            if (TestHeroEquipment(hd))
                return HeroImproveState.EquipmentUp;
            if (TestHeroLevelUp(hd))
                return HeroImproveState.LevelUp;
            return HeroImproveState.None;
        }

        public bool TestHeroLevelUp(HeroData hd,int totalExp = 0)
        {
            // A hero can only level while below the player's level.
            if (hd.level < level)
            {
                // A `totalExp` of 0 means "compute from inventory", so passing 0 explicitly also
                // triggers the inventory sum.
                if (totalExp == 0)
                    totalExp = TotalExpItemExp();
                // Compares with the table experience for the hero's current level only.
                if (totalExp >= LevelInfo.table[hd.level].exp)
                    return true;
            }
            return false;
        }
        public int TotalExpItemExp()
        {
            // Makes sure the static table exists before it is enumerated.
            InitExpItems();

            int totalExp = 0;
            foreach (KeyValuePair<int, int> item in expItems)
            {
                // Each experience item adds count × experience per item.
                totalExp += GetItemCount(item.Key) * item.Value;
            }
            return totalExp;
        }

        #region CheckHeroAndItem
        /*
         * 当前英雄的进阶条件：
         * 1、当前品阶+1是否满足等级条件
         * 2、材料是否足够
         */
        public ErrCode TestHeroColorUp(HeroData hero, List<ItemData> needMaterial)
        {
            if (hero.quality >= HeroQualityInfo.MaxQuality)
            {
                return ErrCode.HeroQualityMax;
            }
            // Checks the unlock level of the next quality, read from `qInfoNext`.
            if (hero.level < hero.qInfoNext.unlockLevel)
                return ErrCode.HeroLevel;
            for (int i = 0; i < 3; i++)
            {
                // Three materials are checked in order. On failure, `needMaterial` may already
                // hold the earlier ones; a null `needMaterial` skips collection.
                ItemData item = hero.GetColorUpMaterial(i);
                if (GetItemCount(item.itemId) < item.count)
                {
                    return ErrCode.NeedMoreMaterial;
                }
                if(needMaterial!=null)
                    needMaterial.Add(item);
            }
            return ErrCode.OK;
        }
        /*
         * 当前英雄的升星条件
         * 1、当前星级是否小于最大星级
         * 2、材料是否足够
         */
        public ErrCode TestHeroStarUp(HeroData hero)
        {
            // 5 stars is the cap checked here.
            if (hero.star >= 5)
            {
                return ErrCode.HeroStarMax;
            }

            // The stone cost is indexed by the current star, so a 2-star hero needs
            // `StarUpNeedStone[2]`.
            if (GetItemCount(HeroInfo.table[hero.heroId].soulStoneId) < HeroInfo.StarUpNeedStone[hero.star])
            {
                // 命魂数量不足
                return ErrCode.NeedMoreSoulStone;
            }
            return ErrCode.OK;
        }
        #endregion


        #region HeroOpt
        public HeroData AddHero(HeroData hero)
        {
            // `Dictionary.Add` throws `ArgumentException` if the hero is already owned.
            roles.Add(hero.heroId, hero);
            return hero;
        }
        public void HeroChanged(HeroData hero)
        {
            // Copies into the existing object rather than replacing it, so references already held
            // in `heroInTeam` or lists see the change.
            roles[hero.heroId].Copy(hero);
        }
        public int AddHeroExp(HeroData hero, int delta)
        {
            hero.exp += delta;
            // Can pass several levels in one call. For example, with levels 1 and 2 needing 100
            // and 150, exp 30 plus 250 gives 280, then 180 at level 2, then 30 at level 3.
            while (hero.exp >= LevelInfo.table[hero.level].exp)
            {
                hero.exp -= LevelInfo.table[hero.level].exp;
                hero.level++;
                // Reaching `LevelInfo.MaxLevel` discards any leftover experience.
                if (hero.level >= LevelInfo.MaxLevel)
                {
                    hero.exp = 0;
                    break;
                }
            }
            return hero.level;
        }
        #endregion
        #region ItemOpt
        public int GetItemCount(int itemId)
        {
            // Inventory entries come first. Ids 50001 and 50003 fall back to the gold and gem
            // properties when they are not in `items`.
            if (items.ContainsKey(itemId))
            {
                return items[itemId].count;
            }
            else if (itemId == 50001)
            {
                return gold;
            }
            else if (itemId == 50003)
            {
                return gem;
            }
            return 0;
        }
        
        public void ItemChanged(ItemData item)
        {
            // Replaces or inserts by `itemId`, so the passed object becomes the stored one.
            items[item.itemId] = item;
        }
        public ItemData AddItem(int itemId, int cnt)
        {
            if (items.ContainsKey(itemId))
            {
                ItemData data = items[itemId];
                data.count += cnt;
                // Counts are clamped at `StaticData.itemCountLimit`, so surplus above the limit is
                // dropped. The stored object is returned in both branches.
                if (data.count > StaticData.itemCountLimit)
                    data.count = StaticData.itemCountLimit;
                return data;
            }
            else
            {
                ItemData item = new ItemData();
                item.itemId = itemId;
                item.count = cnt;
                if (item.count > StaticData.itemCountLimit)
                    item.count = StaticData.itemCountLimit;
                items[itemId] = item;
                return item;
            }
        }
        #endregion
        #region DrawProcess
        public int FreeGoldSummonTimesRemain()
        {
            // Constant daily allowance minus today's free gold summons.
            return StaticData.GetConstVal("free_gold_summon_times") - today.free_gold_summon;
        }
        public int FreeSummonTime(int mode)
        {
            // Seconds left until the next free summon; 0 or less means it is available now. Mode 0
            // uses a fixed 600-second delay, modes 1 and 2 read their delay from constants, and
            // any other mode gives 0.
            if (mode == 0)
            {
                return summon_ts0 + 600 - mmo.Timer.TimestampNow();
            }
            else if (mode == 1)
            {
                return summon_ts1 + StaticData.GetConstVal("free_gold_summon_delay") - mmo.Timer.TimestampNow();
            }
            else if (mode == 2)
            {
                return summon_ts2 + StaticData.GetConstVal("free_gem_summon_delay") - mmo.Timer.TimestampNow();
            }
            else
                return 0;
        }
        #endregion
        #region SellProcess
        public int GetBuyGoldCost()
        {
            // Priced for the next purchase, hence today's count plus 1.
            return Times2Price.GetBuyGoldCost(today.buy_gold_times + 1);
        }
        #endregion
        #region BuyGold
        public int GetBuyGoldNum()
        {
            // For example, level 10 gives 20000 + 1000 = 21000 gold.
            return 20000 + level * 100;
        }
        public int GetBuyGoldTimesLimit()
        {
            int vipLv = GetVipLevel();
            // VIP level 0 gets 3 purchases a day; higher levels read `buyGoldTimes` from the VIP
            // table.
            if (vipLv <= 0)
                return 3;
            return VipInfo.table[vipLv].buyGoldTimes;
        }
        public int GetBuyGoldRemainTimes()
        {
            return GetBuyGoldTimesLimit() - today.buy_gold_times;
        }
        public string GetBuyGoldTimesStr()
        {
            // Formatted as remaining over limit, for example "2/5".
            return GetBuyGoldRemainTimes().ToString() + "/" + GetBuyGoldTimesLimit().ToString();
        }
        public static string Seconds2String(int sec)
        {
            // For example, 3725 gives "01:02:05". Hours do not wrap at 24, so 90000 gives
            // "25:00:00".
            return (sec / 3600).ToString("D2") + ":" + (sec % 3600 / 60).ToString("D2") + ":" + (sec % 60).ToString("D2");
        }
        #endregion
        #region QuestOpt
        public int GetNextMainQuest()
        {
            // A `cur_quest` of 0 means no main quest yet, so the first main quest is returned.
            if (cur_quest == 0)
                return QuestInfo.mainQuests[0];
            for (int i = 0; i < QuestInfo.mainQuests.Count; i++)
            {
                if (cur_quest == QuestInfo.mainQuests[i])
                {
                    // Returns the entry after `cur_quest`, or -1 when it is the last one or not in
                    // the list.
                    if (QuestInfo.mainQuests.Count > i + 1)
                    {
                        return QuestInfo.mainQuests[i + 1];
                    }
                    return -1;
                }
            }
            return -1;
        }
        public bool TestQuestDone(int questId)
        {
            QuestInfo ql = QuestInfo.table[questId];
            if (questDone.ContainsKey(ql.questId))
            {
                // A daily-refresh quest counts as done only when it was completed on the current
                // game day.
                if (ql.questType == (int)ChallengeType.DayRefresh &&
                    mmo.Timer.GetDay(mmo.Timer.ToGameDateTime(questDone[ql.questId])) != mmo.Timer.GameNowDay())
                    return false;
                return true;
            }
            return false;
        }
         // 计算月卡剩余天数
        public int MCardRemainDays()
        {
            // Only a card expiring after today has days left. The difference is whole days from
            // today to the expiry day, and one more is taken off if today's reward was already
            // claimed. For example, expiry 10 days ahead and claimed today gives 9.
            if (props.GetIntProp("mcard_expire") > mmo.Timer.GameNowDay())
            {
                DateTime now = mmo.Timer.ToDay(mmo.Timer.GameNowDay());
                DateTime expire = mmo.Timer.ToDay(props.GetIntProp("mcard_expire"));
                int diffDays = (int)((expire - now).TotalDays);
                if (props.GetIntProp("mcard_last") == mmo.Timer.GameNowDay())
                {
                    diffDays -= 1;
                }
                return diffDays;
            }
            return 0;
        }

        public bool QuestVisible(QuestInfo qInfo)
        {
            // Each gate must pass in turn: player level, previous quest done (0 or less means
            // none), game day within the inclusive enable window, then weekday.
            if (this.level >= qInfo.levelLimit)
            {
                if (qInfo.prevQuestId <= 0 || TestQuestDone(qInfo.prevQuestId))
                {
                    if (mmo.Timer.GameNowDay() >= qInfo.enableBegin && mmo.Timer.GameNowDay() <= qInfo.enableEnd)
                    {
                        // An empty weekday list allows every day; otherwise `DayOfWeek` is used,
                        // with Sunday as 0.
                        if (qInfo.weekDay.Count < 1 || qInfo.weekDay.Contains((int)mmo.Timer.GameNow().DayOfWeek))
                        {
                            if (qInfo.targetType == (int)QuestTarget.VipGift)
                            {
                                // VIP and level gifts are visible only while the value lies in the
                                // inclusive range from `targetValue` to `targetParam`.
                                return GetVipLevel() >= qInfo.targetValue && GetVipLevel() <= qInfo.targetParam;
                            }
                            else if (qInfo.targetType == (int)QuestTarget.LevelGift)
                            {
                                return this.level >= qInfo.targetValue && this.level <= qInfo.targetParam;
                            }
                            else if (qInfo.targetType == (int)QuestTarget.evercard_buy)
                            {
                                return props.GetIntProp(QuestTarget.evercard_buy.ToString()) > 0;
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public bool TestQuestFinished(QuestInfo qInfo)
        {
            // Progress is read first, but level and VIP gifts then check the range directly
            // instead.
            Int64 userValue = GetQuestProgress(qInfo);
            if (qInfo.targetType == (int)QuestTarget.mcard_expire)
            {
                // Month-card progress is 0 or 1, so this is true when the card can be claimed
                // today and `targetValue` is at least 1.
                return userValue > 0 && userValue <= qInfo.targetValue;
            }
            else if (qInfo.targetType == (int)QuestTarget.LevelGift)
            {
                // `CanFinishAtTime` is given `DateTime.Now`, the local clock, while visibility
                // uses the game timer.
                return level >= qInfo.targetValue && level <= qInfo.targetParam && qInfo.CanFinishAtTime(DateTime.Now);
            }
            else if (qInfo.targetType == (int)QuestTarget.VipGift)
            {
                return GetVipLevel() >= qInfo.targetValue && GetVipLevel() <= qInfo.targetParam && qInfo.CanFinishAtTime(DateTime.Now);
            }
            else
            {
                return userValue >= qInfo.targetValue && qInfo.CanFinishAtTime(DateTime.Now);
            }
        }
        public Int64 GetQuestProgress(QuestInfo qInfo)
        {
            // Most targets read a counter whose property key is the enum name from `ToString`.
            // Daily counters come from `today.props` and lifetime counters from `props`.
            QuestTarget qt = (QuestTarget)qInfo.targetType;
            switch (qt)
            {
                case QuestTarget.equip_starup_times:
                    return this.total_equipment_star;
                case QuestTarget.total_sweep_times:
                    return this.props.GetIntProp("total_sweep_times");
                case QuestTarget.mcard_expire:
                    // 1 when the card runs through at least today and today's reward is not yet
                    // claimed, otherwise 0.
                    return (props.GetIntProp(qt.ToString()) >= mmo.Timer.GameNowDay() && props.GetIntProp("mcard_last") < mmo.Timer.GameNowDay()) ? 1 : 0;
                case QuestTarget.evercard_buy:
                    return (props.GetIntProp(qt.ToString()) > 0 && props.GetIntProp("evercard_last") < mmo.Timer.GameNowDay()) ? 1 : 0;
                case QuestTarget.charge_gem://第天充值钻石
                case QuestTarget.rob_times:
                case QuestTarget.challenge_times:
                    return today.props.GetIntProp(qt.ToString());

                case QuestTarget.LevelGift:
                case QuestTarget.VipGift:
                    // Gift targets have no progress value here and end up returning 0.
                    break;
                case QuestTarget.buy_str_times:
                case QuestTarget.buy_gold_times:
                case QuestTarget.send_str_times:
                case QuestTarget.guild_build_times:
                case QuestTarget.far_waves:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.get_item:
                    return GetItemCount(qInfo.targetParam);
                case QuestTarget.LevelUp:
                    return level;
                case QuestTarget.total_gold://角色一共拥有的金币
                    return props.GetInt64Prop(qt.ToString());
                case QuestTarget.total_gen_gem://角色一共拥有的钻石
                case QuestTarget.total_use_gem:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.MapClear:
                    // `targetParam` is a 1-based index into the normal map list. Progress is 1
                    // when that map's last stage has any stars, and 0 for an out-of-range index.
                    int mapIdx = qInfo.targetParam;
                    int mapPos = mapIdx - 1;
                    if (mapPos >= 0 && mapPos < MapInfo.tableInType[(int)MapType.Normal].Count)
                    {
                        MapInfo mapInfo = MapInfo.tableInType[(int)MapType.Normal][mapPos];
                        if (GetStageStars(mapInfo.lastStageId) > 0)
                            return 1;
                        return 0;
                    }
                    return 0;
                case QuestTarget.HeroCount:
                    return roles.Count;
                case QuestTarget.total_charge_gem:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.talent_times:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.TotalStageStar:
                    int totalStar = 0;
                    // Sums stars over every recorded stage across all maps.
                    foreach (StageData m_StageData in stages.Values)
                    {
                        totalStar += m_StageData.stars;
                    }
                    return totalStar;
                case QuestTarget.total_reset_talent:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.EnterGuild:
                    return guild_id > 0 ? 1 : 0;
                case QuestTarget.total_mcard:
                case QuestTarget.colorup_eq_times:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.total_best_talent:
                case QuestTarget.total_dkp:
                    return this.props.GetIntProp(qt.ToString());
                case QuestTarget.max_power5:
                case QuestTarget.max_power10:
                    return this.props.GetIntProp(qt.ToString());
                case QuestTarget.max_friend:
                    return friends.Count;
                case QuestTarget.rank_top:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.total_far_clear:
                    return this.props.GetIntProp(qt.ToString());
                case QuestTarget.quality1_times:
                case QuestTarget.quality2_times:
                case QuestTarget.quality3_times:
                case QuestTarget.quality4_times:
                case QuestTarget.quality5_times:
                case QuestTarget.quality6_times:
                case QuestTarget.quality7_times:
                case QuestTarget.quality8_times:
                    // Relies on `quality1_times` to `quality8_times` having consecutive enum
                    // values, so `quality3_times` maps to threshold 3.
                    return CountHeroOverQuality(1 + (int)qt - (int)QuestTarget.quality1_times);
                case QuestTarget.vip_level:
                    return GetVipLevel();
                case QuestTarget.summon_times:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.quest_item_get:
                    return GetItemCount(qInfo.targetParam);
                case QuestTarget.summon_times1:
                case QuestTarget.summon_times2:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.StageClear:
                    if (stages.ContainsKey(qInfo.targetParam))
                    {
                        return stages[qInfo.targetParam].stars > 0 ? 1 : 0;
                    }
                    return 0;
                case QuestTarget.lvup_equipment:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.skillup_times:
                    return total_skill_lv;
                case QuestTarget.mission_times:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.mission_total:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.stage2_times:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.stage_times0:
                case QuestTarget.stage_times1:
                case QuestTarget.stage_times2:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.world_boss_times:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.world_boss_dmg:
                    return today.props.GetInt64Prop(qt.ToString());
                case QuestTarget.total_rob_win:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.total_ladder_win:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.total_world_boss:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.starup_times:
                    return CountHeroStarUpTimes();
                case QuestTarget.colorup_times:
                    return CountHeroColorUpTimes();
                case QuestTarget.rtpvp_today:
                    return today.props.GetIntProp("rtpvp_today");
                case QuestTarget.yacb_today:
                    return today.props.GetIntProp("actpve_1") + today.props.GetIntProp("actpve_2");
                case QuestTarget.bj_today:
                    return today.props.GetIntProp("boji");
                case QuestTarget.mjdb_today:
                    return today.props.GetIntProp("actpve_3") + today.props.GetIntProp("actpve_4");
                case QuestTarget.rtpvp_total:
                    return props.GetIntProp("rtpvp_funcount");
                case QuestTarget.yacb_total:
                case QuestTarget.bj_total:
                case QuestTarget.mjdb_total:
                    return props.GetIntProp(qt.ToString());
                case QuestTarget.stages_today:
                    return today.props.GetIntProp("stage0_times") + today.props.GetIntProp("stage1_times");
                case QuestTarget.sweep_today:
                    return today.props.GetIntProp("sweep_today");
                case QuestTarget.gem_summon_today:
                case QuestTarget.friend_pvp_today:
                    return today.props.GetIntProp(qt.ToString());
                case QuestTarget.friend_pvp_total:
                    return duel_count;
                case QuestTarget.star3_hero:
                case QuestTarget.star4_hero:
                case QuestTarget.star5_hero:
                    // Same enum-offset pattern: `star3_hero` to `star5_hero` map to 3, 4 and 5.
                    return CountHeroByStar(3 + (int)qt - (int)QuestTarget.star3_hero);
                case QuestTarget.color1_equip:
                case QuestTarget.color2_equip:
                case QuestTarget.color3_equip:
                    // `color1_equip` to `color3_equip` map to thresholds 1, 2 and 3.
                    return CountEquipByColor(1 + (int)qt - (int)QuestTarget.color1_equip);
                default:
                    break;
            }
            // Unlisted targets fall through to 0.
            return 0;
        }
        #endregion QuestOpt
        public int GetStrengthMax()
        {
            // For example, level 1 gives 60 and level 30 gives 89.
            return 60 + level - 1;
        }
        public int GetSecondsToAddStrength()
        {
            // Seconds until the next point, floored at 0 once the interval has already passed.
            int retVal = add_str_time + StaticData.AddStrengthInterval - mmo.Timer.TimestampNow();
            if (retVal < 0)
                retVal = 0;
            return retVal;
        }
        public string GetStrengthTimeString()
        {
            int diffSec2 = GetSecondsToAddStrength();
            // Minutes and seconds, for example 125 gives "02:05"; minutes do not wrap at 60.
            string diffStr = ((diffSec2) / 60).ToString("D2") + ":" + (diffSec2 % 60).ToString("D2");
            return diffStr;
        }
        public int GetSkillPointMax()
        {
            return VipInfo.table[GetVipLevel()].maxSkillPoint;
        }
        public bool TestPrice(ItemData price)
        {
            // Each currency id is checked against its own balance, and 50002 also checks gold.
            // 50015 to 50017 and unknown ids return false, so such prices are never affordable
            // here.
            switch (price.itemId)
            {
                case 50001:
                    return gold >= price.count;
                case 50002:
                    return gold >= price.count;
                case 50003:
                    return gem >= price.count;
                case 50012:
                    return medal >= price.count;
                case 50013:
                    return dkp >= price.count;
                case 50014:
                    return trailMoney >= price.count;
                case 50018:
                    return wb_coin >= price.count;
                case 50015:
                case 50016:
                case 50017:
                default:
                    break;
            }
            return false;
        }
        public ErrCode TestLegionSkillLevelUp(int legionSkillType)
        {
            // The type must already be in `legionTechDic`, or the indexer throws.
            int lv = legionTechDic[legionSkillType];
            // The row id is type × 100 plus the current level, for example type 3 at level 4 gives
            // 304. A missing row is reported as the level limit.
            int legionSkillId = legionSkillType * 100 + lv;
            if (!LegionSkillInfo.table.ContainsKey(legionSkillId))
                return ErrCode.SkillLevelLimit;
            LegionSkillInfo lsif = LegionSkillInfo.table[legionSkillId];
            if (lsif.needLevel > level)
                return ErrCode.LegionLevel;
            if (lsif.costMoney > gold)
                return ErrCode.NoEnoughGold;
            if (lsif.needItemId > 0 && GetItemCount(lsif.needItemId) < lsif.needItemCount)
                return ErrCode.NeedMoreMaterial;
            return ErrCode.OK;
        }

        public bool CanUserLegionSkill(int legionSkillType, int teamidx)
        {
            if (!legionTechDic.ContainsKey(legionSkillType))
            {
                return false;
            }
            // The row for the skill in use is type × 100 plus level minus 1, for example type 2 at
            // level 3 gives 202.
            int legionSkillId = legionSkillType * 100 + legionTechDic[legionSkillType] - 1;
            if (!LegionSkillInfo.table.ContainsKey(legionSkillId))
                return false;
            LegionSkillInfo sif = LegionSkillInfo.table[legionSkillId];
            // When the row requires its heroes to fight, every listed hero must be owned and hold
            // a slot in the given team.
            if (sif.needHeroes.Count > 0 && sif.needHeroFight)
            {
                foreach (int heroId in sif.needHeroes)
                {
                    if (!roles.ContainsKey(heroId))
                    {
                        return false;
                    }
                    if (roles[heroId].pos[teamidx] == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public UserLadderShowData GetLadderShowData()
        {
            UserLadderShowData uld = new UserLadderShowData();
            uld.usd = new UserShortData();
            uld.usd.Copy(this);
            uld.winCount = ladderWin;
            uld.rank = rank;
            uld.fightScore = 0;
            // Reads the first 15 cells of the prebuilt grid, so `CalcHeroTeam` must have run; the
            // score adds `GetHeroFightScore` for each occupied cell.
            for (int i = 0; i < 15; i++)
            {
                HeroData hd = heroInTeam[StaticData.ladderDefTeamIndex, i];
                if (hd != null)
                {
                    uld.heros[i] = StaticData.ConvertHeroData(hd);
                    uld.fightScore += HeroInfo.GetHeroFightScore(hd);
                }
            }
            return uld;
        }
        public UserRobTopData GetRobShowData(int robIndex)
        {
            UserRobTopData urd = new UserRobTopData();
            urd.usd = new UserShortData();
            urd.usd.Copy(this);
            urd.robTopIndex = robIndex;
            urd.fightScore = 0;
            for (int i = 0; i < 15; i++)
            {
                // Same as the ladder view, but always reads team 3.
                HeroData hd = heroInTeam[3, i];
                if (hd != null)
                {
                    urd.heros[i] = StaticData.ConvertHeroData(hd);
                    urd.fightScore += HeroInfo.GetHeroFightScore(hd);
                }
            }
            return urd;
        }
        #region MoneyOpt
        // 计算玩家Vip等级
        public int GetVipLevel()
        {
            // VIP level is derived from lifetime charged gems, not stored directly.
            return VipInfo.GetVipLevel(props.GetIntProp("total_charge_gem"));

        }
        public VipInfo vip
        {
            get { return VipInfo.table[GetVipLevel()]; }
        }
        public bool ChargeIdDone(int chargeId)
        {
            // Each `chargeId` from 0 to 30 maps to its own bit, for example `chargeId` 3 tests the
            // value 8.
            return (this.charge_flag & (1 << chargeId)) > 0;
        }
        public void SetChargeIdDone(int chargeId)
        {
            // Goes through the `charge_flag` setter, so the new flag is stored in `props`.
            charge_flag |= (1 << chargeId);
        }
        public int GetStrengthFullSeconds()
        {
            // Full intervals still needed after the next tick, plus time to that tick. For
            // example, max 60, strength 57, interval 360 and 100 seconds to the tick give 2 × 360
            // + 100 = 820. At or above max the result is floored to 0.
            int retVal = (GetStrengthMax() - strength - 1) * StaticData.AddStrengthInterval + GetSecondsToAddStrength();
            if (retVal < 0)
                retVal = 0;
            return retVal;
        }
        public int GetBuyStrCost()
        {
            // Priced for the next purchase, hence today's count plus 1.
            return Times2Price.GetBuyStrCost(today.buy_str_times + 1);
        }
        #endregion

        #region PriceProcess
        public ItemData GetRefreshShopCost(int shopId)
        {
            ItemData p = new ItemData();
            // Each shop type pays in its own currency and is priced by today's refresh count plus
            // 1. Unlisted shops cost a flat 500 of item 50003.
            if (shopId == (int)ShopType.Normal)
            {
                p.itemId = 50003;
                p.count = Times2Price.GetRefreshShopCost(today.refresh_shop0 + 1);

            }
            else if (shopId == (int)ShopType.Fame)
            {
                p.itemId = 50012;
                p.count = Times2Price.GetRefreshRobShopCost(today.refresh_shop1 + 1);
            }
            else if (shopId == (int)ShopType.Far)
            {
                p.itemId = 50014;
                p.count = Times2Price.GetRefreshFarShopCost(today.refresh_shop2 + 1);
            }
            else if (shopId == (int)ShopType.WorldBoss)
            {
                p.itemId = 50018;
                p.count = Times2Price.GetRefreshWorldBossShopCost(today.refresh_shop4 + 1);
            }
            else
            {
                p.itemId = 50003;
                p.count = 500;
            }
            return p;
        }
        public int GetCurTalentCost()
        {
            // The first two talent uses each day are free, and later ones cost 20.
            if (today.talent_times < 2)
                return 0;
            return 20;
        }
        public string GetCurTalentCostStr()
        {
            int cost = GetCurTalentCost();
            // A cost of 0 or less is shown as the text "免费" instead of a number.
            if (cost <= 0)
                return "免费";
            else
                return cost.ToString();
        }
        public int GetRobCost()
        {
            // Refreshes 0 to 10 cost 150 each step (10 gives 1500). 11 to 15 cost (n − 10) × 1500
            // + 1500 (11 gives 3000, 15 gives 9000). After that the price stays 9000.
            if (today.rob_refresh <= 10)
            {
                return today.rob_refresh * 150;
            }
            else if (today.rob_refresh <= 15)
            {
                return (today.rob_refresh - 10) * 1500 + 1500;
            }
            return 9000;
        }
        public int GetResetStagePrice(int curTimes)
        {
            // Priced for the next reset, hence `curTimes` plus 1.
            return Times2Price.GetRefreshResetStage(curTimes + 1);
        }
        #endregion PriceProcess

        #region FormulaProcess
        public ErrCode TestFormula(int formId)
        {
            // Only direct materials are checked, with no crafting of missing parts as in
            // `CheckFormulaMaterial`; `formId` must exist in the table.
            Formula form = Formula.table[formId];
            if (gold < form.goldNeed)
            {
                return ErrCode.NoEnoughGold;
            }
            for (int i = 0; i < form.material.Count; i++)
            {
                if (GetItemCount(form.material[i].itemId) < form.material[i].count)
                {
                    return ErrCode.NeedMoreMaterial;
                }
            }
            return ErrCode.OK;
        }

        public ErrCode TestUseItem(int itemId)
        {
            if (!ItemInfo.table.ContainsKey(itemId))
            {
                return ErrCode.InvalidItem;
            }
            ItemInfo pif = ItemInfo.table[itemId];
            ItemType itemType = (ItemType)pif.itemType;
            // Pieces and soul stones need `needCount` of the item.
            if (itemType == ItemType.Piece || itemType == ItemType.SoulStone)
            {
                if (GetItemCount(itemId) < pif.needCount)
                {
                    return ErrCode.NoEnoughItem;
                }
                int cost = 0;
                // If reading `productneedGold` throws, the error is logged and the cost stays 0.
                try
                {
                    cost = pif.productneedGold;
                }
                catch (System.Exception)
                {
                    Console.WriteLine("Invalid Spec field for item {0},{1}", itemId, pif.itemName);
                }
                // Soul stones cost no gold, but they are refused when the hero they produce is
                // already owned.
                if (itemType == ItemType.SoulStone)
                    cost = 0;
                if (gold < cost)
                {
                    return ErrCode.NoEnoughGold;
                }
                if (itemType == ItemType.SoulStone)
                {
                    if (roles.ContainsKey(pif.productItemId))
                        return ErrCode.InvalidHero;
                }
            }
            else if (itemType == ItemType.ResourceBox)
            {
                if (GetItemCount(itemId) < 1)
                {
                    return ErrCode.NoEnoughItem;
                }
            }
            else if (itemType == ItemType.ItemBox)
            {
                if (GetItemCount(itemId) < 1)
                {
                    return ErrCode.NoEnoughItem;
                }
                // An item box with a positive `productItemId` also needs at least one of that
                // item.
                if (pif.productItemId > 0)
                {
                    if (GetItemCount(pif.productItemId) < 1)
                    {
                        return ErrCode.NeedMoreMaterial;
                    }
                }
            }
            else if (itemType == 0 && pif.columnInBag == 2)
            {
                return ErrCode.OK;
            }
            else
                return ErrCode.Unknown;
            return ErrCode.OK;
        }
        #endregion FormulaProcess

        #region EquipmentPart
        public int CalcLvUpAllEquipment(HeroData hdIn, Dictionary<int, int> tabNeed, Dictionary<int, int> tabCan)
        {
            // Works on a `HeroData` filled by `Copy`, so the simulated levels go to `hdTemp`.
            HeroData hdTemp = new HeroData();
            hdTemp.Copy(hdIn);
            for (int i = 0; i < hdTemp.equips.Length; i++)
            {
                if (hdTemp.equips[i].slotLv < hdTemp.level && hdTemp.equips[i].itemId > 0)
                {
                    // `tabNeed` gets, for each equipped slot, how many levels it is behind the
                    // hero. Passing in a dictionary that already holds one of those slots makes
                    // `Add` throw.
                    tabNeed.Add(i, hdTemp.level - hdTemp.equips[i].slotLv);
                }
            }
            if (tabNeed.Count <= 0)
                return 0;
            int goldOfUser = this.gold;
            while (true)
            {
                // Each pass levels the lowest slot by one. The strict comparison picks the first
                // slot on ties, which spreads gold evenly. For example, slots at 3 and 5 with hero
                // level 6 raise the first slot to 5 before the second moves.
                int minSlotLv = hdTemp.level;
                int arraySlot = -1;
                for (int i = 0; i < hdTemp.equips.Length; i++)
                {
                    if (hdTemp.equips[i].slotLv < hdTemp.level && hdTemp.equips[i].itemId > 0)
                    {
                        if (minSlotLv > hdTemp.equips[i].slotLv)
                        {
                            minSlotLv = hdTemp.equips[i].slotLv;
                            arraySlot = i;
                        }
                    }
                }
                if (arraySlot >= 0)
                {
                    int lvUpCost = hdTemp.equips[arraySlot].LevelUpCost(1);
                    // Stops at the first level gold cannot cover; `tabCan` counts affordable
                    // levels per slot.
                    if (goldOfUser >= lvUpCost)
                    {
                        goldOfUser -= lvUpCost;
                        hdTemp.equips[arraySlot].slotLv += 1;
                        if (tabCan.ContainsKey(arraySlot))
                            tabCan[arraySlot]++;
                        else tabCan.Add(arraySlot, 1);
                    }
                    else
                        break;
                }
                else
                    break;
            }
            // The return value is the total gold the simulated levels would spend.
            return this.gold - goldOfUser;
        }
        #endregion

        #region ItemPart
        public List<ItemData> EnumRubbish(out int totalSellPrice)
        {
            totalSellPrice = 0;
            List<ItemData> retVal = new List<ItemData>();
            foreach (ItemData item in items.Values)
            {
                // The returned list holds the live `ItemData` objects from `items`, not copies.
                if (ItemInfo.table[item.itemId].itemType == (int)ItemType.Rubish && item.count > 0)
                {
                    retVal.Add(item);
                    totalSellPrice = totalSellPrice + item.GetSellGold();
                }
            }
            return retVal;
        }
        public bool TestItemCanDrop(int itemId)
        {
            if (!ItemInfo.table.ContainsKey(itemId))
            {
                return false;
            }
            ItemInfo itemInfo = ItemInfo.table[itemId];
            // A `dropCD` of 0 means no cooldown, and an item with no record can drop.
            if (itemInfo.dropCD == 0)
            {
                return true;
            }
            if (!dropCD.ContainsKey(itemId))
            {
                return true;
            }
            // Drops stay blocked while the recorded value is below the item's `dropCD`.
            if (dropCD[itemId] < itemInfo.dropCD)
            {
                return false;
            }
            return true;
        }
        #endregion ItemPart
        /// <summary>
        /// Fixed write order: heroes, `cur_quest`, completed quest ids, legion tech pairs, used
        /// legion skills, guild requests, `props`, `today`, map awards, missions, common values,
        /// guild name. `Restore` must read the same order.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            int roleCount = roles.Count;
            bw.Write(roleCount);
            foreach (HeroData hd in roles.Values)
            {
                hd.Pack(bw);
            }
            bw.Write(cur_quest);
            roleCount = questDone.Count;
            bw.Write(roleCount);
            // Only quest ids are written; completion times are not saved.
            foreach (int qd in questDone.Keys)
            {
                bw.Write(qd);
            }
            bw.Write(legionTechDic.Count);
            foreach (KeyValuePair<int, int> kv in legionTechDic)
            {
                bw.Write(kv.Key);
                bw.Write(kv.Value);
            }
            // 军团技能
            for (int i = 0; i < legionSkillUsed.Length; i++)
            {
                bw.Write(legionSkillUsed[i]);
            }

            // 申请军团
            bw.Write(guildInRequest.Count);
            foreach (int gId in guildInRequest)
            {
                bw.Write(gId);
            }
            props.PackTo(bw);
            today.Pack(bw);
            bw.Write(mapAwardState.Count);
            foreach (MapAwardState mp in mapAwardState.Values)
            {
                mp.PackTo(bw);
            }
            bw.Write(missions.Count);
            foreach (MissionData md in missions)
            {
                md.PackTo(bw);
            }
            bw.Write(commonValues.Count);
            foreach (KeyValuePair<int, int> kv in commonValues)
            {
                bw.Write(kv.Key);
                bw.Write(kv.Value);
            }
            bw.Write(guildName);
        }
        public void Restore(BinaryReader br)
        {
            // Adds into the existing collections without clearing them, so it expects a fresh
            // instance; a duplicate key throws on `Add`.
            int roleCount = br.ReadInt32();
            for (int i = 0; i < roleCount; i++)
            {
                HeroData hd = new HeroData();
                hd.Restore(br);
                roles.Add(hd.heroId, hd);
            }
            cur_quest = br.ReadInt32();
            roleCount = br.ReadInt32();
            for (int i = 0; i < roleCount; i++)
            {
                // Restored quests get the current time as their completion time, so a daily quest
                // read back this way counts as done today in `TestQuestDone`.
                questDone.Add(br.ReadInt32(), DateTime.Now);
            }

            roleCount = br.ReadInt32();
            // 军团科技
            for (int i = 0; i < roleCount; i++)
            {
                int legionType = br.ReadInt32();
                int legionVal = br.ReadInt32();
                legionTechDic.Add(legionType, legionVal);
            }

            for (int i = 0; i < legionSkillUsed.Length; i++)
            {
                legionSkillUsed[i] = br.ReadInt32();
            }

            // 申请军团
            int reqCount = br.ReadInt32();
            for (int i = 0; i < reqCount; i++)
            {
                guildInRequest.Add(br.ReadInt32());
            }

            props.RestoreFrom(br);
            today.Restore(br);

            int mapAwardCount = br.ReadInt32();
            for (int i = 0; i < mapAwardCount; i++)
            {
                MapAwardState mas = new MapAwardState();
                mas.RestoreFrom(br);
                mapAwardState.Add(mas.mapId, mas);
            }
            // 当前任务情况
            int missionCount = br.ReadInt32();
            for (int i = 0; i < missionCount; i++)
            {
                MissionData md = new MissionData();
                md.RestoreFrom(br);
                missions.Add(md);
            }
            // 玩家额外属性
            int commValCount = br.ReadInt32();
            for (int i = 0; i < commValCount; i++)
            {
                int commType = br.ReadInt32();
                int commVal = br.ReadInt32();
                commonValues.Add(commType, commVal);
            }
            guildName = br.ReadString();
        }

        public void CreateRTPvPHeroes(List<int> freeIds)
        {
            // Heroes from the free list are built at 5 stars first. Owned heroes not on that list
            // are added at their own star, so a free hero takes precedence over the owned one.
            tempHeroes.Clear();
            foreach (int hid in freeIds)
            {
                HeroData hd = HeroData.CreateAllMaxHero(hid, 5);
                // A repeated id in `freeIds` makes `Add` throw.
                tempHeroes.Add(hd.heroId, hd);
            }
            foreach (HeroData hd in roles.Values)
            {
                if (!tempHeroes.ContainsKey(hd.heroId))
                {
                    HeroData hd2 = HeroData.CreateAllMaxHero(hd.heroId, hd.star);
                    tempHeroes.Add(hd2.heroId, hd2);
                }
            }
        }
        public void SwapTempHero()
        {
            // Only references are exchanged, so calling twice restores the original `roles`.
            // `heroInTeam` is not rebuilt here.
            Dictionary<int, HeroData> tmp = roles;
            roles = tempHeroes;
            tempHeroes = tmp;
        }

        /// <summary>
        /// 检查某个功能是否已经解锁，解锁所需等级在常量表内
        /// 0 表示已解锁， 1 未解锁
        /// </summary>
        public int CheckFunctionStage(string funcStr)
        {
            // Returns 0 when the player's level reaches the constant for `funcStr`, and 1
            // otherwise.
            int unlockLevel = StaticData.GetConstVal(funcStr);
            if (level >= unlockLevel)
            {
                return 0;
            }
            return 1;
        }

        public void CalAllHeroFightScore()
        {
            int total = 0;
            foreach (var hero in roles)
            {
                total += hero.Value.power;
            }
            // Stores the sum of every hero's `power` through the setter into `props`.
            total_fightscore = total;
        }
        public static bool IsRobotSerial(int _serial)
        {
            // Serials below 1000000 count as robots.
            return _serial < 1000000;
        }
    }
}

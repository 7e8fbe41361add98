/*
 * Per-day counters for one user, each kept as a named property in a PropMgr aimed at the
 * user_today table with user_serial and day as key fields. Every property reads through GetIntProp
 * or GetStrProp and writes through SetProp, so props is the only storage. Pack and Restore hand
 * the whole property set to PropMgr. Two helpers keep small lists inside properties: three orz
 * target slots, and per-shop guild purchase counts encoded as one string.
 */
using System.Collections.Generic;
using System.IO;
using mmo;

namespace FenvaLia
{
    public class TodayData
    {
        public PropMgr props = new PropMgr();

        /// <summary>
        /// Sets day to the current game day first, so a new record starts on the day it is built;
        /// the table name and key fields tell PropMgr which row this record is.
        /// </summary>
        public TodayData()
        {
            day = Timer.GameNowDay();

            props.tableName = "user_today";
            props.keyFields.Add("user_serial");
            props.keyFields.Add("day");
        }

        #region property

        /// <summary>
        /// Each property below maps to the PropMgr entry of the same name; that string is the
        /// storage key, so changing it changes which value is read and stored.
        /// </summary>
        public int day
        {
            get { return props.GetIntProp("day"); }
            set { props.SetProp("day", value, ""); }
        } // 记录时间
        public int buy_str_times
        {
            get { return props.GetIntProp("buy_str_times"); }
            set { props.SetProp("buy_str_times", value, ""); }
        }  
        public int send_str_times
        {
            get { return props.GetIntProp("send_str_times"); }
            set { props.SetProp("send_str_times", value, ""); }
        }
          
        public int recv_str_times
        {
            get { return props.GetIntProp("recv_str_times"); }
            set { props.SetProp("recv_str_times", value, ""); }
        }
         
        public int check_in_times
        {
            get { return props.GetIntProp("check_in_times"); }
            set { props.SetProp("check_in_times", value, ""); }
        }
           
        public int rob_refresh
        {
            get { return props.GetIntProp("rob_refresh"); }
            set { props.SetProp("rob_refresh", value, ""); }
        } // 押镖刷新
         
        public int challenge_times
        {
            get { return props.GetIntProp("challenge_times"); }
            set { props.SetProp("challenge_times", value, ""); }
        }// 竞技场剩余挑战次数
         
        public int challenge_buy
        {
            get { return props.GetIntProp("challenge_buy"); }
            set { props.SetProp("challenge_buy", value, ""); }
        } // 当日已购买次数
         
        public int challenge_cooldown
        {
            get { return props.GetIntProp("challenge_cooldown"); }
            set { props.SetProp("challenge_cooldown", value, ""); }
        }// 挑战剩余冷却时间 s
         
        public int rob_times
        {
            get { return props.GetIntProp("rob_times"); }
            set { props.SetProp("rob_times", value, ""); }
        }// 押镖剩余次数
         
        public int rob_buy
        {
            get { return props.GetIntProp("rob_buy"); }
            set { props.SetProp("rob_buy", value, ""); }
        } // 当日已购买次数
         
        public int rob_cooldown
        {
            get { return props.GetIntProp("rob_cooldown"); }
            set { props.SetProp("rob_cooldown", value, ""); }
        }// 押镖剩余冷却时间 s
         
        /// <summary>
        /// Refresh counts are kept per shop index, each under its own key.
        /// </summary>
        public int refresh_shop0
        {
            get { return props.GetIntProp("refresh_shop0"); }
            set { props.SetProp("refresh_shop0", value, ""); }
        }// 商店刷新次数
         
        public int refresh_shop1
        {
            get { return props.GetIntProp("refresh_shop1"); }
            set { props.SetProp("refresh_shop1", value, ""); }
        }

        public int refresh_shop2
        {
            get { return props.GetIntProp("refresh_shop2"); }
            set { props.SetProp("refresh_shop2", value, ""); }
        }

        public int refresh_shop4
        {
            get { return props.GetIntProp("refresh_shop4"); }
            set { props.SetProp("refresh_shop4", value, ""); }
        }
         
        public int stage_clear
        {
            get { return props.GetIntProp("stage_clear"); }
            set { props.SetProp("stage_clear", value, ""); }
        }// 扫荡关卡
         
        public int talent_times
        {
            get { return props.GetIntProp("talent_times"); }
            set { props.SetProp("talent_times", value, ""); }
        }// 当日已洗（普通）次数
         
        public int buy_gold_times
        {
            get { return props.GetIntProp("buy_gold_times"); }
            set { props.SetProp("buy_gold_times", value, ""); }
        }// 当日已付费购买次数
         
        public int far_times
        {
            get { return props.GetIntProp("far_times"); }
            set { props.SetProp("far_times", value, ""); }
        }// 天空战当日剩余次数
         
        public int orz_times
        {
            get { return props.GetIntProp("orz_times"); }
            set { props.SetProp("orz_times", value, ""); }
        }// orz的次数

        
        /// <summary>
        /// Valid only when none of orz0, orz1, orz2 holds the serial. AddOrzTarget treats 0 as an
        /// empty slot, so a serial of 0 matches any empty slot and is rejected.
        /// </summary>
        public bool orzTargetValid(int targetSerial)
        {
            for (int rep = 0; rep < 3; ++rep)
            {
                if (props.GetIntProp("orz"+rep.ToString()) == targetSerial) return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the serial into the first of orz0..orz2 that holds 0. With all three filled the
        /// call does nothing, and it does no duplicate check unless the caller uses orzTargetValid
        /// first.
        /// </summary>
        public void AddOrzTarget(int targetSerial)
        {
            for (int rep=0; rep < 3; ++rep)
            {
                if (props.GetIntProp("orz" + rep.ToString()) == 0)
                {
                    props.SetProp("orz" + rep.ToString(), targetSerial, "");
                    break;
                }
            }
        }

        public int stage0_times
        {
            get { return props.GetIntProp("stage0_times"); }
            set { props.SetProp("stage0_times", value, ""); }
        } // 当日已购买次数
         
        public int stage1_times
        {
            get { return props.GetIntProp("stage1_times"); }
            set { props.SetProp("stage1_times", value, ""); }
        } // 当日已购买次数

        public int charge_gem
        {
            get { return props.GetIntProp("charge_gem"); }
            set { props.SetProp("charge_gem", value, ""); }
        } // 当日充值钻石数
        public int charge_times
        {
            get { return props.GetIntProp("charge_times"); }
            set { props.SetProp("charge_times", value, ""); }
        } // 当日充值次数
        public int use_gem
        {
            get { return props.GetIntProp("use_gem"); }
            set { props.SetProp("use_gem", value, ""); }
        } // 当日用于充值的钻石数

        public int rob_win
        {
            get { return props.GetIntProp("rob_win"); }
            set { props.SetProp("rob_win", value, ""); }
        }

        public int far_waves
        {
            get { return props.GetIntProp("far_waves"); }
            set { props.SetProp("far_waves", value, ""); }
        }

        public int free_gold_summon
        {
            get { return props.GetIntProp("free_gold_summon"); }
            set { props.SetProp("free_gold_summon", value, ""); }
        }//天空战免费战灵召唤次数

        public int curguildliveness
        {
            get { return props.GetIntProp("curguildliveness"); }
            set { props.SetProp("curguildliveness", value, ""); }
        }//当前家族获得活跃度
        public int todayliveness
        {
            get { return props.GetIntProp("todayliveness"); }
            set { props.SetProp("todayliveness", value, ""); }
        }//每日活跃度

        public int buyskillpoint_times
        {
            get { return props.GetIntProp("buyskillpoint_times"); }
            set { props.SetProp("buyskillpoint_times", value, ""); }
        }//购买技能点次数

        public int online_time
        {
            get { return props.GetIntProp("online_time"); }
            set { props.SetProp("online_time", value, ""); }
        }//在线时长，记录到服务器重启前最后状态下的在线时长

        public int treasure_disc
        {
            get { return props.GetIntProp("treasure_disc"); }
            set { props.SetProp("treasure_disc", value, ""); }
        }//品质分母，用于寻宝是否获得道具（分子是1～100的随机数）
        public int treasure_count
        {
            get { return props.GetIntProp("treasure_count"); }
            set { props.SetProp("treasure_count", value, ""); }
        }//寻宝次数，10次取出一个道具

        #endregion

        /// <summary>
        /// Serializes only the PropMgr contents; day and every counter travel inside it.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            props.PackTo(bw);
        }

        /// <summary>
        /// Replaces all counters, day included, with the stored values.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            props.RestoreFrom(br);
        }

        #region 家族商店购买

        /// <summary>
        /// Counts for one shop type live in property guild_buy&lt;shopType&gt; as a string that
        /// CommonFunction.String2List turns into a list; a slot past its end reads as 0.
        /// </summary>
        public int GetGuildShopBuyTimes(int shopType, int slot)
        {
            List<int> list = CommonFunction.String2List(props.GetStrProp("guild_buy" + shopType.ToString()));
            if (list.Count > slot)
                return list[slot];
            return 0;
        }
        /// <summary>
        /// Pads the list with zeros up to slot, sets that entry and writes the whole list back as a
        /// string: stored [2] with slot 3 becomes [2, 0, 0, times].
        /// </summary>
        public void SetGuildShopBuyTimes(int shopType, int slot, int times)
        {
            List<int> list = CommonFunction.String2List(props.GetStrProp("guild_buy" + shopType.ToString()));
            for (int i = list.Count; i <= slot; ++i) list.Add(0);
            list[slot] = times;
            props.SetProp("guild_buy" + shopType.ToString(), CommonFunction.List2String(list), "");
        }

        #endregion
    }
}

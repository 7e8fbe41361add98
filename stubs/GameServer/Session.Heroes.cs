// Stand-in for the game server: summon and soul box, heroes and teams, items and the home box, quests and missions, login reward and check-in (see Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using mmo;
using FenvaLia;

namespace GameServer
{
    public partial class Session
    {
        int nextMissionSerial = 1;

        partial void InitHeroes()
        {
            conn.AddPacketHandler((int)PIDC2S.RequestSummon, OnSummon);
            requests[(int)ReqId.OpenSoulBox] = OnOpenSoulBox;
            conn.AddPacketHandler((int)PIDC2S.SetHeroPos, pk => { Packet3Int p = (Packet3Int)pk; MoveHero(p.num1, p.num2, p.num3); return 0; });
            conn.AddPacketHandler((int)PIDC2S.SetLeader, OnSetLeader);
            // Expanding the hero limit is bought: answered unpaid.
            conn.AddPacketHandler((int)PIDC2S.ExpandHeroLimit, pk => Deny(ErrCode.NoEnoughGem));
            conn.AddPacketHandler((int)PIDC2S.ColorUpHero, OnColorUpHero);
            conn.AddPacketHandler((int)PIDC2S.StarUpHero, OnStarUpHero);
            conn.AddPacketHandler((int)PIDC2S.SkillUpHero, OnSkillUpHero);
            conn.AddPacketHandler((int)PIDC2S.HeroDismiss, pk => { int id = ((PacketSimple)pk).num; if (ud.roles.Remove(id)) SendSimple((int)PIDS2C.RemoveHero, id); return 0; });
            requests[(int)ReqId.SetHeroEquipment] = OnSetHeroEquipment;
            conn.AddPacketHandler((int)PIDC2S.StarUpEquipment, OnStarUpEquipment);
            conn.AddPacketHandler((int)PIDC2S.OpenHomeRandBox, OnOpenHomeRandBox);
            conn.AddPacketHandler((int)PIDC2S.GetQuestReward, OnGetQuestReward);
            // Runs after Session's own GetMissionData handler, which sends the missions held.
            conn.AddPacketHandler((int)PIDC2S.GetMissionData, pk => { while (ud.missions.Count < VipInfo.table[ud.GetVipLevel()].missionSlot) NewMission(); return 0; });
            conn.AddPacketHandler((int)PIDC2S.AcceptMission, OnAcceptMission);
            conn.AddPacketHandler((int)PIDC2S.GetTotalLoginReward, OnGetLoginReward);
            conn.AddPacketHandler((int)PIDC2S.CheckIn, OnCheckIn);
        }

        int Deny(ErrCode code)
        {
            SendResult((int)ProtocolId.ErrorResult, (int)code, code.ToString());
            return 0;
        }

        int SendHero(PIDS2C id, HeroData hd)
        {
            PacketHeroData p = Create<PacketHeroData>((int)id);
            p.heroData = hd;
            Send(p);
            return 0;
        }

        /// Gives an item: gold and gem are properties (as UserData.GetItemCount counts them), any
        /// other item goes to the bag and the client is told what was added.
        void Award(int itemId, int count)
        {
            if (itemId == 50001 || itemId == 50003)
            {
                string prop = itemId == 50001 ? "gold" : "gem";
                SetProp(ud.props, prop, ud.props.GetIntProp(prop) + count, "award");
                return;
            }
            ud.AddItem(itemId, count);
            PacketItemData p = Create<PacketItemData>((int)PIDS2C.AddItem);
            p.item = new ItemData { itemId = itemId, count = count };
            Send(p);
        }

        /// Gives the items and sends their list under that id.
        void AwardList(PIDS2C id, List<ItemData> items)
        {
            foreach (ItemData it in items) Award(it.itemId, it.count);
            PacketItemList p = Create<PacketItemList>((int)id);
            p.items = items;
            Send(p);
        }

        /// Takes items from the bag and tells the client the amount left.
        void Spend(int itemId, int count)
        {
            PacketItemData p = Create<PacketItemData>((int)PIDS2C.ItemData);
            p.item = ud.AddItem(itemId, -count);
            Send(p);
        }

        /// One draw from the box pool of that mode per count: a hero not owned yet joins the player,
        /// a hero owned already comes as its soul stone, anything else goes to the bag.
        int OnSummon(Packet pk)
        {
            Packet2Int req = (Packet2Int)pk;
            PacketSummonResult res = Create<PacketSummonResult>((int)PIDS2C.SummonResult);
            res.summonType = req.num1;
            res.heroList = new List<BoxItemInfo>();
            for (int i = 0; i < req.num2; i++)
            {
                BoxItemInfo box = BoxPoolInfo.instances[req.num1].GetRandomBox(ud.GetVipLevel());
                res.heroList.Add(box);
                if (box.IsHero() && !ud.roles.ContainsKey(box.heroId))
                {
                    HeroData hd = HeroData.CreateHero(box.heroId, 0, box.star, box.level);
                    hd.user_serial = ud.serial;
                    SendHero(PIDS2C.AddHero, ud.AddHero(hd));
                }
                else
                    Award(box.IsHero() ? HeroInfo.table[box.heroId].soulStoneId : box.heroId, box.count);
            }
            // The legion skills that the new heroes unlock.
            if (LegionSkill.ActiveLegionSkill(ud).Count > 0)
            {
                PacketLegionSkillList ls = Create<PacketLegionSkillList>((int)PIDS2C.LegionSkillList);
                ls.legionTech = ud.legionTechDic;
                ls.legionSkillUsed = ud.legionSkillUsed;
                Send(ls);
            }
            Send(res);
            return 0;
        }

        /// The soul box of the day (the newest row of the table not after today): its heroes, then
        /// one draw of its soul stones and of the soul box items, given to the player.
        void OnOpenSoulBox(SimpleRequest sr)
        {
            DateTime day = SoulBoxInfo.soulstoneOfDay.Keys.Where(d => d <= DateTime.Today).DefaultIfEmpty().Max();
            PacketIntList info = Create<PacketIntList>((int)PIDS2C.SoulBoxInfo);
            if (SoulBoxInfo.soulstoneOfDay.ContainsKey(day)) info.listInt = SoulBoxInfo.soulstoneOfDay[day].Skip(1).ToList();
            Send(info);
            List<ItemData> items = SoulBoxItemInfo.GetRandResult();
            ItemData soul = SoulBoxInfo.GetRandomSoul(day);
            if (soul != null) items.Insert(0, soul);
            AwardList(PIDS2C.SoulBoxRes, items);
        }

        /// Puts the hero at that position of the team as UserData does (the hero there takes the
        /// mover's old place) and sends both heroes.
        void MoveHero(int heroId, int teamIdx, int pos)
        {
            HeroData other = pos > 0 ? ud.FindHeroByPos(teamIdx, pos) : null;
            ud.SetHeroPos(heroId, teamIdx, pos);
            SendHero(PIDS2C.HeroChanged, ud.roles[heroId]);
            if (other != null && other.heroId != heroId) SendHero(PIDS2C.HeroChanged, other);
        }

        /// UserData keeps no leader: the stand-in puts the leader first in its row of that team.
        int OnSetLeader(Packet pk)
        {
            Packet2Int p = (Packet2Int)pk;
            MoveHero(p.num1, p.num2, ud.GetSubTeamPosIndexStart(HeroInfo.table[p.num1].fightPosIndex));
            return 0;
        }

        int OnColorUpHero(Packet pk)
        {
            HeroData hd = ud.roles[((PacketSimple)pk).num];
            List<ItemData> need = new List<ItemData>();
            ErrCode err = ud.TestHeroColorUp(hd, need);
            if (err != ErrCode.OK) return Deny(err);
            foreach (ItemData it in need) Spend(it.itemId, it.count);
            hd.quality++;
            return SendHero(PIDS2C.HeroChanged, hd);
        }

        int OnStarUpHero(Packet pk)
        {
            HeroData hd = ud.roles[((PacketSimple)pk).num];
            ErrCode err = ud.TestHeroStarUp(hd);
            if (err != ErrCode.OK) return Deny(err);
            Spend(hd.info.soulStoneId, HeroInfo.StarUpNeedStone[hd.star]);
            hd.star++;
            return SendHero(PIDS2C.HeroChanged, hd);
        }

        /// Packet3Int: hero, levels, skill index, in the order of UserData.TestHeroSkillUp; the skill
        /// rises no higher than the hero, paid in skill points and gold.
        int OnSkillUpHero(Packet pk)
        {
            Packet3Int p = (Packet3Int)pk;
            HeroData hd = ud.roles[p.num1];
            ErrCode err = ud.TestHeroSkillUp(hd, p.num2, p.num3);
            if (err != ErrCode.OK) return Deny(err);
            int levels = Math.Min(p.num2, hd.level - hd.skillLevel[p.num3]), gold = 0, cost;
            for (int i = 0; i < levels; i++, gold += cost)
                SkillLevelUpCostInfo.GetLevelUpCost(hd.skillLevel[p.num3] + i, out cost);
            hd.skillLevel[p.num3] += levels;
            SetProp(ud.props, "skillpoint", ud.skillpoint - levels, "skill up");
            SetProp(ud.props, "gold", ud.gold - gold, "skill up");
            return SendHero(PIDS2C.HeroChanged, hd);
        }

        /// SetHeroEquipment (hero, slot): the slot's next item, taken from the bag, as
        /// HeroData.TestEquipment allows.
        void OnSetHeroEquipment(SimpleRequest sr)
        {
            HeroData hd = ud.roles[sr.requestParam];
            int itemId = hd.GetNextEquipmentId(sr.requestParamEx);
            ErrCode err = ud.GetItemCount(itemId) > 0 ? hd.TestEquipment(itemId) : ErrCode.NoEnoughItem;
            if (err != ErrCode.OK) { Deny(err); return; }
            Spend(itemId, 1);
            hd.equips[sr.requestParamEx].itemId = itemId;
            SendHero(PIDS2C.HeroChanged, hd);
        }

        /// One star material (StaticData.starUpMatItemId) from the bag gives its star exp to the
        /// equipment of that slot.
        int OnStarUpEquipment(Packet pk)
        {
            PacketStarUpEquipment p = (PacketStarUpEquipment)pk;
            HeroData hd = ud.roles[p.heroId];
            int mat = Array.IndexOf(StaticData.starUpMatItemId, p.useMatItem);
            if (hd.equips[p.slot].itemId == 0 || mat < 0 || ud.GetItemCount(p.useMatItem) < 1) return Deny(ErrCode.InvalidMaterial);
            Spend(p.useMatItem, 1);
            hd.equips[p.slot].starExp += StaticData.starUpMatItemExp[mat];
            return SendHero(PIDS2C.HeroChanged, hd);
        }

        /// The home box: a box of the bag (an item with drop rates) opened.
        int OnOpenHomeRandBox(Packet pk)
        {
            ItemData box = ud.items.Values.FirstOrDefault(it => it.count > 0 && ItemInfo.table[it.itemId].boxRate != null);
            if (box == null) return Deny(ErrCode.NoEnoughItem);
            Spend(box.itemId, 1);
            AwardList(PIDS2C.BoxResult, ItemInfo.table[box.itemId].boxRate.GetRandResult());
            return 0;
        }

        /// A quest's reward, when UserData finds the quest visible, finished and not done yet (a main
        /// quest also next in line); a main quest becomes the player's current one.
        int OnGetQuestReward(Packet pk)
        {
            int questId = ((PacketSimple)pk).num;
            QuestInfo qi;
            if (!QuestInfo.table.TryGetValue(questId, out qi) || ud.TestQuestDone(questId) || !ud.QuestVisible(qi) || !ud.TestQuestFinished(qi)
                || (qi.questType == 3 && ud.GetNextMainQuest() != questId))
                return Deny(ErrCode.InvalidQuestState);
            ud.questDone[questId] = DateTime.Now;
            foreach (ItemData it in new[] { qi.awardItem, qi.awardItem1 })
                if (it.itemId > 0) Award(it.itemId, it.count);
            SendSimple((int)PIDS2C.QuestDone, questId);
            if (qi.questType == 3)
            {
                ud.cur_quest = questId;
                SendSimple((int)PIDS2C.MainQuestChange, questId);
            }
            return 0;
        }

        /// A mission of MissionInfo.GetRandMission offered to the player.
        void NewMission()
        {
            MissionData md = new MissionData { missionSerial = nextMissionSerial++, missionId = MissionInfo.GetRandMission(ud.level) };
            ud.missions.Add(md);
            PacketMission p = Create<PacketMission>((int)PIDS2C.NewMission);
            p.md = md;
            Send(p);
        }

        /// A mission held sets out with the player's heroes asked for. The stand-in keeps no clock,
        /// so it ends at once: its awards, its result, and a new mission in its place.
        int OnAcceptMission(Packet pk)
        {
            MissionData req = ((PacketMission)pk).md;
            MissionData md = ud.missions.Find(m => m.missionSerial == req.missionSerial);
            if (md == null || md.state != 0 || req.heroId.Any(h => h > 0 && !ud.roles.ContainsKey(h))) return Deny(ErrCode.InvalidReq);
            md.heroId = req.heroId;
            md.state = 1;
            md.startTime = DateTime.Now;
            md.CalcRate(ud);
            PacketMission p = Create<PacketMission>((int)PIDS2C.Mission);
            p.md = md;
            Send(p);
            Award(md.info.awardBase.itemId, md.info.awardBase.count);
            Award(md.info.awardComplete.itemId, md.info.awardComplete.count);
            ud.RemoveMission(md.missionSerial);
            Send2Int((int)PIDS2C.MissionResult, md.missionSerial, 1);
            NewMission();
            return 0;
        }

        /// The next total-login reward, when UserData.TestTotalLoginRewardState allows it.
        int OnGetLoginReward(Packet pk)
        {
            int days = ud.total_login_reward + 1;
            LoginRewardInfo info;
            if (ud.TestTotalLoginRewardState(days) != 1 || !LoginRewardInfo.table.TryGetValue(days, out info)) return Deny(ErrCode.NoMoreTimes);
            foreach (ItemData it in info.rewards) Award(it.itemId, it.count);
            SetProp(ud.props, "total_login_reward", days, "login reward");
            return 0;
        }

        /// A check-in: the reward of the month's next check-in day (CheckInInfo), counted in
        /// check_in_times and dated in last_check_in_date.
        int OnCheckIn(Packet pk)
        {
            int day = ud.check_in_times + 1;
            CheckInInfo info = CheckInInfo.table.Find(c => c.dayNum == day);
            if (info == null) return Deny(ErrCode.NoMoreTimes);
            Award(info.item.itemId, info.item.count);
            SetProp(ud.props, "check_in_times", day, "check in");
            SetProp(ud.props, "last_check_in_date", Timer.GameNowDay(), "check in");
            return 0;
        }
    }
}

/*
 * Network messages for entering and finishing a fight. Each class writes its fields to the
 * packet's writer bw in Pack and reads them back from br in Restore. The stream carries no field
 * names or tags, so Pack and Restore must walk the same fields in the same order with the same
 * types, and a change on one side needs the matching change on the other. Nested user, fight and
 * skill records are written and read by those types' own Pack/Restore methods.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    //----------------------- 消息 --------------------
    public class PacketPlayerData : mmo.Packet
    {
        /// <summary>
        /// Must be set before Pack. Restore always replaces it with a newly restored UserData.
        /// </summary>
        public UserData ud;
        public override void Pack()
        {
            ud.Pack(this.bw);
        }

        public override void Restore()
        {
            ud = new UserData();
            ud.Restore(this.br);
        }
    };

    public class PacketReqPVEFight: mmo.Packet
    {
        public int mapId;
        public override void Pack()
        {
            this.bw.Write(mapId);
        }

        public override void Restore()
        {
            mapId = this.br.ReadInt32();
        }
    }

    //通知进战斗
    public class PacketFightBegin : mmo.Packet
    {
        public int stageId;
        public override void Pack()
        {
            this.bw.Write(stageId);
        }

        public override void Restore()
        {
            stageId = this.br.ReadInt32();
        }
    }

    //通知战斗数据
    public class PacketFightData : mmo.Packet
    {
        /// <summary>
        /// Created with the packet so Restore can fill it in place. The WithDrop variants are used
        /// on both sides, so drop data travels together with the fight data.
        /// </summary>
        public FightData fightData = new FightData();
        public override void Pack()
        {
            fightData.PackWithDrop(this.bw);
        }

        public override void Restore()
        {
            fightData.RestoreWithDrop(this.br);
        }
    }

    public class PacketPVEDone : mmo.Packet
    {
        public List<CastLegionSkill> skillList;
        public List<CastLegionSkill> gemSkillList;
        public List<CastLegionSkill> heroSkillList;
        public bool bClientResult;
        public int nClientStars;
        /// <summary>
        /// Wire layout is three count-prefixed lists in the order skill, gem, hero, then the result
        /// flag and the star count. For example, 2 skills, no gem skills and 1 hero skill give 2,
        /// s, s, 0, 1, h, bool, int. An empty list still writes its 0 count.
        /// </summary>
        public override void Pack()
        {
            this.bw.Write(skillList.Count);
            foreach (var x in skillList)
            {
                CastLegionSkill p = x;
                p.Pack(this.bw);
            }

            this.bw.Write(gemSkillList.Count);
            foreach (var x in gemSkillList)
            {
                CastLegionSkill p = x;
                p.Pack(this.bw);
            }

            this.bw.Write(heroSkillList.Count);
            foreach (var x in heroSkillList)
            {
                CastLegionSkill p = x;
                p.Pack(this.bw);
            }
            this.bw.Write(bClientResult);
            this.bw.Write(nClientStars);
        }

        public override void Restore()
        {
            // Each list is rebuilt as a new instance, so a reused packet keeps no entries from an
            // earlier read, and a count of 0 leaves the list empty.
            skillList = new List<CastLegionSkill>();

            int i = this.br.ReadInt32();
            for (int k = 0; k < i; ++k)
            {
                CastLegionSkill p = new CastLegionSkill();
                p.Restore(this.br);
                skillList.Add(p);
            }

            gemSkillList = new List<CastLegionSkill>();
            i = this.br.ReadInt32();
            for (int k = 0; k < i; ++k)
            {
                CastLegionSkill p = new CastLegionSkill();
                p.Restore(this.br);
                gemSkillList.Add(p);
            }

            heroSkillList = new List<CastLegionSkill>();
            i = this.br.ReadInt32();
            for (int k = 0; k < i; ++k)
            {
                CastLegionSkill p = new CastLegionSkill();
                p.Restore(this.br);
                heroSkillList.Add(p);
            }
            this.bClientResult = this.br.ReadBoolean();
            this.nClientStars = this.br.ReadInt32();
        }
    }
}

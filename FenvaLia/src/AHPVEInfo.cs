/*
 * PvE and arena messages for stage progress, stage and guild-stage results, and arena fight data
 * and rewards. Each Pack writes fields to bw in a fixed order, and the matching Restore reads them
 * back from br in that order. Nested awards, stage data and hero experience are handled by their
 * own Pack/Restore. PacketArenaFight reuses the PacketFightData layout and appends its own field
 * after it.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    //----------------------- 消息 -------------------- 
    public class PacketArenaFight : PacketFightData
    {
        public int arenaType;
        public override void Pack()
        {
            // The base fight data must come first on both sides, with arenaType as the trailing
            // four bytes. Calling base after the write, or in a different order in Restore, would
            // misread the whole body.
            base.Pack();
            this.bw.Write(arenaType);
        }

        public override void Restore()
        {
            base.Restore();
            arenaType = this.br.ReadInt32();
        }
    }

    public class PacketArenaReward : mmo.Packet
    {
        public int fame;
        public int gold;
        public override void Pack()
        {
            this.bw.Write(fame);
            this.bw.Write(gold);
        }

        public override void Restore()
        {
            fame = this.br.ReadInt32();
            gold = this.br.ReadInt32();
        }
    }

    public class PacketStageData : mmo.Packet
    {
        public StageData stage;
        public override void Pack()
        {
            this.stage.Pack(this.bw);
        }

        public override void Restore()
        {
            this.stage = new StageData();
            this.stage.Restore(this.br);
        }
    }
    public class PacketStageDataList : mmo.Packet
    {
        public Dictionary<int, StageData> stages;
        public override void Pack()
        {
            // Only the values are written. The dictionary keys are not sent; Restore rebuilds them
            // from each stage's stageId.
            this.bw.Write(stages.Count);
            foreach (StageData stage in this.stages.Values)
            {
                stage.Pack(this.bw);
            }
        }

        public override void Restore()
        {
            this.stages = new Dictionary<int, StageData>();
            int count = this.br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                StageData stage = new StageData();
                stage.Restore(this.br);
                // Dictionary.Add throws ArgumentException if two restored stages share a stageId.
                this.stages.Add(stage.stageId, stage);
            }
        }
    }

    public class PacketStageComplete : mmo.Packet
    {
        public int stageId;
        public bool win;
        public int star;
        public PVEAwards award =  new PVEAwards();
        public int heroExp;
        public List<HeroLevelExp> heroExpInfo = new List<HeroLevelExp>();
        public int gemCost;
        public int gemSkillCount = 0;
        public override void Pack()
        {
            this.bw.Write(stageId);
            this.bw.Write(this.win);
            this.bw.Write(star);
            award.Pack(this.bw);
            this.bw.Write(heroExp);
            // The hero experience list is count-prefixed and sits between heroExp and gemCost.
            // Zero entries write only the count.
            bw.Write(heroExpInfo.Count);
            foreach (HeroLevelExp exp in heroExpInfo)
            {
                exp.Pack(this.bw);
            }
            this.bw.Write(this.gemCost);
            this.bw.Write(this.gemSkillCount);
        }

        public override void Restore()
        {
            stageId = this.br.ReadInt32();
            this.win = this.br.ReadBoolean();
            star = this.br.ReadInt32();
            award.Restore(this.br);
            heroExp = this.br.ReadInt32();
            // Entries are appended to the existing heroExpInfo list, which starts empty on a new
            // packet.
            int expInfoCount = this.br.ReadInt32();
            for (int i = 0; i < expInfoCount; ++i)
            {
                HeroLevelExp info = new HeroLevelExp();
                info.Restore(this.br);
                heroExpInfo.Add(info);
            }
            gemCost = this.br.ReadInt32();
            gemSkillCount = this.br.ReadInt32();

        }
    }

    public class PacketGuildStageComplete : mmo.Packet
    {
        public int winDkp;
        public int totalDamage;
        public PVEAwards award = new PVEAwards();
        public int gemCost;
        public int gemSkillCount;

        public override void Pack()
        {
            // totalDamage is written before winDkp, the reverse of the field declarations. Restore
            // reads in this same order, so the declaration order has no effect on the wire.
            this.bw.Write(totalDamage);
            this.bw.Write(winDkp);
            award.Pack(this.bw);
            this.bw.Write(this.gemCost);
            this.bw.Write(this.gemSkillCount);
        }

        public override void Restore()
        {
            totalDamage = this.br.ReadInt32();
            winDkp = this.br.ReadInt32();
            award.Restore(this.br);
            this.gemCost = this.br.ReadInt32();
            this.gemSkillCount = this.br.ReadInt32();
        }
    }
}

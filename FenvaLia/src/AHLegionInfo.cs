/*
 * Messages for legion results: one carries a single hero record, the other a summon outcome made
 * of a summon type followed by a count-prefixed list of BoxItemInfo entries. Pack and Restore must
 * keep the same field order.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    //----------------------- 消息 --------------------
    public class PacketHeroData : mmo.Packet
    {
        public HeroData heroData;
        public override void Pack()
        {
            this.heroData.Pack(this.bw);
        }

        public override void Restore()
        {
            this.heroData = new HeroData();
            this.heroData.Restore(this.br);
        }
    }        
    public class PacketSummonResult : mmo.Packet
    {
        public int summonType;
        public List<BoxItemInfo> heroList;

        public override void Pack()
        {
            this.bw.Write(this.summonType);            
            // The count goes before the items so Restore knows how many BoxItemInfo records to
            // read. An empty list writes only 0.
            this.bw.Write(this.heroList.Count);
            foreach (var id in this.heroList)
            {
                id.PackTo(this.bw);
            }
        }

        public override void Restore()
        {
            this.summonType = this.br.ReadInt32();            
            this.heroList = new List<BoxItemInfo>();
            var count = this.br.ReadInt32();
            for (int k = 0; k < count; ++k)
            {
                BoxItemInfo bi = new BoxItemInfo();
                bi.RestoreFrom(this.br);
                this.heroList.Add(bi);
            }
        }
    }
}

/*
 * Holds one hero's progress (level, quality, star, skill levels, team slots, equipment) and
 * derives everything else by looking up static tables such as HeroInfo, HeroQualityInfo, ItemInfo
 * and SkillInfo with the stored ids on each access. CreateHero and CreateAllMaxHero build
 * instances, and Copy deep-copies another hero and then recomputes its stats. Pack and Restore
 * write and read the fields as one fixed sequence, so the two must keep the same order.
 * CalcFightProperty builds prop from base stats, equipped items and property-kind skills.
 * TeamSnapshot bundles heroes with a power and talent value and round-trips them through Base64
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FenvaLia
{
    public class HeroData
    {
        public bool tempHero;

        public int user_serial;
        public int heroId;
        public int level = 1;
        public int exp;

        public int quality;
        public int star = 1;
        public int grow;
        /// <summary>
        /// One entry per TeamIdx value; a positive entry means the hero is placed in that team.
        /// Copy, Pack and Restore each handle exactly five entries.
        /// </summary>
        public int[] pos = new int[5];
        public int leaderSkillId; // 领袖技能
        public int current_passive; // 当前精通技能

        /// <summary>
        /// Read in step with info.skillId: CalcFightProperty indexes this array for every entry of
        /// info.skillId, so a hero must not have more than four skills.
        /// </summary>
        public int[] skillLevel = new int[4];
        /// <summary>
        /// Every slot is filled by the constructor, Copy and Restore, so no entry is left null; an
        /// itemId of 0 marks an empty slot.
        /// </summary>
        public EquipmentData[] equips = new EquipmentData[StaticData.maxEquipSlot];
        /// <summary>
        /// Derived value, rebuilt by CalcFightProperty (and so by Copy); Pack does not write it and
        /// Restore and CreateHero leave it at its default.
        /// </summary>
        public FightProperty prop = new FightProperty();

        public int far_state;
        public int far_mana;
        public int missionId;

        /// <summary>
        /// Linear in star from a star-1 base, e.g. baseGrow 1.5 and starGrow 0.2 at star 3 give 1.5
        /// + 0.2 * 2 = 1.9.
        /// </summary>
        public float GetCurGrow(int idx)
        {
            double val = info.propGrow[idx].starGrow * (star - 1) + info.propGrow[idx].baseGrow;

            return Convert.ToSingle(val);
        }

        /// <summary>
        /// Gives each slot its own EquipmentData instance and sets every skill level to 1.
        /// </summary>
        public HeroData()
        {
            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                equips[i] = new EquipmentData();
            }
            far_state = 10000;
            skillLevel[0] = 1;
            for (int i = 1; i < skillLevel.Length; i++)
            {
                skillLevel[i] = 1;
            }
        }

        /// <summary>
        /// Looked up on every read, so heroId must be a key of HeroInfo.table before any member
        /// that uses it is called.
        /// </summary>
        public HeroInfo info
        {
            get { return HeroInfo.table[heroId]; }
        }
        public HeroQualityInfo qInfo
        {
            get { return HeroQualityInfo.table[quality]; }
        }
        /// <summary>
        /// Row for the next quality; GetColorUpMaterial checks for the top quality before using it.
        /// </summary>
        public HeroQualityInfo qInfoNext
        {
            get { return HeroQualityInfo.table[quality + 1]; }
        }
        public int color
        {
            get { return qInfo.color; }
        }
        public int plus
        {
            get { return qInfo.plus; }
        }

        public int power
        {
            // Computed from the current state on each read, not cached.
            get { return HeroInfo.GetHeroFightScore(this); }
        }
        public int equipment_star
        {
            get
            { 
                // Adds star over all slots, empty ones included.
                int tmp = 0;
                foreach (EquipmentData ed in equips)
                {
                    tmp += ed.star;
                }
                return tmp;
            }
        }

        public bool InTeam(TeamIdx teamIdx)
        {
            return pos[(int)teamIdx] > 0;
        }

        public SkillInfo GetSkill(int index)
        {
            return SkillInfo.table[HeroInfo.table[heroId].skillId[index]];
        }

        /// <summary>
        /// Returns null for an unknown heroId; other inputs are clamped, e.g. quality -2, star 7,
        /// level 0 become 0, 5 and 1.
        /// </summary>
        public static HeroData CreateHero(int heroId, int quality, int star, int level)
        {
            if (!HeroInfo.table.ContainsKey(heroId))
                return null;
            if (quality < 0) quality = 0;
            if (quality > StaticData.maxHeroQuality) quality = StaticData.maxHeroQuality;
            if (star <= 0) star = 1;
            if (star > 5) star = 5;
            if (level <= 0) level = 1;
            if (level > LevelInfo.MaxLevel) level = LevelInfo.MaxLevel;
            // Equipment and skill levels keep the constructor defaults, and prop is not computed
            // here.
            return new HeroData
            {
                heroId = heroId,
                level = level,
                quality = quality,
                star = star,
                leaderSkillId = HeroInfo.table[heroId].leaderSkillId
            };
        }
        /// <summary>
        /// Copies progress fields from hd, but equipment is rebuilt rather than shared.
        /// </summary>
        public void Copy(HeroData hd)
        {
            this.heroId = hd.heroId;
            this.level = hd.level;
            this.exp = hd.exp;
            this.quality = hd.quality;
            this.star = hd.star;
            this.leaderSkillId = hd.leaderSkillId;
            this.current_passive = hd.current_passive;

            for (int i = 0; i < skillLevel.Length; i++)
            {
                skillLevel[i] = hd.skillLevel[i];
            }
            this.far_state = hd.far_state;
            this.far_mana = hd.far_mana;
            this.missionId = hd.missionId;

            for (int i = 0; i < 5; i++)
            {
                pos[i] = hd.pos[i];
            }

            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                // Fresh instances so this hero's slots never point at hd's objects.
                equips[i] = new EquipmentData();
                equips[i].Clone(hd.equips[i]);
            }
            
            // Runs last, once every field it reads has been copied.
            CalcFightProperty();
        }

        /// <summary>
        /// Writes Int32 fields in a fixed order, then each slot's own data; Restore reads this
        /// exact sequence and skillLevel, pos and equips lengths must match on both sides.
        /// </summary>
        public void Pack(BinaryWriter bw)
        {
            bw.Write(user_serial);
            bw.Write(heroId);
            bw.Write(level);
            bw.Write(exp);
            bw.Write(quality);
            bw.Write(star);
            bw.Write(grow);
            for (int i = 0; i < 5; i++)
            {
                bw.Write(pos[i]);
            }
            bw.Write(leaderSkillId);
            bw.Write(current_passive);

            for (int i = 0; i < skillLevel.Length; i++)
            {
                bw.Write(skillLevel[i]);
            }
            bw.Write(far_state);
            bw.Write(far_mana);
            bw.Write(missionId);

            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                equips[i].Pack(bw);
            }
        }

        /// <summary>
        /// Mirrors Pack field by field; prop is left untouched, so callers needing stats must run
        /// CalcFightProperty afterwards.
        /// </summary>
        public void Restore(BinaryReader br)
        {
            this.user_serial = br.ReadInt32();
            heroId = br.ReadInt32();
            level = br.ReadInt32();
            exp = br.ReadInt32();
            quality = br.ReadInt32();
            star = br.ReadInt32();
            grow = br.ReadInt32();
            for (int i = 0; i < 5; i++)
            {
                pos[i] = br.ReadInt32();
            }
            leaderSkillId = br.ReadInt32();
            current_passive = br.ReadInt32();

            for (int i = 0; i < skillLevel.Length; i++)
            {
                skillLevel[i] = br.ReadInt32();
            }

            far_state = br.ReadInt32();
            far_mana = br.ReadInt32();
            missionId = br.ReadInt32();

            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                equips[i] = new EquipmentData();
                equips[i].Restore(br);
            }
        }

        /// <summary>
        /// True as soon as any slot has itemId 0.
        /// </summary>
        public bool EquipmentSlotEmpty()
        {
            for (int i = 0; i < equips.Length; i++)
            {
                if (equips[i].itemId == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range slots give 0; an empty slot gives the hero's first item for it, a filled
        /// one the nextId of its current item, and 0 there ends the chain.
        /// </summary>
        public int GetNextEquipmentId(int slot)
        {
            if (slot < 0 || slot >= StaticData.maxEquipSlot)
            {
                return 0;
            }
            else
            {
                if (equips[slot].itemId == 0)
                {
                    return HeroInfo.table[heroId].initEquipmentId[slot]; //初始装备
                }
                else
                {
                    return ItemInfo.table[equips[slot].itemId].equipmentInfo.nextId;
                }
            }
        }
        
        /// <summary>
        /// Checks the level requirement before the chain, so an item both too high and out of order
        /// reports HeroLevel.
        /// </summary>
        public ErrCode TestEquipment(int itemId)
        {
            // itemId must exist in ItemInfo.table and carry equipment info.
            ItemInfo info = ItemInfo.table[itemId];
            EquipmentInfo ei = info.equipmentInfo;
            if (ei.level > this.level)
                return ErrCode.HeroLevel;
            if (info.itemId != GetNextEquipmentId(ei.slot))
                return ErrCode.InvalidEquipment;
            return ErrCode.OK;
        }
        /// <summary>
        /// Order matters: base stats first, then equipment and skills add onto them, and the
        /// main-to-sub transform runs last so it sees all contributions.
        /// </summary>
        public void CalcFightProperty()
        {
            prop = HeroInfo.GetHeroProp(this);

            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                if (equips[i].itemId != 0)
                {
                    FightProperty fp = equips[i].GetProperty();
                    prop.AddProp(fp);
                }
            }

            for (int i = 0; i < info.skillId.Length; i++)
            {
                // Skills below level 1 and ids missing from SkillInfo.table add nothing.
                if (skillLevel[i] < 1)
                    continue;
                int skillId = info.skillId[i];
                if (SkillInfo.table.ContainsKey(skillId))
                {
                    SkillInfo skill = SkillInfo.table[skillId];
                    if (skill.kind == (int)SkillKind.Property)
                    {
                        // Adds dmgRate + dmgRateGrow * level, truncated, to the property named by
                        // the first special parameter, e.g. 10 + 2.5 * 3 = 17.5 becomes 17.
                        prop.AddPropValueByID((PropertyID)skill.specailParams[0],
                            (int)(skill.dmgRate + skill.dmgRateGrow * skillLevel[i]));
                    }
                }
            }

            PropertyTransform.TransformMainToSub(HeroInfo.table[heroId].mainPropType, prop);
        }
        public FightProperty GetBaseFightProperty()
        {
            // Same base and transform as CalcFightProperty, without equipment or skills, and prop
            // is not changed.
            FightProperty basicProp = HeroInfo.GetHeroProp(this);	// 基本属性
            PropertyTransform.TransformMainToSub(HeroInfo.table[heroId].mainPropType, basicProp);
            return basicProp;
        }

        public string GetName()
        {
            return HeroInfo.table[heroId].name;
        }

        /// <summary>
        /// Returns null at the top quality; idx 0 is the soul stone, 1 and 2 are computed ids, and
        /// any other idx gives an ItemData with default fields.
        /// </summary>
        public ItemData GetColorUpMaterial(int idx)
        {
            if (quality >= HeroQualityInfo.MaxQuality)
                return null;
            ItemData item = new ItemData();
            if (idx == 0)
            {
                item.itemId = HeroInfo.table[heroId].soulStoneId;
                item.count = qInfoNext.needSoulStone;
            }
            else if (idx == 1)
            {
                int start = 50322;
                // Each class takes a block of three ids and the next color picks within it, e.g.
                // nClass 2 and color 3 give 50322 + 3 + 2 = 50327.
                item.itemId = start + (HeroInfo.table[heroId].nClass - 1) * 3;
                item.itemId += qInfoNext.color - 1;
                item.count = qInfoNext.needItem1;
            }
            else if (idx == 2)
            {
                int start = 50319;
                item.itemId = start;
                item.itemId += qInfoNext.color - 1;
                item.count = qInfoNext.needItem2;
            }
            return item;
        }

        /// <summary>
        /// True while any of level, star or quality is below its cap.
        /// </summary>
        public bool CanBeStronger()
        {
            if (level < StaticData.maxLegionLevel)
            {
                return true;
            }

            if (star < 5)
            {
                return true;
            }

            if (quality < 9)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a hero at capped quality and level with every skill at the max level.
        /// </summary>
        public static HeroData CreateAllMaxHero(int heroId, int star)
        {
            HeroData hero = CreateHero(heroId, StaticData.maxHeroQuality, star, LevelInfo.MaxLevel);
            for (int i = 0; i < hero.skillLevel.Length; i++)
            {
                hero.skillLevel[i] = LevelInfo.MaxLevel;
            }

            for (int i = 0; i < StaticData.maxEquipSlot; i++)
            {
                hero.equips[i] = new EquipmentData();
                int itemId = hero.GetNextEquipmentId(i);
                // Walks the slot's upgrade chain, applying max slot level and star exp at each
                // step, until GetNextEquipmentId returns 0, leaving the last item in the slot.
                while (itemId != 0)
                {
                    hero.equips[i].itemId = itemId;
                    hero.equips[i].slotLv = LevelInfo.MaxLevel;
                    hero.equips[i].starExp = hero.equips[i].ExpStarUpToMax();

                    itemId = hero.GetNextEquipmentId(i);
                }
            }

            hero.tempHero = true;

            return hero;
        }
    }

    public class TeamSnapshot
    {
        public List<HeroData> heroes;
        public int power;
        /// <summary>
        /// Holds the leaderSkillId passed to Snapshot.
        /// </summary>
        public int talent;

        public TeamSnapshot()
        {
            heroes = new List<HeroData>();
        }

        /// <summary>
        /// Writes the hero count, each hero, then power and talent; RestoreFrom reads the same
        /// order.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(heroes.Count);
            foreach (HeroData hero in heroes)
            {
                hero.Pack(bw);
            }
            bw.Write(power);
            bw.Write(talent);
        }
        public void RestoreFrom(BinaryReader br)
        {
            // Appends to heroes rather than replacing them, so restore into a new snapshot.
            for (int i = br.ReadInt32(), j = 0; j < i; j++)
            {
                HeroData hero = new HeroData();
                hero.Restore(br);
                heroes.Add(hero);
            }
            power = br.ReadInt32();
            talent = br.ReadInt32();
        }

        public override string ToString()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            PackTo(bw);
            // GetBuffer returns the whole internal array, which can be longer than the data, so
            // only stream.Length bytes are encoded.
            byte[] buffer = stream.GetBuffer();
            return Convert.ToBase64String(buffer, 0, (int)stream.Length);
        }

        public void FromString(string str)
        {
            byte[] buffer = Convert.FromBase64String(str);
            MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length);
            BinaryReader br = new BinaryReader(ms);
            RestoreFrom(br);
        }

        /// <summary>
        /// Takes the team list and fight score from playerData for teamIdx and keeps the leader
        /// skill id as talent.
        /// </summary>
        public void Snapshot(UserData playerData, TeamIdx teamIdx, int leaderSkillId)
        {
            heroes = playerData.GetTeam((int)teamIdx);
            power = playerData.GetFightScoreByTeamIdx((int)teamIdx);
            talent = leaderSkillId;
        }
    }
}

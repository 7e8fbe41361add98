/*
 * Replay nodes, each describing one fight step (role creation, movement, attacks, damage, buffs,
 * state changes, drops and so on), together with their binary encoding. FightNode keeps a static
 * table from numeric node id to a creator. InitNodes fills it, and CreateById or Create build a
 * node of the registered type and stamp it with the id. On the wire a node starts with the header
 * from PrepareForPack (id, then execution time); PrepareForRestore reads only the time, so the id
 * must already have been consumed before the subclass Restore reads its body, which must match its
 * Pack field for field. Several ids share one class, so nodeId, not the type, tells those nodes
 * apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using FenvaLia;

namespace FenvaLia
{
    #region "Base Class"
    public abstract class FightNode
    {
        /// <summary>
        /// Backing field so that only FightNode and its subclasses can set nodeId. The factories
        /// set it after construction.
        /// </summary>
        private int nodeIdValue = 0;
        public int nodeId { get { return nodeIdValue; } protected set { nodeIdValue = value; } }
        /// <summary>
        /// Execution time carried in the node header. It is set by Create and PrepareForRestore.
        /// </summary>
        public int execTime;
        /// <summary>
        /// Shared by all nodes and filled by InitNodes. Looking up an unregistered id throws
        /// KeyNotFoundException in both factories.
        /// </summary>
        static Dictionary<int, NodeCreator> nodeMap = new Dictionary<int, NodeCreator>();
        public static void RegisterNode(int id, NodeCreator creator)
        {
            // Uses indexer assignment, so registering an id twice replaces the earlier creator
            // without error.
            nodeMap[id] = creator;
        }

        public static FightNode CreateById(int id)
        {
            // The creator makes the instance and the id is stamped afterwards. This is how a class
            // registered under several ids knows which one it was created for.
            FightNode node = nodeMap[id].NewNode();
            node.nodeId = id;
            return node;
        }
        public static FightNode Create(int id, int exeTime)
        {
            // Same as CreateById but also sets execTime, leaving the node ready for
            // PrepareForPack.
            FightNode node = nodeMap[id].NewNode();
            node.nodeId = id;
            node.execTime = exeTime;
            return node;
        }

        public static int GetIntFromByteArray(byte[] buff, int offset, int defaultValue)
        {
            // Returns defaultValue when fewer than four bytes are available from offset. For
            // example, a 6-byte buffer with offset 3 needs 7 bytes and yields the default, while
            // offset 2 reads bytes 2 to 5.
            if (buff.Length < 4 + offset)
            {
                return defaultValue;
            }
            byte[] bytes = new byte[4];
            Array.Copy(buff, offset, bytes, 0, 4);
            // BitConverter uses the machine's byte order, so the result depends on the platform's
            // endianness.
            return BitConverter.ToInt32(bytes, 0);
        }

        public abstract void Pack(BinaryWriter bw);
        public abstract void Restore(BinaryReader br);

        internal void PrepareForPack(BinaryWriter bw)
        {
            // The header order is id then time. The reading side consumes the id itself, so
            // PrepareForRestore reads only the time.
            bw.Write(this.nodeId);
            bw.Write(this.execTime);
        }
        internal void PrepareForRestore(BinaryReader br)
        {
            this.execTime = br.ReadInt32();
        }

        /// <summary>
        /// Writes count-prefixed ints: a list of 3 values takes 4 + 3×4 = 16 bytes, and an empty
        /// list takes just the 4-byte count.
        /// </summary>
        public void PackList(BinaryWriter bw, List<int> listInt)
        {
            bw.Write(listInt.Count);
            for (int i = 0; i < listInt.Count; ++i)
            {
                bw.Write(listInt[i]);
            }
        }
        public void RestoreList(BinaryReader br, List<int> listInt)
        {
            // Appends to the caller's list without clearing it, so the caller supplies an empty
            // list.
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                listInt.Add(br.ReadInt32());
            }
        }

        public void PackVector3(BinaryWriter bw, Vector3 pos)
        {
            // Writes three 4-byte floats, x then y then z, 12 bytes in all. RestoreVector3 reads
            // them in the same order.
            bw.Write(pos.x);
            bw.Write(pos.y);
            bw.Write(pos.z);
        }
        public Vector3 RestoreVector3(BinaryReader br)
        {
            // The struct local is never constructed. Assigning all three fields before returning
            // is what makes it definitely assigned.
            Vector3 pos;
            pos.x = br.ReadSingle();
            pos.y = br.ReadSingle();
            pos.z = br.ReadSingle();
            return pos;
        }

        public static void InitNodes()
        {
            // Several ids share a class: 2 and 14 create FightNodeMove; 12 and 15 FightNodeTurn;
            // 3, 17 and 19 FightNodeAttack; 11 and 24 FightNodeState; 21 to 23 FightNodeSimple; 26
            // and 27 FightNodeSimpleInt. Only nodeId distinguishes them after creation.
            FightNode.RegisterNode(1, new TemplateNodeCreator<FightNodeCreateRole>());
            FightNode.RegisterNode(2, new TemplateNodeCreator<FightNodeMove>());
            FightNode.RegisterNode(3, new TemplateNodeCreator<FightNodeAttack>());
            FightNode.RegisterNode(5, new TemplateNodeCreator<FightNodeRemoveRole>());
            FightNode.RegisterNode(4, new TemplateNodeCreator<FightNodeDamage>());
            FightNode.RegisterNode(6, new TemplateNodeCreator<FightNodeResult>());
            FightNode.RegisterNode(7, new TemplateNodeCreator<FightNodeRelive>());
            FightNode.RegisterNode(8, new TemplateNodeCreator<FightNodeAddBuff>());
            FightNode.RegisterNode(9, new TemplateNodeCreator<FightNodeDelBuff>());
            FightNode.RegisterNode(10, new TemplateNodeCreator<FightNodeRefresh>());
            FightNode.RegisterNode(11, new TemplateNodeCreator<FightNodeState>());
            FightNode.RegisterNode(12, new TemplateNodeCreator<FightNodeTurn>());
            FightNode.RegisterNode(13, new TemplateNodeCreator<FightNodeMeet>());
            FightNode.RegisterNode(14, new TemplateNodeCreator<FightNodeMove>());
            FightNode.RegisterNode(15, new TemplateNodeCreator<FightNodeTurn>());
            FightNode.RegisterNode(16, new TemplateNodeCreator<FightNodeAttackEnd>());
            FightNode.RegisterNode(17, new TemplateNodeCreator<FightNodeAttack>());
            FightNode.RegisterNode(18, new TemplateNodeCreator<FightNodeDrop>());
            FightNode.RegisterNode(19, new TemplateNodeCreator<FightNodeAttack>());
            FightNode.RegisterNode(20, new TemplateNodeCreator<FightNodeMonsterTalk>());
            FightNode.RegisterNode(21, new TemplateNodeCreator<FightNodeSimple>());
            FightNode.RegisterNode(22, new TemplateNodeCreator<FightNodeSimple>());
            FightNode.RegisterNode(23, new TemplateNodeCreator<FightNodeSimple>());
            FightNode.RegisterNode(24, new TemplateNodeCreator<FightNodeState>());
            FightNode.RegisterNode(25, new TemplateNodeCreator<FightNodeGemSkill>());
            FightNode.RegisterNode(26, new TemplateNodeCreator<FightNodeSimpleInt>());
            FightNode.RegisterNode(27, new TemplateNodeCreator<FightNodeSimpleInt>());
        }
    }
    #endregion


    public class FightNodeCreateRole : FightNode
    {
        public int roleId;
        public int roleType;
        public Vector3 initPos;
        public int hp;
        public int mp;
        public int maxHp;
        public int maxMp;
        public int speed;
        public bool bIsLeader;
        public bool bIsHero;
        public int dir;
        public int iniActTime;
        public int ownerSerial;
        public bool bIsAttacker;
        public int hurtHp;

        /// <summary>
        /// The body is 59 bytes after the header: eleven 4-byte ints, the 12-byte position and
        /// three 1-byte bools, in exactly the order Restore reads them.
        /// </summary>
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.roleId);
            bw.Write(this.roleType);
            this.PackVector3(bw, this.initPos);
            bw.Write(this.hp);
            bw.Write(this.mp);
            bw.Write(this.maxHp);
            bw.Write(this.maxMp);
            bw.Write(this.speed);
            bw.Write(this.bIsLeader);
            bw.Write(this.bIsHero);
            bw.Write(this.dir);
            bw.Write(this.iniActTime);
            bw.Write(this.ownerSerial);
            bw.Write(this.bIsAttacker);
            bw.Write(this.hurtHp);
        }
        public override void Restore(BinaryReader br)
        {
            this.roleId = br.ReadInt32();
            this.roleType = br.ReadInt32();
            this.initPos = this.RestoreVector3(br);
            this.hp = br.ReadInt32();
            this.mp = br.ReadInt32();
            this.maxHp = br.ReadInt32();
            this.maxMp = br.ReadInt32();
            this.speed = br.ReadInt32();
            this.bIsLeader = br.ReadBoolean();
            this.bIsHero = br.ReadBoolean();
            this.dir = br.ReadInt32();
            this.iniActTime = br.ReadInt32();

            // ownerSerial, bIsAttacker and hurtHp come last in the body. A field added here must
            // go at the same position in Pack.
            this.ownerSerial = br.ReadInt32();
            this.bIsAttacker = br.ReadBoolean();
            this.hurtHp = br.ReadInt32();
        }
    }

    public class FightNodeRemoveRole : FightNode
    {
        public int roleId;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.roleId);
        }
        public override void Restore(BinaryReader br)
        {
            this.roleId = br.ReadInt32();
        }
    }


    public class FightNodeMove : FightNode
    {
        public int roleId;
        public Vector3 targetPos;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.roleId);
            this.PackVector3(bw, this.targetPos);
        }
        public override void Restore(BinaryReader br)
        {
            this.roleId = br.ReadInt32();
            this.targetPos = this.RestoreVector3(br);
        }
    }

    public class FightNodeAttack : FightNode
    {
        public int runtimeId;
        public int skillId;
        public List<int> targetList = new List<int>();
        public Vector3 attackPos;
        public Vector3 targetPos;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.skillId);
            // Targets are count-prefixed ints placed between skillId and the two positions. With 2
            // targets the body is 4 + 4 + 4 + 8 + 12 + 12 = 44 bytes.
            bw.Write(this.targetList.Count);
            foreach (int tgtId in this.targetList)
            {
                bw.Write(tgtId);
            }
            this.PackVector3(bw, this.attackPos);
            this.PackVector3(bw, this.targetPos);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.skillId = br.ReadInt32();

            // Adds to targetList rather than replacing it. A newly created node starts with an
            // empty list.
            int tgtCount = br.ReadInt32();
            for (int i = 0; i < tgtCount; ++i)
            {
                this.targetList.Add(br.ReadInt32());
            }
            this.attackPos = this.RestoreVector3(br);
            this.targetPos = this.RestoreVector3(br);
        }
    }

    public class FightNodeAttackEnd : FightNode
    {
        public int runtimeId;
        public int skillId;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.skillId);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.skillId = br.ReadInt32();
        }
    }

    public class FightNodeDamage : FightNode
    {
        /// <summary>
        /// One entry per affected entity. Each entry packs to 19 bytes: three 4-byte ints and seven
        /// 1-byte bools.
        /// </summary>
        public struct dmgpack
        {
            public int runtimeId;
            public bool bMiss;
            public bool bCritical;
            public bool bIsHeal;
            public int dmgValue;
            public int newHp;
            public bool bAbsorb;
            public bool bImmune;
            public bool bMagic;
            public bool bResist;
        };
        public int skillId;
        public int atkruntimeId;
        public List<dmgpack> dmgList = new List<dmgpack>();
        public int buffId;
        public override void Pack(BinaryWriter bw)
        {
            // Wire order is skillId, buffId, atkruntimeId, which differs from the field
            // declarations, and Restore follows this order. A node with 3 entries has a body of 16
            // + 3×19 = 73 bytes.
            bw.Write(this.skillId);
            bw.Write(this.buffId);
            bw.Write(this.atkruntimeId);
            bw.Write(this.dmgList.Count);
            foreach (dmgpack pack in this.dmgList)
            {
                bw.Write(pack.runtimeId);
                bw.Write(pack.bMiss);
                bw.Write(pack.bCritical);
                bw.Write(pack.bIsHeal);
                bw.Write(pack.dmgValue);
                bw.Write(pack.newHp);
                bw.Write(pack.bAbsorb);
                bw.Write(pack.bImmune);
                bw.Write(pack.bMagic);
                bw.Write(pack.bResist);
            }
        }
        public override void Restore(BinaryReader br)
        {
            this.skillId = br.ReadInt32();
            this.buffId = br.ReadInt32();
            this.atkruntimeId = br.ReadInt32();
            int count = br.ReadInt32();
            // Cleared first, so restoring into a reused node keeps no earlier entries.
            this.dmgList.Clear();
            for (int i = 0; i < count; ++i)
            {
                // Every field is assigned before Add, which lets the struct be used without a
                // constructor call.
                dmgpack pack;
                pack.runtimeId = br.ReadInt32();
                pack.bMiss = br.ReadBoolean();
                pack.bCritical = br.ReadBoolean();
                pack.bIsHeal = br.ReadBoolean();
                pack.dmgValue = br.ReadInt32();
                pack.newHp = br.ReadInt32();
                pack.bAbsorb = br.ReadBoolean();
                pack.bImmune = br.ReadBoolean();
                pack.bMagic = br.ReadBoolean();
                pack.bResist = br.ReadBoolean();
                this.dmgList.Add(pack);
            }
        }
    }

    public class FightNodeResult : FightNode
    {
        public int nResult;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.nResult);
        }
        public override void Restore(BinaryReader br)
        {
            this.nResult = br.ReadInt32();
        }
    }

    public class FightNodeRelive : FightNode
    {
        public int runtimeId;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
        }
    }

    public class FightNodeAddBuff : FightNode
    {
        public int runtimeId;
        public int buffId;
        public int buffType;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.buffId);
            bw.Write(this.buffType);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.buffId = br.ReadInt32();
            this.buffType = br.ReadInt32();
        }
    }

    public class FightNodeDelBuff : FightNode
    {
        public int runtimeId;
        public int buffId;
        public int buffType;
        public int endType;
        public override void Pack(BinaryWriter bw)
        {
            // Writes the same three leading fields as FightNodeAddBuff, with endType appended.
            bw.Write(this.runtimeId);
            bw.Write(this.buffId);
            bw.Write(this.buffType);
            bw.Write(this.endType);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.buffId = br.ReadInt32();
            this.buffType = br.ReadInt32();
            this.endType = br.ReadInt32();
        }
    }

    public class FightNodeRefresh : FightNode
    {
        public int runtimeId;
        public int maxHp;
        public int maxMp;
        public int hp;
        public int mp;
        public int tick;
        public override void Pack(BinaryWriter bw)
        {
            // The body is 24 bytes: six ints in declaration order.
            bw.Write(this.runtimeId);
            bw.Write(this.maxHp);
            bw.Write(this.maxMp);
            bw.Write(this.hp);
            bw.Write(this.mp);
            bw.Write(this.tick);

        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.maxHp = br.ReadInt32();
            this.maxMp = br.ReadInt32();
            this.hp = br.ReadInt32();
            this.mp = br.ReadInt32();
            this.tick = br.ReadInt32();
        }
    }

    public class FightNodeState : FightNode
    {
        public List<int> entitys = new List<int>();
        public int state;
        public override void Pack(BinaryWriter bw)
        {
            // state is written before the count, the reverse of the field declarations. Restore
            // clears entitys first and reads in this same order.
            bw.Write(this.state);
            bw.Write(this.entitys.Count);

            foreach (int id in entitys)
            {
                bw.Write(id);
            }
        }
        public override void Restore(BinaryReader br)
        {
            this.entitys.Clear();
            this.state = br.ReadInt32();
            int count = br.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                this.entitys.Add(br.ReadInt32());
            }
        }
    }

    public class FightNodeTurn : FightNode
    {
        public int runtimeId;
        public int dir;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.dir);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.dir = br.ReadInt32();
        }
    }

    public class FightNodeMeet : FightNode
    {
        public int runtimeId;
        public int targetId;
        public bool alarm;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.targetId);
            bw.Write(this.alarm);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.targetId = br.ReadInt32();
            this.alarm = br.ReadBoolean();
        }
    }

    public class FightNodeDrop : FightNode
    {
        public int runtimeId;
        public List<PVEDropUnit> dropItems;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            // Pack reads dropItems.Count, so the list must be set before packing. Restore always
            // builds a new list.
            bw.Write(this.dropItems.Count);
            foreach (PVEDropUnit unit in this.dropItems)
            {
                unit.Pack(bw);
            }
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            int count = br.ReadInt32();
            this.dropItems = new List<PVEDropUnit>();
            for (int i = 0; i < count; ++i)
            {
                PVEDropUnit unit = new PVEDropUnit();
                unit.Restore(br);
                this.dropItems.Add(unit);
            }
        }
    }

    public class FightNodeMonsterTalk : FightNode
    {
        public int runtimeId;
        public int messageId;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.runtimeId);
            bw.Write(this.messageId);
        }
        public override void Restore(BinaryReader br)
        {
            this.runtimeId = br.ReadInt32();
            this.messageId = br.ReadInt32();
        }
    }

    /// <summary>
    /// Has no body: for ids 21, 22 and 23 the header's id and execTime are the whole message.
    /// </summary>
    public class FightNodeSimple : FightNode
    {
        public override void Pack(BinaryWriter bw)
        {
        }
        public override void Restore(BinaryReader br)
        {
        }
    }


    public class FightNodeSimpleInt : FightNode
    {
        /// <summary>
        /// A 4-byte body shared by ids 26 and 27.
        /// </summary>
        public int value;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.value);
        }
        public override void Restore(BinaryReader br)
        {
            this.value = br.ReadInt32();
        }
    }


    public class FightNodeGemSkill : FightNode
    {
        public int flag;
        public List<int> ids;
        public override void Pack(BinaryWriter bw)
        {
            bw.Write(this.flag);
            // Writes flag first, then the count-prefixed id list. ids must be set before Pack, and
            // Restore gives it a new list before RestoreList appends to it.
            PackList(bw, this.ids);
        }
        public override void Restore(BinaryReader br)
        {
            this.flag = br.ReadInt32();
            this.ids = new List<int>();
            RestoreList(br, this.ids);
        }
    }
}

/*
 * Mail and chat message records with their binary encoding. MailData writes its header fields, a
 * count-prefixed list of attached items, then title and content. MsgData writes sender, receiver,
 * timestamp, text and state. Each Restore reads in the order its Pack writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FenvaLia
{
    public class MailData
    {
        /// <summary>
        /// Static counter shared by every MailData. Each construction increments it, including
        /// objects whose id Restore then overwrites.
        /// </summary>
        public static int mail_serial = 0;
        public int user_serial;
        public int sender_serial;
        public string sender_name;
        public int send_time;
        public int mail_id;
        public int mail_type;   // 邮件类型
        public int state;       // 邮件状态
        public string title;
        public string content;
        public List<ItemData> items = new List<ItemData>(); 
        public const int MaxAttachment = 5;

        /// <summary>
        /// Two mails match when recipient, sender, send time and mail id are equal. Title, content,
        /// state and items are not compared.
        /// </summary>
        public bool SameAs(MailData md)
        {
            return user_serial == md.user_serial && sender_serial == md.sender_serial &&
                send_time == md.send_time && mail_id == md.mail_id;
        }

        public MailData()
        {
            // The first mail built gets id 1, the next id 2. Restore replaces this id with the one
            // read from the stream, but the counter has still advanced.
            mail_id = ++mail_serial;
        }

        public bool HasAttachment()
        {
            return items.Count > 0;
        }
        public void Pack(BinaryWriter bw)
        {
            bw.Write(user_serial);
            bw.Write(sender_serial);
            // BinaryWriter.Write(string) writes a length-prefixed UTF-8 string and throws on null,
            // so sender_name, title and content must be set before Pack.
            bw.Write(sender_name);
            bw.Write(send_time);
            bw.Write(mail_id);
            bw.Write(mail_type);
            bw.Write(state);
            // Attachments sit between state and title, with the count first.
            bw.Write(items.Count);
            for (int i = 0; i < items.Count; i++)
                items[i].PackTo(bw);
            bw.Write(title);
            bw.Write(content);
        }

        public void Restore(BinaryReader br)
        {
            user_serial = br.ReadInt32();
            sender_serial = br.ReadInt32();
            sender_name = br.ReadString();
            send_time = br.ReadInt32();            
            mail_id = br.ReadInt32();
            mail_type = br.ReadInt32();
            state = br.ReadInt32();
            int count = br.ReadInt32();
            // Items are appended to the existing list, which starts empty on a newly constructed
            // MailData.
            for (int i = 0; i < count; ++i)
            {
                ItemData it = new ItemData();
                it.RestoreFrom(br);
                items.Add(it);
            }
            title = br.ReadString();
            content = br.ReadString();
        }
    }


    public class MsgData
    {
        public int sender_serial;
        public string sender;
        public int recver_serial;
        public string recver;
        public DateTime dt;   // 记录时间
        public string content;
        public int state;       // 信息状态

        public void PackTo(BinaryWriter bw)
        {
            bw.Write(sender_serial);
            bw.Write(sender);
            bw.Write(recver_serial);
            bw.Write(recver);
            // Stored as the 64-bit Ticks value. On restore, new DateTime(ticks) gives the same
            // instant with DateTimeKind.Unspecified.
            bw.Write(dt.Ticks);
            bw.Write(content);
            bw.Write(state);
        }

        public void RestoreFrom(BinaryReader br)
        {
            sender_serial = br.ReadInt32();
            sender = br.ReadString();
            recver_serial = br.ReadInt32();
            recver = br.ReadString();
            dt = new DateTime(br.ReadInt64());
            content = br.ReadString();
            state = br.ReadInt32();
        }
    }
}

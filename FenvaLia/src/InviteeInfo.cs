/*
 * Carries an invitee's serial, name, server, level, charge, hero and icon values and serializes
 * them in one fixed field order.
 */
using System.IO;

namespace FenvaLia
{
    public class InviteeInfo
    {
        public int invitee_serial;
        public string invitee_name;
        public string invitee_svr_name;
        public int invitee_svr_id;
        public int invitee_lv;
        public int invitee_charge;
        public int invitee_hero;
        public int invitee_icon;

        /// <summary>
        /// This field order is the wire format and must match RestoreFrom exactly; both strings are
        /// written with a length prefix and must be non-null, since BinaryWriter.Write(string)
        /// throws on null.
        /// </summary>
        public void PackTo(BinaryWriter bw)
        {
            bw.Write(invitee_serial);
            bw.Write(invitee_name);
            bw.Write(invitee_svr_name);
            bw.Write(invitee_svr_id);
            bw.Write(invitee_lv);
            bw.Write(invitee_charge);
            bw.Write(invitee_hero);
            bw.Write(invitee_icon);
        }

        public void RestoreFrom(BinaryReader br)
        {
            invitee_serial = br.ReadInt32();
            invitee_name = br.ReadString();
            invitee_svr_name = br.ReadString();
            invitee_svr_id = br.ReadInt32();
            invitee_lv = br.ReadInt32();
            invitee_charge = br.ReadInt32();
            invitee_hero = br.ReadInt32();
            invitee_icon = br.ReadInt32();
        }
    }

}

/*
 * Holds a client action as two type strings and a user serial, with binary write and read.
 */
using System.IO;

namespace FenvaLia
{
    public class ClientAct
    {
        public string type1;
        public string type2;
        public int user_serial;

        public void PackTo(BinaryWriter bw)
        {
            bw.Write(type1);
            bw.Write(type2);
            bw.Write(user_serial);
        }

        /// <summary>
        /// Reads in the same order PackTo writes: type1, type2, user_serial.
        /// </summary>
        public void RestoreFrom(BinaryReader br)
        {
            type1 = br.ReadString();
            type2 = br.ReadString();
            user_serial = br.ReadInt32();
        }
    }

}

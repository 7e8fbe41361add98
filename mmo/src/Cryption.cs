/*
 * Provides static helpers for MD5 hashing, string encryption, a small version checksum and a
 * reversible short encoding of 12-digit hex MAC strings. The MD5 helpers return lowercase hex.
 * Encrypt and Decrypt share one key setup: the key and IV strings are each MD5-hashed to 16 bytes
 * for Rijndael, so text encrypted with a key/IV pair decrypts only with the same pair.
 * GenVersionSign and CheckVersionSign share one formula, and Mac2No and No2Mac convert in opposite
 * directions over the same chars alphabet.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace mmo
{
    public class Cryption
    {
        public static string getFileMd5(string filePath)
        {
            // Reads the whole file into memory before hashing, so memory use grows with file size;
            // a missing file makes File.ReadAllBytes throw.
            var bytes = File.ReadAllBytes(filePath);
            return getDataMd5(bytes);
        }

        public static string getMd5Hash(string input)
        {
            MD5 md5 = MD5.Create();

            // The string becomes bytes through Encoding.Default, so two systems get the same hash
            // only when both encode the text the same way.
            byte[] data = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(input));

            var sBuilder = new System.Text.StringBuilder();

            // Each of the 16 digest bytes becomes two lowercase hex digits, giving a 32-character
            // string.
            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));

            return sBuilder.ToString();
        }

        public static string getDataMd5(byte[] bytes)
        {
            MD5 md5 = MD5.Create();
            byte[] data = md5.ComputeHash(bytes);
            var sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));
            return sBuilder.ToString();
        }


        public static bool verifyMd5Hash(string input, string hash)
        {
            // The comparison ignores case, so an uppercase hex hash still matches the lowercase
            // output of getMd5Hash.
            string hashOfInput = getMd5Hash(input);
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string Encrypt(string s, string key, string iv)
        {
            using (RijndaelManaged rijndaelCipher = new RijndaelManaged())
            {
                MD5 md5 = MD5.Create();
                // Both MD5 digests are 16 bytes, giving a 128-bit key and an IV the size of
                // Rijndael's default 128-bit block.
                byte[] byte_key = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(key));
                byte[] byte_iv = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(iv));

                rijndaelCipher.Key = byte_key;
                rijndaelCipher.IV = byte_iv;
                ICryptoTransform transform = rijndaelCipher.CreateEncryptor(rijndaelCipher.Key, rijndaelCipher.IV);

                using (MemoryStream memStreamEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(memStreamEncrypt, transform, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also closes the CryptoStream, which flushes the
                        // final padded block; reading the MemoryStream before this point would
                        // miss that block.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(s);
                        }
                        byte[] byte_encrypt = memStreamEncrypt.ToArray();
                        // BitConverter yields pairs like "0A-FF"; removing the dashes leaves
                        // uppercase hex, two characters per byte, which Decrypt parses back.
                        return BitConverter.ToString(byte_encrypt).Replace("-", "");
                    }
                }
            }
        }

        public static string Decrypt(string s, string key, string iv)
        {
            try
            {
                // Parses the hex two characters at a time; with an odd length the trailing
                // character is ignored.
                byte[] bytesFromString = new byte[s.Length / 2];
                for (int i = 0; i < bytesFromString.Length; i++)
                {
                    string byteString = s.Substring(2 * i, 2);
                    bytesFromString[i] = (byte)Convert.ToInt32(byteString, 16);
                }

                string plaintext = null;
                using (RijndaelManaged rijndaelCipher = new RijndaelManaged())
                {
                    MD5 md5 = MD5.Create();
                    byte[] byte_key = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(key));
                    byte[] byte_iv = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(iv)); ;

                    rijndaelCipher.Key = byte_key;
                    rijndaelCipher.IV = byte_iv;

                    ICryptoTransform transform = rijndaelCipher.CreateDecryptor(rijndaelCipher.Key, rijndaelCipher.IV);
                    using (MemoryStream memStreamDecrypt = new MemoryStream(bytesFromString))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(memStreamDecrypt, transform, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }

                return plaintext;
            }
            catch (System.Exception e)
            {
                // Any failure, such as non-hex input, a wrong key or bad padding, is printed and
                // reported as null instead of thrown.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public static int GenVersionSign(int nBase)
        {
            // The low two digits carry a random value r from 0 to 98. Example: nBase 123 gives
            // 23*7 + 23*13 = 460, and with r = 5 the result is (460 + 5) * 100 + 5 = 46505.
            Random rd = new Random(1 + System.DateTime.Now.Millisecond);
            int nRandom = rd.Next(0, 99);
            // 容错：即便nBase>1000，nBase%100 * 13 < 1300
            return ((nBase % 100 * 7 + nBase % 100 * 13 + nRandom) * 100 + nRandom);
        }

        public static bool CheckVersionSign(int versionSign, int nBase)
        {
            // Recovers r from the last two digits and rebuilds the value: 46505 with nBase 123
            // gives r = 5 and matches, while a different nBase % 100 changes the rebuilt number.
            int random = versionSign % 100;
            return (versionSign == (nBase % 100 * 7 + nBase % 100 * 13 + random) * 100 + random);
        }

        public static string Mac2No(string mac)
        {
            // Only 12-character input is accepted; other lengths return null before parsing, and
            // non-hex characters make UInt64.Parse throw.
            if (mac.Length != 12) return null;
            UInt64 value = UInt64.Parse(mac, System.Globalization.NumberStyles.HexNumber);
            string res = "";

            // Emits digits least significant first, using the length of chars as the radix.
            // Example: "00000000000A" parses to 10, which gives "A".
            while (value != 0UL)
            {
                Console.WriteLine("value={0}, res = {1}", value, res);
                res += chars[(int)(value % (UInt64)chars.Length)];
                value /= (UInt64)chars.Length;
            }
            Console.WriteLine(res);
            return res;
        }

        static string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz-_";

        public static string No2Mac(string no)
        {
            UInt64 value = 0;
            int[] nums = new int[no.Length];
            int i = 0;
            // Maps each character to its index in chars; any character not found returns null.
            for (; i < no.Length; i++)
            {
                char c = no[i];
                int j = 0;
                for (j = 0; j < chars.Length; j++)
                {
                    if (c == chars[j])
                    {
                        nums[i] = j;
                        break;
                    }
                }
                if (j >= chars.Length) return null;
            }
            // Walks from the last character to the first because Mac2No wrote the least
            // significant digit first.
            for (i = nums.Length - 1; i >= 0; i--)
            {
                value = value * (UInt64)chars.Length + (UInt64)nums[i];
            }
            Console.WriteLine("value = {0}", value);
            // The hex is lowercase and left-padded to 12 digits, so "A" becomes "00000000000a"
            // whatever the case of the original MAC.
            string res = Convert.ToString((Int64)value, 16).PadLeft(12, '0');
            Console.WriteLine("res = {0}", res);
            return res;

        }
    }

}

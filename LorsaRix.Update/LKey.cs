/*
 * Builds and reads license key material: helpers turn an int into two characters and back, hash
 * text with MD5 as raw bytes or hex, pick every n-th character, parse hex and group a key into
 * dashed blocks of seven. Encrypt and Decrypt run AES with the caller's key and the same 16-byte
 * IV, so one reads back what the other wrote with that key. Each call also stores its key and IV
 * in the shared static fields, so the last call wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace LorsaRix.Update
{
    /// <summary>
    /// The instance properties are plain storage; none of the methods shown read or write them.
    /// </summary>
    class LKey
    {
        public string Username { get; set; }
        public string ProductName { get; set; }
        public string MachineCode { get; set; }
        public int Days { get; set; }
        public int Feature { get; set; }
        public int LicenseDays { get; set; }
        public int LicenseFeature { get; set; }
        public string KeyCode { get; set; }

        /// <summary>
        /// Overwritten by every Encrypt and Decrypt call and shared by all instances and threads.
        /// </summary>
        static byte[] m_Key;
        static byte[] m_IV;

        /// <summary>
        /// Lazily yields the bytes of each array in argument order, so nothing is copied until
        /// enumerated.
        /// </summary>
        IEnumerable<byte> Combine(params byte[][] arrays)
        {
            foreach (byte[] array in arrays)
            {
                foreach (byte b in array)
                {
                    yield return b;
                }
            }
        }

        /// <summary>
        /// Keeps characters at indexes 0, no, 2*no and so on; "ABCDEF" with no 2 gives "ACE".
        /// </summary>
        static string extractStr(string str, int no)
        {
            StringBuilder resultStr = new StringBuilder();

            for (int i = 0; i < str.Length; i += no)
            {
                resultStr.Append(str[i]);
            }

            return resultStr.ToString();
        }

        /// <summary>
        /// Reinterprets the four BitConverter bytes as two UTF-16 characters.
        /// </summary>
        static string Int2Str(int number)
        {
            byte[] intBytes = BitConverter.GetBytes(number);
            
            return Encoding.Unicode.GetString(intBytes); 
        }

        /// <summary>
        /// Copies the UTF-16 bytes into a zeroed four-byte buffer, so a one-character string fills
        /// only the first two bytes and the rest stay zero.
        /// </summary>
        static int Str2Int(string str)
        {
            byte[] data = Encoding.Unicode.GetBytes(str);
            byte[] bytes = new byte[4];
            Array.Copy(data, bytes, data.Length);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the text, two per character, giving the raw 16-byte digest.
        /// </summary>
        static byte[] GetMd5(string productIdentifier)
        {
            Encoder enc = Encoding.Unicode.GetEncoder();
            byte[] unicodeText = new byte[productIdentifier.Length * 2];
            enc.GetBytes(productIdentifier.ToCharArray(), 0, productIdentifier.Length, unicodeText, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(unicodeText);
        }

        /// <summary>
        /// Same digest as GetMd5, written as 32 uppercase hex digits.
        /// </summary>
        static string GetMd5Sum(string productIdentifier)
        {
            Encoder enc = Encoding.Unicode.GetEncoder();
            byte[] unicodeText = new byte[productIdentifier.Length * 2];
            enc.GetBytes(productIdentifier.ToCharArray(), 0, productIdentifier.Length, unicodeText, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();

            // Convert byte array to hex string
            byte[] result = md5.ComputeHash(unicodeText);
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                sBuilder.Append(result[i].ToString("X2"));
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Drops the first byte and keeps the next Count-10, discarding the last nine; 20 bytes
        /// yield bytes 1 to 10, and fewer than 11 bytes yield an empty array.
        /// </summary>
        byte[] removeByteFL(byte[] byt)
        {
            return byt.Skip(1).Take(byt.Count() - 10).ToArray();
        }


        /// <summary>
        /// Reads digits in pairs, the first giving the high four bits; "1F" becomes the byte 31.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }
        /// <summary>
        /// Subtracts a base chosen by range: '0' for digits, '7' for uppercase so 'B' gives 11, and
        /// 'W' for lowercase so 'b' gives 11.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            return hex - (hex < ':' ? '0' : hex < 'a' ? '7' : 'W');
        }


        /// <summary>
        /// Uppercases the text and emits groups of seven joined by dashes, so 14 characters become
        /// "ABCDEFG-HIJKLMN"; it stops only when a group ends exactly at the end, so it expects a
        /// length that is a multiple of seven, and empty input gives an empty result.
        /// </summary>
        static string FormatLicenseKey(string productIdentifier)
        {
            productIdentifier = productIdentifier.Substring(0, productIdentifier.Length).ToUpper();

            char[] identifersToCharArray = productIdentifier.ToCharArray();
            StringBuilder result = new StringBuilder();
            int rs = 0;

            for (int i = 0; i < productIdentifier.Length; i++)
            {
                rs = i;
                for (; rs < 7 + i; rs++)
                {
                    result.Append(identifersToCharArray[rs]);
                }

                if (rs == productIdentifier.Length)
                    break;

                // Moves i to the group's last index so the loop's i++ starts the next group at rs.
                i = rs - 1;
                result.Append("-");
            }
            return result.ToString();
        }
        /// <summary>
        /// Uses RijndaelManaged defaults, CBC with PKCS7 padding, so output is the data length
        /// rounded up to the next 16 bytes: 20 bytes give 32, and 16 bytes also give 32.
        /// </summary>
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            byte[] iv = new byte[16];

            // Create an Aes object
            // with the specified key and IV.
            using (Aes keyObj = Aes.Create())
            {
                // Assigning here rejects key lengths AES does not accept before anything reaches
                // the static fields.
                keyObj.Key = key;
                keyObj.IV = iv;

                m_Key = keyObj.Key;
                m_IV = keyObj.IV;

                using (RijndaelManaged aesAlg = new RijndaelManaged())
                {
                    aesAlg.KeySize = m_Key.Length * 8;
                    aesAlg.Key = m_Key;
                    aesAlg.BlockSize = m_IV.Length * 8;
                    aesAlg.IV = m_IV;
                    using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                    {
                        // Create the streams used for encryption.
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                csEncrypt.Write(data, 0, data.Length);
                                // Writes the final padded block; reading the memory stream before
                                // this would miss it.
                                csEncrypt.FlushFinalBlock();

                                return msEncrypt.ToArray();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to decrypt data with AES.
        /// </summary>
        /// <param name="key">The key which was used to encrypt.</param>
        /// <param name="cipher">The encrypted data which you wish to decrypt.</param>
        /// <returns>The data in bytes.</returns>
        public static byte[] Decrypt(byte[] key, byte[] cipher)
        {
            if (cipher == null)
                throw new ArgumentNullException("cipher");

            if (cipher.Length == 0)
                throw new ArgumentOutOfRangeException("cipher");

            // Must match the IV Encrypt uses, or the first block decrypts wrongly.
            byte[] iv = new byte[16];

            using (Aes keyObj = Aes.Create())
            {
                keyObj.Key = key;
                keyObj.IV = iv;

                m_Key = keyObj.Key;
                m_IV = keyObj.IV;

                using (RijndaelManaged aesAlg = new RijndaelManaged())
                {
                    aesAlg.KeySize = m_Key.Length * 8;
                    aesAlg.Key = m_Key;
                    aesAlg.BlockSize = m_IV.Length * 8;
                    aesAlg.IV = m_IV;
                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                    {
                        // Create the streams used for decryption.
                        using (MemoryStream msDecrypt = new MemoryStream(cipher))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {

                                // Plaintext is never longer than the cipher, so this buffer is
                                // large enough; the stream strips the padding and the result is
                                // trimmed to the bytes actually read.
                                byte[] data = new byte[cipher.Length];
                                int decryptedByteCount = csDecrypt.Read(data, 0, cipher.Length);

                                return data.Take(decryptedByteCount).ToArray();
                            }
                        }
                    }
                }
            }
        }

      

    }
}

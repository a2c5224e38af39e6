/*
 * Builds, formats and checks license-key material from strings, hex and bytes. Strings become
 * UTF-16 bytes that feed MD5 hashing and int packing. Hex text becomes bytes through
 * StringToByteArrayFastest and GetHexVal, and that byte data goes through AES via Encrypt and
 * Decrypt. Both of those methods write the static m_Key and m_IV fields before they use them. The
 * Username, ProductName, Feature and KeyCode properties are plain state that no method here reads.
 */
using LorsaRix.Licensing.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace LorsaRix.Licensing
{
    class LKey
    {
        public string Username { get; set; }
        public string ProductName { get; set; }
        public int Feature { get; set; }
        public string KeyCode { get; set; }
        /// <summary>
        /// Yields the bytes of each array in argument order, lazily, so nothing is copied until the
        /// result is enumerated.
        /// </summary>
        IEnumerable<byte> Combine(params byte[][] arrays)
        {
            foreach (byte[] arr in arrays)
            {
                foreach (byte b in arr)
                {
                    yield return b;
                }
            }
        }

        /// <summary>
        /// Takes every no-th character starting at index 0; "ABCDEF" with 2 gives "ACE". no must be
        /// positive, since zero never advances the loop.
        /// </summary>
        static string extractStr(string str, int no)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i+=no)
            {
                sb.Append(str[i]);
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// The try body only returns true, so this always returns true.
        /// </summary>
        public bool GetKey()
        {
            try
            {
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Packs the four BitConverter bytes into two UTF-16 characters; 65 gives bytes 41 00 00
        /// 00, which read as "A" followed by '\0'.
        /// </summary>
        static string Int2Str(int number)
        {
            byte[] hex16 = BitConverter.GetBytes(number);
            return Encoding.Unicode.GetString(hex16);

        }

        /// <summary>
        /// Reverses Int2Str: a string of up to two characters fills up to four bytes and the rest
        /// stay zero. Longer strings make Array.Copy throw, because hex16 holds only four bytes.
        /// </summary>
        static int Str2Int(string str)
        {
            byte[] inhex = Encoding.Unicode.GetBytes(str);
            byte[] hex16 = new byte[4];
            Array.Copy(inhex, hex16, inhex.Length);
            return BitConverter.ToInt32(hex16, 0);
        }

        /// <summary>
        /// Hashes the string's UTF-16 little-endian bytes, two per character, and returns the
        /// 16-byte MD5 digest.
        /// </summary>
        static byte[] GetMd5(string productIdentifier)
        {
            var enc16 = Encoding.Unicode.GetEncoder();
            var bytes16 = new byte[productIdentifier.Length * 2];
            enc16.GetBytes(productIdentifier.ToCharArray(), 0, productIdentifier.Length, bytes16, 0, true);

            return new MD5CryptoServiceProvider().ComputeHash(bytes16);
        }

        /// <summary>
        /// Same hash as GetMd5, rendered as 32 uppercase hex digits with two per byte.
        /// </summary>
        static string GetMd5Sum(string productIdentifier)
        {
            var enc16 = Encoding.Unicode.GetEncoder();
            var bytes16 = new byte[productIdentifier.Length * 2];
            enc16.GetBytes(productIdentifier.ToCharArray(), 0, productIdentifier.Length, bytes16, 0, true);

            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(bytes16);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();

        }

        // HELPERS:

        private byte[] removeByteFL(byte[] byt)
        {
            // Drops the first byte and the last nine; a 20-byte array skips 1 and takes 10. Arrays
            // shorter than 10 bytes give an empty result.
            return byt.Skip(1).Take(byt.Count() - 10).ToArray();
        }

        /// <summary>
        /// Each pair of characters becomes one byte, high nibble first, so "1F" gives 0x1F. Input
        /// must be hex digits.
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

        public static int GetHexVal(char hex)
        {
            // '0'-'9' are below 58 and lose 48; 'A'-'F' are below 97 and lose 55, so 'B' is
            // 66-55=11; 'a'-'f' lose 87, so 'b' is 98-87=11.
            return hex - (hex<58 ? 48 : hex<97 ? 55 : 87);
        }

        /// <summary>
        /// Uppercases the input and splits it into 7-character groups joined by '-'.
        /// "ABCDEFGHIJKLMN" becomes "ABCDEFG-HIJKLMN". The length must be a multiple of 7, or the
        /// inner loop reads past the end; an empty string returns empty.
        /// </summary>
        static string FormatLicenseKey(string productIdentifier)
        {
            //Always make the string become uppercases
            productIdentifier = productIdentifier.Substring(0, productIdentifier.Length).ToUpper();

            //Declare the character array
            char[] s1 = productIdentifier.ToCharArray();

            //String Builder is used to perform string manipulations
            StringBuilder str = new StringBuilder();

            //To keep track of iteration
            int z = 0;

            for (int i = 0; i < productIdentifier.Length; i++)
            {
                z = i;
                //putting seven characters to string builder
                for (; z < 7 + i; z++)
                {
                    str.Append(s1[z]);
                }

                //check if z is equal to product Identifier length then break the loop
                if (z == productIdentifier.Length)
                    break;

                //assign z-1 value to counter since the last position is added twice
                i = z - 1;
                //add "-" to string
                str.Append("-");
            }
            return str.ToString();
        }

        /// <summary>
        /// key must be a length Aes accepts (16, 24 or 32 bytes), or the Key setter throws. Every
        /// call uses the same 16-byte IV, giving a 128-bit block. Output is padded up to whole
        /// blocks, so 20 bytes of data come back as 32.
        /// </summary>
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            byte[] iv = new byte[16];

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                m_Key = aes.Key;
                m_IV = aes.IV;

                using (var aList = new RijndaelManaged() { KeySize = m_Key.Length * 8, Key = m_Key, BlockSize = m_IV.Length * 8, IV = m_IV })
                using (var enc = aList.CreateEncryptor())
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    // The final padded block reaches ms only after this flush, so ToArray must
                    // come after it.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Shared by every call to Encrypt and Decrypt; each call overwrites both before building
        /// its cipher.
        /// </summary>
        private static byte[] m_Key;
        private static byte[] m_IV;
        public static byte[] Decrypt(byte[] key, byte[] cipher)
        {
            if (cipher == null) throw new ArgumentNullException("cipher");
            if (cipher.Length == 0) throw new ArgumentOutOfRangeException("cipher");
            byte[] iv = new byte[16];

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                m_Key = aes.Key;
                m_IV = aes.IV;

                using (var aList = new RijndaelManaged() { KeySize = m_Key.Length * 8, Key = m_Key, BlockSize = m_IV.Length * 8, IV = m_IV })
                using (var enc = aList.CreateDecryptor())
                using (var ms = new MemoryStream(cipher))
                using (var cs = new CryptoStream(ms, enc, CryptoStreamMode.Read))
                {
                    // The plaintext is never longer than the cipher, so a buffer of cipher.Length
                    // suffices. Only as many bytes as the single Read returned are kept.
                    byte[] buffer = new byte[cipher.Length];
                    int length = cs.Read(buffer, 0, cipher.Length);
                    return buffer.Take(length).ToArray();
                }
            }
        }
    }
}

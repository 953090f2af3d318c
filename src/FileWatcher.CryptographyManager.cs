/*
 * Encrypts and decrypts strings with Rijndael and writes the ciphertext as an uppercase hex string
 * so it can be kept as text. Both directions derive key and IV from the same static key string,
 * cut or padded to 16 characters. A value from EncryptString can therefore only be read back by
 * DecryptString using that same string. EncryptString passes any failure on, while DecryptString
 * returns its input unchanged when it fails.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace FileWatcher
{
    public class CryptographyManager
    {
        /// <summary>
        /// Changing this string changes the key, and values encrypted before the change can then no
        /// longer be decrypted.
        /// </summary>
        private static string strKeyString = "KEY_PLACEHOLDER";
        /// <summary>
        /// 256 bits equal the 32 bytes returned by GetKeyByKeyString, and the 256-bit block size
        /// likewise takes a 32-byte IV.
        /// </summary>
        private const int KeySize = 256;
        private const int BlockSize = 256;

        private static byte[] GetKeyByKeyString()
        {
            // max 16 Zeichen lang
            int lKeyNeededLen = 16;
            // UTF-16 gives two bytes per character, so 16 characters make the 32 bytes that
            // KeySize needs; for example, a 10-character string gets six '#' appended. The result
            // is written back to the static field, so later calls find it already at 16
            // characters.
            if (strKeyString.Length > lKeyNeededLen)
            {
                strKeyString = strKeyString.Substring(0, lKeyNeededLen); // muss 16 Zeichen lang sein
            }
            if (strKeyString.Length < lKeyNeededLen)
            {
                strKeyString = strKeyString.PadRight(lKeyNeededLen, '#');
            }
            return Encoding.Unicode.GetBytes(strKeyString); // 32Byte lang
        }

        private static byte[] GetIVByKeyString()
        {
            //max 16 Zeichen lang     
            return GetKeyByKeyString(); // 32Byte lang
        }

        public static string EncryptString(string strValue)
        {
            try
            {
                byte[] Key = GetKeyByKeyString();
                byte[] IV = GetIVByKeyString();
                string functionReturnValue = "";
                RijndaelManaged cryptoProvider = new RijndaelManaged();
                cryptoProvider.BlockSize = BlockSize;
                cryptoProvider.KeySize = KeySize;

                // The plaintext is encoded as UTF-16, matching the decoding at the end of
                // DecryptString.
                MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(strValue));
                MemoryStream encryptStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(encryptStream, cryptoProvider.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                int inPoint = 0;
                while ((inPoint = memoryStream.ReadByte()) != -1)
                {
                    cryptoStream.WriteByte((byte)inPoint);
                }
                //Hier muss geschlossen werden, da da sonst die Daten gelockt sind.
                cryptoStream.Close();
                encryptStream.Close();
                memoryStream.Close();
                // ToArray still works after a MemoryStream is closed. Each byte becomes two hex
                // digits, so 10 becomes "0A".
                foreach (byte b in encryptStream.ToArray())
                {
                    functionReturnValue = functionReturnValue + b.ToString("X2");
                }
                return functionReturnValue;
            }
            catch
            {
                // A failure is passed on, so no caller stores the plaintext as if it were
                // encrypted.
                throw;
            }
        }

        public static string DecryptString(string strValue)
        {
            try
            {
                byte[] Key = GetKeyByKeyString();
                byte[] IV = GetIVByKeyString();
                RijndaelManaged cryptoProvider = new RijndaelManaged();
                MemoryStream encryptStream = new MemoryStream();
                cryptoProvider.BlockSize = BlockSize;
                cryptoProvider.KeySize = KeySize;
                // aus dem String 2er Werten ein Byte-Array bilden
                // XX XX XX XX XX -> 0x00 0x00 0x00 0x00 0x00
                for (int i = 0; i < strValue.Length; i += 2)
                {
                    // Each pair of hex digits becomes one byte. An odd-length input makes
                    // Substring throw, which ends in the catch below.
                    encryptStream.WriteByte(byte.Parse(strValue.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
                }

                // Rewinding is needed so the CryptoStream reads the ciphertext from its first
                // byte.
                encryptStream.Position = 0L;

                MemoryStream decryptStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(encryptStream, cryptoProvider.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
                int inPosition = 0;

                while ((inPosition = cryptoStream.ReadByte()) != -1)
                {
                    decryptStream.WriteByte((byte)inPosition);

                }
                //Hier muss geschlossen werden, da da sonst die Daten gelockt sind.
                cryptoStream.Close();
                decryptStream.Close();
                encryptStream.Close();
                byte[] decryptedData = decryptStream.ToArray();
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                // Any parse or padding failure returns the input unchanged, so a value that was
                // never encrypted comes back as it is, and callers cannot tell the two cases
                // apart.
                return strValue;
            }
        }
    }
}

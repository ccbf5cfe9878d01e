/*
 * Converts strings to Base64 ciphertext and back with Triple DES, using the provider's default CBC
 * mode and PKCS7 padding, a zero IV, and a cipher key derived from the supplied key bytes through
 * PasswordDeriveBytes.CryptDeriveKey. EncryptString and DecryptString repeat the same derivation,
 * so text decrypts only with the key bytes that encrypted it. The string-key overloads convert
 * keys with Misc.StringToBytes, and the keyless overloads use DEFAULT_KEY, which is how Updater
 * obtains its server URL template.
 */
using System.Security.Cryptography;
using System.IO;
using System;
using System.Text;

namespace DalreMex {
    internal class Encryption {
        /// <summary>
        /// Key bytes used by the keyless overloads; changing them makes every string encrypted with
        /// the old bytes undecryptable.
        /// </summary>
        static readonly byte[] DEFAULT_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Writes the UTF-8 bytes through an encrypting CryptoStream into memory, then
        /// Base64-encodes the result; a 5-byte message is padded to one 8-byte block and comes out
        /// as 12 Base64 characters.
        /// </summary>
        public static string EncryptString(string plainMessage, byte[] key) {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.IV = new byte[8];
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, new byte[0]);
            // A 128-bit request yields a 16-byte Triple DES key; DecryptString must use exactly
            // these arguments and the same empty salt or it derives a different key.
            des.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

            byte[] encryptedBytes;

            using (MemoryStream ms = new MemoryStream(plainMessage.Length * 2))  // double the length to be safe
            using (CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write)) {
                byte[] inpData = System.Text.Encoding.UTF8.GetBytes(plainMessage);
                encStream.Write(inpData, 0, inpData.Length);
                // FlushFinalBlock writes the padded last block into the memory stream; reading
                // before it would lose the message tail.
                encStream.FlushFinalBlock();

                encryptedBytes = new byte[ms.Length];
                // Writing leaves the stream positioned at its end, so it is rewound before the
                // bytes are copied out.
                ms.Position = 0;
                ms.Read(encryptedBytes, 0, (int)ms.Length);

                encStream.Close();
            }

            return Convert.ToBase64String(encryptedBytes);
        }

        public static string EncryptString(string plainMessage, string key) {
            return EncryptString(plainMessage, Misc.StringToBytes(key));
        }

        public static string EncryptString(string plainMessage) {
            return EncryptString(plainMessage, DEFAULT_KEY);
        }

        /// <summary>
        /// Reverses EncryptString: Base64-decodes, runs the bytes through a decrypting CryptoStream
        /// that strips the padding at FlushFinalBlock, and decodes the result as UTF-8; input that
        /// is not Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public static string DecryptString(string encryptedBase64, byte[] key) {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.IV = new byte[8];
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, new byte[0]);
            des.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

            byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);
            byte[] plainMessageBytes;

            using (MemoryStream ms = new MemoryStream(encryptedBase64.Length))
            using (CryptoStream encStream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write)) {
                encStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                encStream.FlushFinalBlock();

                plainMessageBytes = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(plainMessageBytes, 0, (int)ms.Length);

                encStream.Close();
            }

            return Encoding.UTF8.GetString(plainMessageBytes);
        }

        public static string DecryptString(string encryptedBase64, string key) {
            return DecryptString(encryptedBase64, Misc.StringToBytes(key));
        }

        public static string DecryptString(string encryptedBase64) {
            return DecryptString(encryptedBase64, DEFAULT_KEY);
        }
    }
}

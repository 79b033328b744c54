/*
 * AES decryptor for bundle bytes, with a matching static Encrypt. Both directions build the key
 * and IV from PasswordDeriveBytes over the same Password and Salt, so data produced by Encrypt can
 * be read back by Decrypt.
 */
using UnityEngine;

using System.IO;
using System.Security.Cryptography;

namespace CoreFoundation.Assets.Bundle {
    [DisplayName("Default Decryptor")]
    public class BundleDefaultDecryptor : IBundleDecryptor
    {
        const string Password = "PASSWORD_PLACEHOLDER";
        static readonly byte[] Salt = new byte [] {
            0, 0, 0, 0, 0, 0, 0, 0
        };

        public byte[] Decrypt(byte[] bytes)
        {
            return AESDecrypt(bytes);
        }

        #region Encrypt
        public static byte[] Encrypt(byte[] datas)
        {
            var aes = new AesManaged();

            // The key is taken first and the IV next from the same derivation stream. AESDecrypt
            // must draw them in the same order and sizes to get the same pair.
            var deriveBytes = new PasswordDeriveBytes(Password, Salt);

            var key    = deriveBytes.GetBytes(aes.KeySize / 8);
            var vector = deriveBytes.GetBytes(aes.BlockSize / 8);

            var encryptor = aes.CreateEncryptor(key, vector);

            using (var memStream = new MemoryStream())
            using (var cryStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
            {
                cryStream.Write(datas, 0, datas.Length);
                // FlushFinalBlock writes the final padded block before the buffer is read; without
                // it the output would be cut short.
                cryStream.FlushFinalBlock();

                return memStream.ToArray();
            }
        }
        #endregion

        #region Decrypt
        private static byte[] AESDecrypt(byte[] datas)
        {
            var aes = new AesManaged();

            var deriveBytes = new PasswordDeriveBytes(Password, Salt);

            var key    = deriveBytes.GetBytes(aes.KeySize / 8);
            var vector = deriveBytes.GetBytes(aes.BlockSize / 8);

            var decryptor = aes.CreateDecryptor(key, vector);

            // Decryption also uses a write-mode CryptoStream: ciphertext goes in, plaintext
            // collects in memStream, and FlushFinalBlock removes the padding.
            using (var memStream = new MemoryStream())
            using (var cryStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Write))
            {
                cryStream.Write(datas, 0, datas.Length);

                cryStream.FlushFinalBlock();

                return memStream.ToArray();
            }
        }
        #endregion
    }
}

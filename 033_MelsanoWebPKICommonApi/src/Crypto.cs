/*
 * AES-CBC encryption with an HMAC-SHA256 tag, packed into one byte array as a 16-byte IV, the
 * 32-byte tag, then the ciphertext. AesDecryptData reads that same layout, checks the tag over the
 * ciphertext before decrypting, and rewraps every failure as a WebPkiException. The tag uses the
 * same key as the cipher.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Melsano.WebPki.CommonApi
{
    public static class Crypto
    {
        /// <summary>
        /// One shared random generator supplies a fresh IV for each message.
        /// </summary>
        static RandomNumberGenerator secureRandom = System.Security.Cryptography.RandomNumberGenerator.Create();

        /// <summary>
        /// The key must be a valid AES size (16, 24 or 32 bytes). With the default PKCS7 padding a
        /// 5-byte message gives 16 bytes of ciphertext, so 64 bytes in all.
        /// </summary>
        public static byte[] AesEncryptMessage(string message, byte[] key)
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            byte[] iv = generateIV();
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Key = key;
                aesAlg.IV = iv;
                byte[] encrypted = null;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(key, iv);
                using (var msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(messageBytes, 0, messageBytes.Length);
                        csEncrypt.Flush();
                    }
                    // Read only after the CryptoStream is disposed, because disposing writes the
                    // final padded block.
                    encrypted = msEncrypt.ToArray();
                }
                // The tag covers only the ciphertext, not the IV.
                var hmac = HmacSha256(encrypted, key);
                using (var ms = new MemoryStream())
                {
                    ms.Write(iv, 0, iv.Length);
                    ms.Write(hmac, 0, hmac.Length);
                    ms.Write(encrypted, 0, encrypted.Length);
                    return ms.ToArray();
                }
            }
        }

        public static byte[] AesDecryptData(byte[] encrypted, byte[] key)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] hmac = new byte[32];
                // Input shorter than 48 bytes gives a negative length here, which throws and is
                // reported as a decrypt error.
                var encryptedMessage = new byte[encrypted.Length - iv.Length - hmac.Length];

                using (MemoryStream ms = new MemoryStream(encrypted))
                {
                    ms.Read(iv, 0, iv.Length);
                    ms.Read(hmac, 0, hmac.Length);
                    ms.Read(encryptedMessage, 0, encryptedMessage.Length);
                }

                // Checked before decryption, so altered data or a wrong key is rejected before any
                // padding is read.
                var calcHmac = HmacSha256(encryptedMessage, key);
                if (!hmac.ByteArraySequenceEqual(calcHmac))
                {
                    throw new System.Exception("HMAC does not match");
                }

                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Mode = CipherMode.CBC;
                    aesAlg.Key = key;
                    aesAlg.IV = iv;
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(key, iv);
                    using (var msDecrypt = new MemoryStream(encryptedMessage))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // The ciphertext length bounds the plaintext, since padding only removes
                        // bytes, so this buffer is always big enough.
                        var data = new byte[encryptedMessage.Length];
                        int count = 0;
                        int totalRead = 0;

                        while ((count = csDecrypt.Read(data, totalRead, data.Length - totalRead)) > 0)
                        {
                            totalRead += count;
                        }

                        // Trims the buffer to the bytes actually read; 16 bytes of ciphertext from
                        // a 5-byte message give 5 here.
                        var workout = new byte[totalRead];
                        Array.Copy(data, workout, totalRead);

                        return workout;
                    }
                }
            }
            catch (System.Exception e)
            {
                // HMAC mismatch, bad padding and malformed input all surface as
                // CommandDecryptError.
                throw new WebPkiException("Error decrypting", e, ErrorCodes.CommandDecryptError);
            }
        }

        public static string AesDecryptMessage(byte[] encrypted, byte[] key)
        {
            // Assumes the plaintext is UTF-8, as AesEncryptMessage writes it.
            return Encoding.UTF8.GetString(AesDecryptData(encrypted, key));
        }

        public static byte[] HmacSha256(byte[] message, byte[] key)
        {
            using (var HMACSHA256 = new HMACSHA256(key))
            {
                return HMACSHA256.ComputeHash(message);
            }
        }

        private static byte[] generateIV()
        {
            byte[] iv = new byte[16];
            secureRandom.GetBytes(iv);
            return iv;
        }
    }
}

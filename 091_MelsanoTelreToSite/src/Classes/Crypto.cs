/*
 * AES helpers. They generate random keys and IVs, wrap streams in GcmCryptoStream for whole or
 * part-wise encryption and decryption, and encrypt or decrypt strings with CBC. Encrypted strings
 * carry their IV at the front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Melsano.TelreTo.Site.Classes {
	public static class Crypto {

		public const int KeySize = 16;
		public const int BlockSize = 16;
		/// <summary>
		/// GCM streams use 12-byte IVs. The string helpers below use BlockSize (16-byte) IVs
		/// instead.
		/// </summary>
		public const int IVSize = 12;

		public static byte[] GenerateKey() {
			var key = new byte[KeySize];
			using (var random = new RNGCryptoServiceProvider()) {
				random.GetBytes(key);
			}
			return key;
		}

		public static byte[] GenerateIV() {
			var iv = new byte[IVSize];
			using (var random = new RNGCryptoServiceProvider()) {
				random.GetBytes(iv);
			}
			return iv;
		}

		public static Stream GetEncryptingStream(Stream plainText, byte[] key, CryptoStreamMode mode, out byte[] iv) {
			iv = Crypto.GenerateIV();
			var aesal = Aes.Create();
			aesal.Key = key;
			// The last argument is a block offset; whole-stream encryption starts at block 0.
			return new GcmCryptoStream(plainText, mode, aesal, iv, 0);
		}

		public static Stream GetEncryptingPartStream(Stream plainText, int partSize, int partNumber, byte[] key, byte[] iv, CryptoStreamMode mode) {
			var aesal = Aes.Create();
			aesal.Key = key;

			// A part size that isn't a whole number of blocks would put the part's start in the
			// middle of a block.
			if (partSize % BlockSize != 0) {
				throw new InvalidOperationException("The part size must be a multiple of " + BlockSize);
			}

			// Example: partSize 32 and partNumber 2 give 2 * (32 / 16) = 4, so this part starts at
			// block 4 with the shared IV.
			var blockNumber = partNumber * (partSize / BlockSize);
			return new GcmCryptoStream(plainText, mode, aesal, iv, blockNumber);
		}

		public static Stream GetDecryptingStream(Stream cipherText, byte[] key, byte[] iv, CryptoStreamMode mode) {
			var aesal = Aes.Create();
			aesal.Key = key;
			return new GcmCryptoStream(cipherText, mode, aesal, iv, 0);
		}

		public static byte[] EncryptString(string s, byte[] key) {
			using (var input = new MemoryStream()) {
				// Output layout is a 16-byte random IV followed by the CBC ciphertext.
				byte[] iv = new byte[Crypto.BlockSize];
				using (var random = new RNGCryptoServiceProvider()) {
					random.GetBytes(iv);
				}
				input.Write(iv, 0, Crypto.BlockSize);

				// cbc doesn't need a tag, so we can't use GcmCryptoStream
				using (var aesal = Aes.Create()) {
					aesal.Key = key;
					aesal.IV = iv;
					aesal.Mode = CipherMode.CBC;
					aesal.Padding = PaddingMode.PKCS7;
					var encryptor = aesal.CreateEncryptor(aesal.Key, aesal.IV);
					// Disposing the CryptoStream writes the final padded block. ToArray below
					// still works after the MemoryStream is closed with it.
					using (var cryptoStream = new CryptoStream(input, encryptor, CryptoStreamMode.Write)) {
						// With PKCS7, a 5-byte UTF-8 string pads to 16 bytes, giving 32 bytes in
						// all with the IV.
						var inBytes = Encoding.UTF8.GetBytes(s);
						cryptoStream.Write(inBytes, 0, inBytes.Length);
					}
				}
				return input.ToArray();
			}
		}

		public static string DecryptString(byte[] encrypted, byte[] key) {
			byte[] raw;
			using (var memStream = new MemoryStream(encrypted)) {
				var iv = new byte[Crypto.BlockSize];
				// Input shorter than 16 bytes has no complete IV and is rejected.
				if (memStream.Read(iv, 0, Crypto.BlockSize) < Crypto.BlockSize) {
					throw new Exception("Unexpected end of stream");
				}

				// cbc doesn't need a tag, so we can't use GcmCryptoStream
				using (var aesal = Aes.Create()) {
					aesal.Key = key;
					aesal.IV = iv;
					aesal.Mode = CipherMode.CBC;
					aesal.Padding = PaddingMode.PKCS7;
					var decryptor = aesal.CreateDecryptor(aesal.Key, aesal.IV);

					using (var outBuffer = new MemoryStream()) {
						// Reads from the current position, which is just after the IV.
						using (var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read)) {
							cryptoStream.CopyTo(outBuffer);
						}
						raw = outBuffer.ToArray();
					}
				}
			}
			return Encoding.UTF8.GetString(raw);
		}
	}
}

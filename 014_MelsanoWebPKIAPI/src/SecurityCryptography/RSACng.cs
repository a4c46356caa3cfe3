using System.IO;
using System.Security.Cryptography;

namespace Melsano.Security.Cryptography
{
	/// <summary>
	/// The paddings WebPKIPrivateKey's CNG decryption asks for.
	/// </summary>
	public enum AsymmetricPaddingMode
	{
		Pkcs1,
		OaepSHA1
	}

	/// <summary>
	/// An RSA CNG key that signs with a hash and decrypts with a padding chosen per instance (over
	/// System.Security.Cryptography.RSACng; CNG runs on Windows only).
	/// </summary>
	public class RSACng
	{
		private readonly System.Security.Cryptography.RSACng rsa;

		public RSACng(CngKey key, int keySize)
		{
			rsa = new System.Security.Cryptography.RSACng(key);
		}

		public CngAlgorithm SignatureHashAlgorithm { get; set; } = CngAlgorithm.Sha256;

		public AsymmetricPaddingMode EncryptionPaddingMode { get; set; }

		private HashAlgorithmName hashName
		{
			get { return new HashAlgorithmName(SignatureHashAlgorithm.Algorithm); }
		}

		public byte[] SignData(byte[] buffer)
		{
			return rsa.SignData(buffer, hashName, RSASignaturePadding.Pkcs1);
		}

		public byte[] SignData(Stream inputStream)
		{
			return rsa.SignData(inputStream, hashName, RSASignaturePadding.Pkcs1);
		}

		public byte[] SignData(byte[] buffer, int offset, int count)
		{
			return rsa.SignData(buffer, offset, count, hashName, RSASignaturePadding.Pkcs1);
		}

		public byte[] SignHash(byte[] hash)
		{
			return rsa.SignHash(hash, hashName, RSASignaturePadding.Pkcs1);
		}

		public bool VerifyData(byte[] data, byte[] signature)
		{
			return rsa.VerifyData(data, signature, hashName, RSASignaturePadding.Pkcs1);
		}

		public bool VerifyHash(byte[] hash, byte[] signature)
		{
			return rsa.VerifyHash(hash, signature, hashName, RSASignaturePadding.Pkcs1);
		}

		public byte[] DecryptValue(byte[] data)
		{
			return rsa.Decrypt(data, EncryptionPaddingMode == AsymmetricPaddingMode.OaepSHA1 ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
		}
	}
}

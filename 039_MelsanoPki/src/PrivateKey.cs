using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Base class of the private keys held in memory (RSA, EC).
	/// </summary>
	public abstract class PrivateKey : IPrivateKey {

		public abstract PKAlgorithm Algorithm { get; }

		internal abstract AsymmetricAlgorithm UnderlyingPrivateKey { get; }

		public abstract ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm);

		public abstract IEncryptionCsp GetEncryptionCsp();

		internal abstract PrivateKeyInfo ExportAsn1();

		internal abstract AsymmetricKeyParameter ExportBC();

		/// <summary>
		/// The key as a PKCS#8 PrivateKeyInfo (DER, unencrypted), the form Decode reads back.
		/// </summary>
		public byte[] Export() {
			return ExportAsn1().GetDerEncoded();
		}

		/// <summary>
		/// Decodes a PKCS#8 PrivateKeyInfo (DER, unencrypted).
		/// </summary>
		public static PrivateKey Decode(byte[] encoded) {
			return GetInstance(BC.Security.PrivateKeyFactory.CreateKey(encoded));
		}

		/// <summary>
		/// Wraps a .NET private key.
		/// </summary>
		public static PrivateKey GetInstance(AsymmetricAlgorithm key) {
			if (key is RSA) {
				return new RSAPrivateKey((RSA)key);
			}
			if (key is ECDsa) {
				return new ECPrivateKey((ECDsa)key);
			}
			throw new NotSupportedException("Private key type not supported: " + key.GetType().Name);
		}

		/// <summary>
		/// Wraps a BouncyCastle private key.
		/// </summary>
		internal static PrivateKey GetInstance(AsymmetricKeyParameter key) {
			if (!key.IsPrivate) {
				throw new ArgumentException("The key is not a private key");
			}
			if (key is RsaPrivateCrtKeyParameters) {
				var privateKey = (RsaPrivateCrtKeyParameters)key;
				var rsa = RSA.Create();
				rsa.ImportParameters(new RSAParameters() {
					Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
					Exponent = privateKey.PublicExponent.ToByteArrayUnsigned(),
					D = pad(privateKey.Exponent, privateKey.Modulus),
					P = pad(privateKey.P, privateKey.Modulus, true),
					Q = pad(privateKey.Q, privateKey.Modulus, true),
					DP = pad(privateKey.DP, privateKey.Modulus, true),
					DQ = pad(privateKey.DQ, privateKey.Modulus, true),
					InverseQ = pad(privateKey.QInv, privateKey.Modulus, true)
				});
				return new RSAPrivateKey(rsa);
			}
			if (key is ECPrivateKeyParameters) {
				return new ECPrivateKey(BC.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(key));
			}
			throw new NotSupportedException("Private key type not supported: " + key.GetType().Name);
		}

		/// <summary>
		/// .NET wants D as long as the modulus and the CRT values half as long.
		/// </summary>
		private static byte[] pad(BC.Math.BigInteger value, BC.Math.BigInteger modulus, bool half = false) {
			var length = (modulus.BitLength + 7) / 8;
			if (half) {
				length = (length + 1) / 2;
			}
			return EcConversions.Pad(value, length);
		}
	}

	/// <summary>
	/// An RSA private key held by a .NET RSA object.
	/// </summary>
	public class RSAPrivateKey : PrivateKey {
		private readonly RSA rsa;

		public RSAPrivateKey(RSA rsa) {
			this.rsa = rsa;
		}

		public override PKAlgorithm Algorithm {
			get { return PKAlgorithm.RSA; }
		}

		internal override AsymmetricAlgorithm UnderlyingPrivateKey {
			get { return rsa; }
		}

		public override ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return new CngRSASignatureCsp(digestAlgorithm, rsa);
		}

		public override IEncryptionCsp GetEncryptionCsp() {
			return new LegacyRSAEncryptionCsp(rsa.ExportParameters(true));
		}

		internal override PrivateKeyInfo ExportAsn1() {
			return BC.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(ExportBC());
		}

		internal override AsymmetricKeyParameter ExportBC() {
			var p = rsa.ExportParameters(true);
			Func<byte[], BC.Math.BigInteger> big = b => new BC.Math.BigInteger(1, b);
			return new RsaPrivateCrtKeyParameters(big(p.Modulus), big(p.Exponent), big(p.D), big(p.P), big(p.Q), big(p.DP), big(p.DQ), big(p.InverseQ));
		}
	}
}

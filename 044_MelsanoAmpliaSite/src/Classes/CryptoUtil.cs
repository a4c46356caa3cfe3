/*
 * Gathers static PKI and crypto helpers: default key-usage sets, PEM header names, digest and
 * signature algorithm choice from a key's algorithm and size, DN and email lookup on certificates,
 * AES-CBC stream encryption, key extraction from X509Certificate2, constant-time byte comparison,
 * OAEP parameter mapping and PEM encoding. The GetSignatureAlgorithm overloads narrow from
 * certificate to public key to algorithm and size. When no digest is given, they fall back on
 * GetRecommendedDigestAlgorithm, which scales the hash with key size. The helpers keep no state
 * beyond read-only defaults, so calls need no order. Unsupported algorithms, lengths or
 * certificate types end in NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using Org.BouncyCastle.Utilities.IO.Pem;
using Melsano.Amplia.Api;
using Melsano.Pki;

namespace Melsano.Amplia.Site.Classes
{
	public static class CryptoUtil
	{
		/// <summary>
		/// CA certificates may only sign certificates and CRLs, and carry both subject and
		/// authority key identifiers.
		/// </summary>
		public static class CACertificateDefaults
		{
			public const bool IncludeSubjectKeyId = true;

			public const bool IncludeAuthorityKeyId = true;

			public static readonly KeyUsage KeyUsage = KeyUsage.KeyCertSign | KeyUsage.CrlSign;
		}

		/// <summary>
		/// End-user certificates get signing, non-repudiation and key encipherment usage, plus
		/// client authentication and email protection extended usage.
		/// </summary>
		public static class EndUserCertificateDefaults
		{
			public static readonly KeyUsage KeyUsage = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment;

			public static readonly ExtendedKeyUsage ExtendedKeyUsage = ExtendedKeyUsage.ClientAuth | ExtendedKeyUsage.EmailProtection;
		}

		/// <summary>
		/// Named-curve OIDs (SEC 2) of the EC keys the cloud key stores support.
		/// </summary>
		public const string SECT_OID_secp256r1 = "1.2.840.10045.3.1.7";
		public const string SECT_OID_secp384r1 = "1.3.132.0.34";

		/// <summary>
		/// Labels for EncodePem, which writes them into the BEGIN and END lines.
		/// </summary>
		public static class PemHeaders
		{
			public const string Certificate = "CERTIFICATE";
			public const string PrivateKey = "PRIVATE KEY";
			public const string EncryptedPrivateKey = "ENCRYPTED PRIVATE KEY";
			public const string PublicKey = "PUBLIC KEY";
			public const string RsaPrivateKey = "RSA PRIVATE KEY";
		}

		public static readonly DigestAlgorithm DefaultDigestAlgorithm = DigestAlgorithm.SHA256;

		/// <summary>
		/// The key size is in bits, so 256 bits is a 32-byte key; the block size is in bytes and
		/// also fixes the IV length at 16 bytes.
		/// </summary>
		public const int AesDefaultKeySize = 256;
		public const int AesBlockSize = 16;

		public static SignatureAlgorithm GetSignatureAlgorithm(PKCertificate signerCert, DigestAlgorithm digestAlgorithm = null)
		{
			return GetSignatureAlgorithm(signerCert.SubjectPublicKey, digestAlgorithm);
		}

		public static SignatureAlgorithm GetSignatureAlgorithm(Melsano.Pki.PublicKey publicKey, DigestAlgorithm digestAlgorithm = null)
		{
			return GetSignatureAlgorithm(publicKey.Algorithm, publicKey.KeySize, digestAlgorithm);
		}

		public static DigestAlgorithm GetRecommendedDigestAlgorithm(Melsano.Pki.PublicKey publicKey)
		{
			return GetRecommendedDigestAlgorithm(publicKey.Algorithm, publicKey.KeySize);
		}

		/// <summary>
		/// Scales the hash with key strength. RSA up to 2048 gives SHA-256, up to 3072 gives
		/// SHA-384, and anything larger gives SHA-512, so RSA 4096 gets SHA-512. EC 256 gives
		/// SHA-256, 384 gives SHA-384 and 521 gives SHA-512.
		/// </summary>
		public static DigestAlgorithm GetRecommendedDigestAlgorithm(PKAlgorithm pkAlgorithm, int keySize)
		{
			if(pkAlgorithm == PKAlgorithm.RSA)
			{
				if(keySize <= 2048)
					return DigestAlgorithm.SHA256;
				if(keySize <= 3072)
					return DigestAlgorithm.SHA384;
				return DigestAlgorithm.SHA512;
			}
			if(pkAlgorithm == PKAlgorithm.EC)
			{
				if(keySize <= 256)
					return DigestAlgorithm.SHA256;
				if(keySize <= 384)
					return DigestAlgorithm.SHA384;
				return DigestAlgorithm.SHA512;
			}
			throw new NotSupportedException($"{pkAlgorithm} is not supported public key algorithm");
		}

		/// <summary>
		/// A digest passed by the caller is used as is; only a null one triggers the
		/// recommendation, which throws for algorithms other than RSA and EC.
		/// </summary>
		public static SignatureAlgorithm GetSignatureAlgorithm(PKAlgorithm pkAlgorithm, int keySize, DigestAlgorithm digestAlgorithm = null)
		{
			if(digestAlgorithm is null)
				digestAlgorithm = GetRecommendedDigestAlgorithm(pkAlgorithm, keySize);
			if(digestAlgorithm == null)
				throw new NotSupportedException("Unsupported public key algorithm: " + pkAlgorithm.Name);

			return pkAlgorithm.GetSignatureAlgorithm(digestAlgorithm);
		}

		/// <summary>
		/// Infers the hash from a digest's byte length, so 32 bytes maps to SHA-256; any other
		/// length throws.
		/// </summary>
		public static DigestAlgorithm GetDigestAlgorithmByLength(int byteLength)
		{
			return byteLength switch
			{
				20 => DigestAlgorithm.SHA1,
				32 => DigestAlgorithm.SHA256,
				48 => DigestAlgorithm.SHA384,
				64 => DigestAlgorithm.SHA512,
				_ => throw new NotSupportedException($"Unsupported hash length: {byteLength}"),
			};
		}

		public static readonly BigInteger SerialNumberCountableLimit = new BigInteger(1000000000);

		/// <summary>
		/// The comparison is strict, so a serial of exactly 1,000,000,000 is not random and
		/// 1,000,000,001 is.
		/// </summary>
		public static bool IsRandomSerialNumber(BigInteger serialNumber)
		{
			return serialNumber > SerialNumberCountableLimit;
		}

		/// <summary>
		/// Public-key certificates give their subject name directly. Attribute certificates must
		/// hold a distinguished name in the holder field, and any other certificate type throws
		/// NotSupportedException.
		/// </summary>
		public static Name GetRequiredSubjectDN(this Certificate cert)
		{
			if(cert is PKCertificate pkCert)
				return pkCert.SubjectName;
			if(cert is AttributeCertificate aCert)
			{
				if(!aCert.HolderName.TryGetName(out var name))
					throw new InvalidOperationException("This attribute certificate's holder field does not contain a distinguished name");

				return name;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Applies the same rule as GetRequiredSubjectDN to the issuer field.
		/// </summary>
		public static Name GetRequiredIssuerDN(this Certificate cert)
		{
			if(cert is PKCertificate pkCert)
				return pkCert.IssuerName;
			if(cert is AttributeCertificate aCert)
			{
				if(!aCert.IssuerName.TryGetName(out var name))
					throw new InvalidOperationException("This attribute certificate's issuer field does not contain a distinguished name");

				return name;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Only public-key certificates yield an email here; every other certificate type gives
		/// null.
		/// </summary>
		public static string GetEmailAddress(this Certificate cert)
		{
			if(cert is PKCertificate pkCert)
				return pkCert.EmailAddress;
			return null;
		}

		/// <summary>
		/// When Value is null or empty, resolves the friendly name across all OID groups instead;
		/// an unknown friendly name makes that lookup throw CryptographicException.
		/// </summary>
		public static string GetValue(this System.Security.Cryptography.Oid oid)
		{
			return !string.IsNullOrEmpty(oid.Value) ?
				oid.Value :
				System.Security.Cryptography.Oid.FromFriendlyName(oid.FriendlyName, OidGroup.All).Value;
		}

		public static List<string> GetDotNetECCurves()
		{
			return new List<string>()
			{
				ECCurve.NamedCurves.nistP256.Oid.Value,
				ECCurve.NamedCurves.nistP384.Oid.Value,
				ECCurve.NamedCurves.nistP521.Oid.Value,
			};
		}

		/// <summary>
		/// Default password-based encryption parameters.
		/// Those are the hard-coded parameters that we have been using.
		/// </summary>
		public static readonly PbeParameters DefaultPbeParameters = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc,
			HashAlgorithmName.SHA256, iterationCount: 200_000);

		/// <summary>
		/// The key must be 16, 24 or 32 bytes and the iv 16 bytes, or the setters throw. PKCS7
		/// padding always adds bytes, so 20 input bytes become 32, and 16 also become 32.
		/// </summary>
		public static void EncryptAes(Stream inStream, byte[] key, byte[] iv, Stream outStream)
		{
			using(Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = key;
				aesAlg.IV = iv;
				aesAlg.Mode = CipherMode.CBC;
				aesAlg.Padding = PaddingMode.PKCS7;

				ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
				// Disposing the CryptoStream writes the final padded block, and leaveOpen keeps
				// outStream usable by the caller afterwards.
				using(CryptoStream csEncrypt = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write, leaveOpen: true))
					inStream.CopyTo(csEncrypt);
			}
		}

		/// <summary>
		/// Reverses EncryptAes with the same key and iv. Padding is stripped from the last block,
		/// where a wrong key or damaged data can raise CryptographicException.
		/// </summary>
		public static void DecryptAes(Stream inStream, byte[] key, byte[] iv, Stream outStream)
		{
			using(Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = key;
				aesAlg.IV = iv;
				aesAlg.Mode = CipherMode.CBC;
				aesAlg.Padding = PaddingMode.PKCS7;

				var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
				using(CryptoStream csDecrypt = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read, leaveOpen: true))
					csDecrypt.CopyTo(outStream);
			}
		}

		/// <summary>
		/// Picks the key type from the certificate's key algorithm OID. RSA and EC are the only
		/// algorithms handled, and a null key result becomes an exception.
		/// </summary>
		public static AsymmetricAlgorithm GetCertificatePublicCsp(this X509Certificate2 cert)
		{
			PKAlgorithm algorithm = PKAlgorithm.GetInstanceByOID(cert.GetKeyAlgorithm());
			if(algorithm == PKAlgorithm.RSA)
				return cert.GetRSAPublicKey() ?? throw new Exception("GetRSAPublicKey() returned null");

			if(algorithm == PKAlgorithm.EC)
				return cert.GetECDsaPublicKey() ?? throw new Exception("GetECDsaPublicKey() returned null");

			throw new NotSupportedException($"Public key algorithm not supported: {algorithm}");
		}

		/// <summary>
		/// Mirrors GetCertificatePublicCsp for the private key, which the certificate must hold for
		/// the RSA or ECDsa getter to return non-null.
		/// </summary>
		public static AsymmetricAlgorithm GetCertificatePrivateCsp(this X509Certificate2 cert)
		{
			PKAlgorithm algorithm = PKAlgorithm.GetInstanceByOID(cert.GetKeyAlgorithm());
			if(algorithm == PKAlgorithm.RSA)
				return cert.GetRSAPrivateKey() ?? throw new Exception("GetRSAPrivateKey() returned null");

			if(algorithm == PKAlgorithm.EC)
				return cert.GetECDsaPrivateKey() ?? throw new Exception("GetECDsaPrivateKey() returned null");

			throw new NotSupportedException($"Public key algorithm not supported: {algorithm}");
		}

		/// <summary>
		/// The attributes stop the JIT from inlining or optimizing the loop, so it keeps visiting
		/// all length bytes. An index past either array throws IndexOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static bool ByteArraysEqual(byte[] a, int aOffset, byte[] b, int bOffset, int length)
		{
			// compare all of the bytes to be safe from timing attacks
			var result = true;
			for(var i = 0; i < length; i++)
				result &= a[aOffset + i] == b[bOffset + i];
			return result;
		}

		/// <summary>
		/// Arrays of different lengths never compare equal.
		/// </summary>
		public static bool ByteArraysEqual(byte[] a, byte[] b) => a.Length == b.Length && ByteArraysEqual(a, 0, b, 0, a.Length);

		/// <summary>
		/// Only the four RSA-OAEP variants map to parameters; any other value throws.
		/// </summary>
		public static EncryptionParameters GetEncryptionParameters(EncryptionAlgorithms algorithm)
		{
			return algorithm switch
			{
				EncryptionAlgorithms.RsaOaep_Sha1 => RSAEncryption.OaepSHA1,
				EncryptionAlgorithms.RsaOaep_Sha256 => RSAEncryption.OaepSHA256,
				EncryptionAlgorithms.RsaOaep_Sha384 => RSAEncryption.OaepSHA384,
				EncryptionAlgorithms.RsaOaep_Sha512 => RSAEncryption.OaepSHA512,
				_ => throw new NotSupportedException($"Encryption algorithm not supported: {algorithm}"),
			};
		}

		/// <summary>
		/// Produces base64 content between BEGIN and END lines, such as a certificate when header
		/// is PemHeaders.Certificate.
		/// </summary>
		public static string EncodePem(string header, byte[] content)
		{
			using(var sw = new StringWriter())
			{
				var pemWriter = new PemWriter(sw);
				pemWriter.WriteObject(new PemObject(header, content));

				return sw.ToString();
			}
		}
	}
}

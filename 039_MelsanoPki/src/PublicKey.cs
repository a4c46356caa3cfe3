using System;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Base class of the public keys (RSA, DSA, EC).
	/// </summary>
	public abstract class PublicKey {
		/// <summary>
		/// The contents of the subjectPublicKey BIT STRING, when the key was decoded.
		/// </summary>
		private byte[] keyData;

		protected PublicKey(byte[] keyData) {
			this.keyData = keyData;
		}

		public abstract PKAlgorithm Algorithm { get; }

		public abstract int KeySize { get; }

		/// <summary>
		/// The contents of the subjectPublicKey BIT STRING (used e.g. for OCSP issuer key hashes).
		/// </summary>
		public byte[] GetKeyData() {
			if (keyData == null) {
				keyData = GetAsn1().PublicKeyData.GetBytes();
			}
			return keyData;
		}

		/// <summary>
		/// The key as a .NET object (RSA keys only).
		/// </summary>
		internal virtual AsymmetricAlgorithm Key => null;

		internal virtual SubjectPublicKeyInfo GetAsn1() {
			throw new NotSupportedException("Encoding of " + Algorithm.Name + " public keys is not supported");
		}

		/// <summary>
		/// The SubjectPublicKeyInfo (DER), the form Decode reads back.
		/// </summary>
		public byte[] GetEncodedValue() {
			return GetAsn1().GetDerEncoded();
		}

		/// <summary>
		/// The SubjectPublicKeyInfo as PEM ("PUBLIC KEY").
		/// </summary>
		public string GetPemEncoded() {
			return PkiUtil.EncodePem(PemObjects.PublicKey, GetEncodedValue());
		}

		internal static PublicKey GetInstance(SubjectPublicKeyInfo keyInfo) {
			var oid = keyInfo.Algorithm.Algorithm.Id;
			var keyData = keyInfo.PublicKeyData.GetBytes();
			if (oid == Oids.RSA) {
				var rsa = RsaPublicKeyStructure.GetInstance(keyInfo.ParsePublicKey());
				return new RSAPublicKey(new RSAParameters() {
					Modulus = rsa.Modulus.ToByteArrayUnsigned(),
					Exponent = rsa.PublicExponent.ToByteArrayUnsigned()
				}, keyData);
			}
			if (oid == Oids.EC) {
				return ECPublicKey.GetInstance(keyInfo);
			}
			if (oid == Oids.DSA) {
				return DSAPublicKey.GetInstance(DsaParameter.GetInstance(keyInfo.Algorithm.Parameters), DerInteger.GetInstance(keyInfo.ParsePublicKey()));
			}
			throw new NotSupportedException("Public key algorithm not supported: " + oid);
		}

		/// <summary>
		/// The public part of a .NET key.
		/// </summary>
		/// <summary>
		/// A CSP that verifies signatures made with this key and the given digest.
		/// </summary>
		public virtual ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return Algorithm.GetSignatureAlgorithm(digestAlgorithm).GetCsp(this);
		}

		public bool VerifyHash(DigestAlgorithm digestAlgorithm, byte[] hash, byte[] signature) {
			return GetSignatureCsp(digestAlgorithm).VerifyHash(hash, signature);
		}

		/// <summary>
		/// Whether both are the same key (same algorithm and key data).
		/// </summary>
		public bool IsEquivalent(PublicKey other) {
			return other != null && Algorithm == other.Algorithm && GetKeyData().SequenceEqual(other.GetKeyData());
		}

		/// <summary>
		/// Decodes a SubjectPublicKeyInfo given in PEM or in Base64.
		/// </summary>
		public static PublicKey Decode(string content) {
			var base64 = string.Concat(content.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("-----")));
			return Decode(Convert.FromBase64String(base64));
		}

		public static PublicKey Decode(byte[] encoded) {
			return GetInstance(SubjectPublicKeyInfo.GetInstance(encoded));
		}

		public bool VerifyData(DigestAlgorithm digestAlgorithm, byte[] data, byte[] signature) {
			return GetSignatureCsp(digestAlgorithm).VerifyData(data, signature);
		}

		/// <summary>
		/// A CSP that encrypts with this key (RSA keys only).
		/// </summary>
		public virtual IEncryptionCsp GetEncryptionCsp() {
			throw new NotSupportedException("Encryption with " + Algorithm.Name + " public keys is not supported");
		}

		public static PublicKey GetInstance(AsymmetricAlgorithm key) {
			if (key is RSA) {
				return new RSAPublicKey(((RSA)key).ExportParameters(false));
			}
			if (key is ECDsa) {
				return new ECPublicKey(((ECDsa)key).ExportParameters(false));
			}
			throw new NotSupportedException("Key type not supported: " + key.GetType().Name);
		}
	}

	/// <summary>
	/// An RSA public key.
	/// </summary>
	public class RSAPublicKey : PublicKey {
		private readonly RSAParameters rsaParameters;

		public RSAPublicKey(RSAParameters parameters) : this(parameters, null) {
		}

		/// <summary>
		/// A key from its modulus and public exponent (unsigned big-endian).
		/// </summary>
		public RSAPublicKey(byte[] modulus, byte[] exponent) : this(new RSAParameters() { Modulus = modulus, Exponent = exponent }) {
		}

		internal RSAPublicKey(RSAParameters parameters, byte[] keyData) : base(keyData) {
			// Only the public part is kept.
			this.rsaParameters = new RSAParameters() { Modulus = parameters.Modulus, Exponent = parameters.Exponent };
		}

		public override PKAlgorithm Algorithm {
			get { return PKAlgorithm.RSA; }
		}

		public RSAParameters RSAParameters {
			get { return rsaParameters; }
		}

		public override int KeySize {
			get { return new BC.Math.BigInteger(1, rsaParameters.Modulus).BitLength; }
		}

		public override IEncryptionCsp GetEncryptionCsp() {
			return new LegacyRSAEncryptionCsp(this);
		}

		internal override AsymmetricAlgorithm Key {
			get {
				var csp = new RSACryptoServiceProvider();
				csp.ImportParameters(rsaParameters);
				return csp;
			}
		}

		internal override SubjectPublicKeyInfo GetAsn1() {
			var structure = new RsaPublicKeyStructure(new BC.Math.BigInteger(1, rsaParameters.Modulus), new BC.Math.BigInteger(1, rsaParameters.Exponent));
			return new SubjectPublicKeyInfo(new AlgorithmIdentifier(new DerObjectIdentifier(Oids.RSA), DerNull.Instance), structure.ToAsn1Object());
		}
	}
}

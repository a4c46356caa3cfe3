/*
 * Adds elliptic-curve keys and ECDSA signing to the PKI layer. A signature algorithm maps one
 * digest to its OID and XML URI. It also returns a signer for an EC public key, which wraps a .NET
 * ECDsa and converts between .NET's r||s signature form and the form handled by ECDsaEncoding. The
 * key algorithm builds an X9.62 AlgorithmIdentifier from BouncyCastle or .NET curve data. Private
 * keys wrap ECDsa and export to PKCS#8 or BouncyCastle parameters. Public keys hold ECParameters:
 * they are read from SubjectPublicKeyInfo or from a raw point, compared by curve and point, and
 * written back to SubjectPublicKeyInfo.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using BCAsym = Org.BouncyCastle.Security;

using Melsano.Pki.Asn1;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	///  ECC signature algorithm
	/// </summary>
	internal class ECDsaSignatureAlgorithm : SignatureAlgorithm {

		/// <summary>
		/// The single setting from which Name, Oid, XmlUri and every signer handed out are derived.
		/// </summary>
		protected DigestAlgorithm digestAlgorithm;

		public ECDsaSignatureAlgorithm(DigestAlgorithm digestAlgorithm) {
			this.digestAlgorithm = digestAlgorithm;
		}

		public override string Name {
			get { return digestAlgorithm.Name + t.A(-285348776); }
		}

		public override string Oid {
			get {
				// Only SHA-1, SHA-256, SHA-384 and SHA-512 are mapped. Any other digest throws
				// here, and GetAsn1 throws with it because it reads this property.
				if (digestAlgorithm == DigestAlgorithm.SHA1) return Oids.ECDsaWithSHA1;
				if (digestAlgorithm == DigestAlgorithm.SHA256) return Oids.ECDsaWithSHA256;
				if (digestAlgorithm == DigestAlgorithm.SHA384) return Oids.ECDsaWithSHA384;
				if (digestAlgorithm == DigestAlgorithm.SHA512) return Oids.ECDsaWithSHA512;
				throw new NotSupportedException();
			}
		}

		public override string XmlUri {
			get {
				if (digestAlgorithm == DigestAlgorithm.SHA1) return t.A(-285347926);
				if (digestAlgorithm == DigestAlgorithm.SHA256) return t.A(-285347950);
				if (digestAlgorithm == DigestAlgorithm.SHA384) return t.A(-285347876);
				if (digestAlgorithm == DigestAlgorithm.SHA512) return t.A(-285348090);
				throw new NotSupportedException();
			}
		}

		public override DigestAlgorithm DigestAlgorithm {
			get { return digestAlgorithm; }
		}

		public override PKAlgorithm PKAlgorithm {
			get { return PKAlgorithm.EC; }
		}

		/// <summary>
		/// Only EC public keys are accepted. The signer returned can sign only when the key's
		/// parameters also hold the private scalar D.
		/// </summary>
		public override ISignatureCsp GetCsp(PublicKey publicKey) {
			ECPublicKey ecPublicKey = publicKey as ECPublicKey;
			if (ecPublicKey != null) {
				return new ECDsaSignatureCsp(digestAlgorithm, ecPublicKey);
			} else {
				throw new NotSupportedException(t.A(-285348032) + publicKey.GetType().Name);
			}
		}

		/// <summary>
		/// The identifier carries just the OID, with no parameters field.
		/// </summary>
		internal override AlgorithmIdentifier GetAsn1() {
			return new AlgorithmIdentifier(new DerObjectIdentifier(Oid));
		}

	}

	/// <summary>
	/// The sign methods turn .NET's r||s output into the encoded form. The verify methods decode
	/// the other way, using fieldLength to size r and s.
	/// </summary>
	internal class ECDsaSignatureCsp : ISignatureCsp {
		private readonly DigestAlgorithm digestAlgorithm;
		private readonly bool canSign;
		private readonly ECDsa ecc;
		/// <summary>
		/// Byte length of one curve coordinate. A P-256 key has 32-byte coordinates, so this is 32.
		/// </summary>
		private readonly int fieldLength;

		/// <summary>
		/// Shared by the public constructors; it sets only the digest.
		/// </summary>
		private ECDsaSignatureCsp(DigestAlgorithm digestAlgorithm) {
			this.digestAlgorithm = digestAlgorithm;
		}

		public ECDsaSignatureCsp(DigestAlgorithm digestAlgorithm, ECPublicKey publicKey) : this(digestAlgorithm) {
			ecc = ECDsa.Create(publicKey.ECParameters);
			// Signing is allowed only when the parameters include the private scalar D.
			canSign = publicKey.ECParameters.D != null;
			// The length is taken from the X coordinate as given, so it is only right if X was
			// supplied at its full width.
			fieldLength = publicKey.ECParameters.Q.X.Length;
		}

		public ECDsaSignatureCsp(DigestAlgorithm digestAlgorithm, ECDsa ecDsa) : this(digestAlgorithm) {
			ecc = ecDsa;
			// Assumed true without checking that the ECDsa instance holds a private key;
			// ECPrivateKey is the caller that relies on this.
			canSign = true;
			// The coordinate length comes from the key size in bits, converted by ECDsaEncoding.
			fieldLength = Asn1.ECDsaEncoding.GetFieldLength(ecDsa.KeySize);
		}

		public ECDsaSignatureCsp(DigestAlgorithm digestAlgorithm, ECParameters parameters) : this(digestAlgorithm) {
			ecc = ECDsa.Create(parameters);
			canSign = parameters.D != null;
			fieldLength = parameters.Q.X.Length;
		}

		public bool CanSign {
			get { return canSign; }
		}

		public byte[] SignData(byte[] data) {
			// .NET returns the signature as r||s, so it is re-encoded before being returned.
			byte[] netSignature = ecc.SignData(data, digestAlgorithm.HashAlgorithmName);
			return Asn1.ECDsaEncoding.EncodeX509Signature(netSignature);
		}

		public byte[] SignData(Stream stream) {
			byte[] netSignature = ecc.SignData(stream, digestAlgorithm.HashAlgorithmName);
			return Asn1.ECDsaEncoding.EncodeX509Signature(netSignature);
		}

		public byte[] SignData(byte[] data, int offset, int count) {
			byte[] netSignature = ecc.SignData(data, offset, count, digestAlgorithm.HashAlgorithmName);
			return Asn1.ECDsaEncoding.EncodeX509Signature(netSignature);
		}

		public byte[] SignHash(byte[] hash) {
			// The digest setting is not used here: the hash is signed exactly as passed.
			byte[] netSignature = ecc.SignHash(hash);
			return Asn1.ECDsaEncoding.EncodeX509Signature(netSignature);
		}

		public bool VerifyData(byte[] data, byte[] signature) {
			byte[] netSignature;
			// A signature that cannot be decoded makes verification return false instead of
			// throwing.
			if (!Asn1.ECDsaEncoding.TryDecodeX509Signature(signature, fieldLength, out netSignature)) {
				return false;
			}
			return ecc.VerifyData(data, netSignature, digestAlgorithm.HashAlgorithmName);
		}

		public bool VerifyHash(byte[] hash, byte[] signature) {
			byte[] netSignature;
			if (!Asn1.ECDsaEncoding.TryDecodeX509Signature(signature, fieldLength, out netSignature)) {
				return false;
			}
			return ecc.VerifyHash(hash, netSignature);
		}
	}

	/// <summary>
	///  ECC PK Algorithm
	/// </summary>
	public class ECPKAlgorithm : PKAlgorithm {
		public override string Name {
			get { return t.A(-285403694); }
		}

		public override string Oid {
			get { return Oids.EC; }
		}

		public override SignatureAlgorithm GetSignatureAlgorithm(DigestAlgorithm digestAlgorithm) {
			return new ECDsaSignatureAlgorithm(digestAlgorithm);
		}

		/// <summary>
		/// X962Parameters pass through unchanged. A .NET ECCurve is converted: a named curve
		/// becomes its OID and an explicit curve becomes full X9ECParameters. Any other curve kind
		/// throws NotSupportedException. Any other argument type, including null, throws
		/// ArgumentException.
		/// </summary>
		internal override AlgorithmIdentifier GetAsn1(object domainParameters) {
			X962Parameters x962Parameters;
			if (domainParameters is X962Parameters) {
				x962Parameters = (X962Parameters) domainParameters;
			} else if (domainParameters is System.Security.Cryptography.ECCurve) {
				System.Security.Cryptography.ECCurve curve = (System.Security.Cryptography.ECCurve) domainParameters;
				if (curve.IsNamed) {
					x962Parameters = new X962Parameters(new DerObjectIdentifier(Extensions.GetValue(curve.Oid)));
				} else if (curve.IsExplicit) {
					ECDomainParameters bcparams = curve.ToBC();
					// The generator is written uncompressed (false is the compressed flag),
					// together with order, cofactor and seed from the BouncyCastle conversion.
					x962Parameters = new X962Parameters(new X9ECParameters(bcparams.Curve, new X9ECPoint(bcparams.G, false), bcparams.N, bcparams.H, bcparams.GetSeed()));
				} else {
					throw new NotSupportedException(t.A(-285348170));
				}
			} else {
				throw new ArgumentException(t.A(-285348104), t.A(-285348293));
			}
			return new AlgorithmIdentifier(new DerObjectIdentifier(Oids.EC), x962Parameters);
		}

	}

	/// <summary>
	///  ECC Private Key
	/// </summary>
	public class ECPrivateKey : PrivateKey {
		private readonly ECDsa ecDsa;

		public ECPrivateKey(ECDsa ecDsa) {
			this.ecDsa = ecDsa;
		}

		public ECPrivateKey(System.Security.Cryptography.ECParameters ecParameters) {
			this.ecDsa = ECDsa.Create();
			this.ecDsa.ImportParameters(ecParameters);
		}

		/// <summary>
		/// BouncyCastle parses the PKCS#8 structure and the result is converted to .NET parameters.
		/// When the algorithm parameters name a curve, the curve is rebuilt from that OID before
		/// import.
		/// </summary>
		internal ECPrivateKey(PrivateKeyInfo epki) {
			X962Parameters parameters = X962Parameters.GetInstance(epki.PrivateKeyAlgorithm.Parameters);
			var ecparams = ((ECPrivateKeyParameters) BCAsym.PrivateKeyFactory.CreateKey(epki)).ToNet();
			if (parameters.IsNamedCurve) {
				ecparams.Curve = System.Security.Cryptography.ECCurve.CreateFromValue(((DerObjectIdentifier)parameters.Parameters).Id);
			}
			this.ecDsa = ECDsa.Create();
			this.ecDsa.ImportParameters(ecparams);
		}

		public override PKAlgorithm Algorithm {
			get { return PKAlgorithm.EC; }
		}

		internal override AsymmetricAlgorithm UnderlyingPrivateKey {
            get { return ecDsa; }
        }

		public override ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return new ECDsaSignatureCsp(digestAlgorithm, ecDsa);
		}

		public override IEncryptionCsp GetEncryptionCsp() {
			throw new NotSupportedException(t.A(-285348298));
		}

		/// <summary>
		/// Exports with the private part so D is available. The curve goes into the outer
		/// AlgorithmIdentifier, which is why the inner structure gets null parameters.
		/// </summary>
		internal override PrivateKeyInfo ExportAsn1() {
			var parameters = ecDsa.ExportParameters(true);
			var oid = PKAlgorithm.EC.GetAsn1(parameters.Curve);
			byte[] publicKey = parameters.Q.ToBC(parameters.Curve).GetEncoded();
			// Sign 1 makes BouncyCastle read D as an unsigned big-endian value, so a leading byte
			// with its high bit set is not taken as negative.
			ECPrivateKeyStructure keyStruct = new ECPrivateKeyStructure(ecDsa.KeySize, new BC.Math.BigInteger(1, parameters.D), new DerBitString(publicKey), null);
			return new PrivateKeyInfo(oid, keyStruct.ToAsn1Object());
		}

		/// <summary>
		/// Includes the private scalar, because true is passed to ExportParameters.
		/// </summary>
		internal override AsymmetricKeyParameter ExportBC() {
			return ecDsa.ExportParameters(true).ToBCPrivateKey();
		}

	}

	/// <summary>
	///  ECC Public Key
	/// </summary>
	public class ECPublicKey : PublicKey {
		private ECParameters ecParameters;
		/// <summary>
		/// Cached after the first KeySize call; null means not yet computed.
		/// </summary>
		private int? keySize;

		public ECPublicKey(ECParameters parameters) : this(parameters, null) {
		}

		internal ECPublicKey(ECParameters parameters, byte[] keyData) : base(keyData) {
			Init(parameters);
		}

		public override PKAlgorithm Algorithm {
			get { return PKAlgorithm.EC; }
		}

		public override int KeySize {
			get {
				if (keySize == null) {
					// Computed once as the curve's field size in bits through BouncyCastle. A
					// P-256 key gives 256.
					keySize = ECParameters.Curve.ToBC().Curve.FieldSize;
				}
				return keySize.Value;
			}
		}

		/// <summary>
		/// A named curve is recreated from its OID, and an inline parameter sequence is converted
		/// from BouncyCastle's parsed parameters. Any other form throws. No key bytes are passed
		/// on, so the base class receives null.
		/// </summary>
		internal static ECPublicKey GetInstance(SubjectPublicKeyInfo keyInfo) {
			X962Parameters parameters = X962Parameters.GetInstance(keyInfo.Algorithm.Parameters);
			ECPublicKeyParameters publicKeyParameters = (ECPublicKeyParameters) BCAsym.PublicKeyFactory.CreateKey(keyInfo);
			System.Security.Cryptography.ECCurve curve;
			if (parameters.IsNamedCurve) {
				curve = System.Security.Cryptography.ECCurve.CreateFromValue(((DerObjectIdentifier) parameters.Parameters).Id);
			} else if (parameters.Parameters is Asn1Sequence) {
				curve = publicKeyParameters.Parameters.ToNet();
			} else {
				throw new NotSupportedException(t.A(-285348170));
			}
			return new ECPublicKey(new System.Security.Cryptography.ECParameters() {
				Curve = curve,
				Q = publicKeyParameters.Q.ToNet()
			});
		}

		/// <summary>
		/// A key from its point in uncompressed form (0x04 || X || Y) on the named curve of the OID.
		/// When strict, a point not on the curve is refused.
		/// </summary>
		public static ECPublicKey CreateFromQ(byte[] q, string curveOid, bool strict = true) {
			// The point must start with 0x04 and have odd length, so X and Y split evenly. For
			// P-256, a 65-byte point gives coordinateLength (65-1)/2 = 32: X is bytes 1 to 32 and
			// Y is bytes 33 to 64.
			if (q == null || q.Length < 3 || q[0] != 0x04 || q.Length % 2 == 0) {
				throw new ArgumentException("The EC point must be uncompressed (0x04 || X || Y)", nameof(q));
			}
			var coordinateLength = (q.Length - 1) / 2;
			var parameters = new System.Security.Cryptography.ECParameters() {
				Curve = System.Security.Cryptography.ECCurve.CreateFromValue(curveOid),
				Q = new System.Security.Cryptography.ECPoint() {
					X = q.Skip(1).Take(coordinateLength).ToArray(),
					Y = q.Skip(1 + coordinateLength).ToArray()
				}
			};
			// An invalid point makes ImportParameters throw. With strict off, the point is stored
			// without any check.
			if (strict) {
				// Importing checks that the point lies on the curve.
				using (var ecdsa = System.Security.Cryptography.ECDsa.Create()) {
					ecdsa.ImportParameters(parameters);
				}
			}
			return new ECPublicKey(parameters);
		}

		/// <summary>
		/// The struct itself is returned as a copy, but its byte arrays are the same instances held
		/// by this key.
		/// </summary>
		public System.Security.Cryptography.ECParameters ECParameters {
			get { return ecParameters; }
		}

		private void Init(System.Security.Cryptography.ECParameters parameters) {
			this.ecParameters = parameters;
		}

		/// <summary>
		///  Finds whether this public key is the same as the "other" parameter.
		/// </summary>
		public bool IsEquivalent(ECPublicKey other) {
			// A null argument throws rather than returning false.
			if (other == null) throw new ArgumentNullException(t.A(-285348249));
			return curvesAreEquivalent(ECParameters.Curve, other.ECParameters.Curve) && pointsAreEquivalent(ECParameters.Q, other.ECParameters.Q);
		}

		/// <summary>
		/// Validate throws on an inconsistent curve instead of returning false. Curve types must
		/// match first, so a named curve and an explicit description of the same curve are not
		/// equivalent. Curves that are neither named nor explicit are compared by type alone.
		/// </summary>
		private static bool curvesAreEquivalent(System.Security.Cryptography.ECCurve a, System.Security.Cryptography.ECCurve b) {
			a.Validate();
			b.Validate();
			if (a.CurveType != b.CurveType) return false;
			if (a.IsNamed) {
				// Named curves are compared only by OID value, not by friendly name.
				if (a.Oid.GetValue() != b.Oid.GetValue()) return false;
			} else if (a.IsExplicit) {
				if (!a.A.ByteArraySequenceEqual(b.A)) return false;
				if (!a.B.ByteArraySequenceEqual(b.B)) return false;
				if (!pointsAreEquivalent(a.G, b.G)) return false;
				if (!a.Order.ByteArraySequenceEqual(b.Order)) return false;
				if (!a.Cofactor.ByteArraySequenceEqual(b.Cofactor)) return false;
				// Prime or polynomial is checked according to the curve's field type.
				if (a.IsPrime && !a.Prime.ByteArraySequenceEqual(b.Prime)) return false;
				if (a.IsCharacteristic2 && !a.Polynomial.ByteArraySequenceEqual(b.Polynomial)) return false;
			}
			return true;
		}

		private static bool pointsAreEquivalent(System.Security.Cryptography.ECPoint a, System.Security.Cryptography.ECPoint b) {
			return a.X.ByteArraySequenceEqual(b.X) && a.Y.ByteArraySequenceEqual(b.Y);
		}

		/// <summary>
		/// The point is encoded through BouncyCastle on the key's curve, and the
		/// AlgorithmIdentifier carries the curve parameters built by ECPKAlgorithm.GetAsn1.
		/// </summary>
		internal override SubjectPublicKeyInfo GetAsn1() {
			BC.Math.EC.ECPoint q = ECParameters.Q.ToBC(ECParameters.Curve);
			return new SubjectPublicKeyInfo(PKAlgorithm.EC.GetAsn1(ECParameters.Curve), q.GetEncoded());
		}

	}

}

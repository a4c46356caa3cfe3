using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// A signature algorithm: a public-key algorithm combined with a digest algorithm.
	/// </summary>
	public abstract class SignatureAlgorithm {

		public static readonly SignatureAlgorithm MD5WithRSA = new RSASignatureAlgorithm(DigestAlgorithm.MD5);
		public static readonly SignatureAlgorithm SHA1WithRSA = new RSASignatureAlgorithm(DigestAlgorithm.SHA1);
		public static readonly SignatureAlgorithm SHA256WithRSA = new RSASignatureAlgorithm(DigestAlgorithm.SHA256);
		public static readonly SignatureAlgorithm SHA384WithRSA = new RSASignatureAlgorithm(DigestAlgorithm.SHA384);
		public static readonly SignatureAlgorithm SHA512WithRSA = new RSASignatureAlgorithm(DigestAlgorithm.SHA512);
		public static readonly SignatureAlgorithm SHA1WithDSA = new DSASignatureAlgorithm(DigestAlgorithm.SHA1);
		public static readonly SignatureAlgorithm SHA256WithDSA = new DSASignatureAlgorithm(DigestAlgorithm.SHA256);
		public static readonly SignatureAlgorithm SHA256WithECDsa = new ECDsaSignatureAlgorithm(DigestAlgorithm.SHA256);

		public abstract string Name { get; }
		public abstract string Oid { get; }
		public abstract string XmlUri { get; }
		public abstract DigestAlgorithm DigestAlgorithm { get; }
		public abstract PKAlgorithm PKAlgorithm { get; }
		public abstract ISignatureCsp GetCsp(PublicKey publicKey);
		internal abstract BC.Asn1.X509.AlgorithmIdentifier GetAsn1();

		/// <summary>
		/// Every algorithm that can be looked up by OID or XML URI.
		/// </summary>
		private static IEnumerable<SignatureAlgorithm> getKnownAlgorithms() {
			foreach (var alg in new[] { MD5WithRSA, SHA1WithRSA, SHA256WithRSA, SHA384WithRSA, SHA512WithRSA }) {
				yield return alg;
			}
			foreach (var digest in new[] { DigestAlgorithm.SHA1, DigestAlgorithm.SHA256, DigestAlgorithm.SHA384, DigestAlgorithm.SHA512 }) {
				yield return new ECDsaSignatureAlgorithm(digest);
			}
			foreach (var digest in new[] { DigestAlgorithm.SHA1, DigestAlgorithm.SHA256 }) {
				yield return new DSASignatureAlgorithm(digest);
			}
		}

		/// <summary>
		/// The RSA algorithms whose digest is safe (SHA-256 and up, per DigestAlgorithm.GetSafeAlgorithms).
		/// </summary>
		public static List<SignatureAlgorithm> GetSafeAlgorithms() {
			return DigestAlgorithm.GetSafeAlgorithms().Select(d => GetWithRSA(d)).ToList();
		}

		public static SignatureAlgorithm GetWithRSA(DigestAlgorithm digestAlgorithm) {
			return PKAlgorithm.RSA.GetSignatureAlgorithm(digestAlgorithm);
		}

		public static SignatureAlgorithm GetInstanceByOid(string oid) {
			if (oid == Oids.SHA1WithRSAOiw) {
				return SHA1WithRSA;
			}
			var alg = getKnownAlgorithms().FirstOrDefault(a => {
				try { return a.Oid == oid; } catch (NotSupportedException) { return false; }
			});
			if (alg == null) {
				throw new NotSupportedException("Signature algorithm not supported: " + oid);
			}
			return alg;
		}

		public static SignatureAlgorithm GetInstanceByXmlUri(string xmlUri) {
			var alg = getKnownAlgorithms().FirstOrDefault(a => {
				try { return a.XmlUri == xmlUri; } catch (NotSupportedException) { return false; }
			});
			if (alg == null) {
				throw new NotSupportedException("Signature algorithm not supported: " + xmlUri);
			}
			return alg;
		}

		internal static SignatureAlgorithm GetInstance(BC.Asn1.X509.AlgorithmIdentifier algId) {
			// RSASSA-PSS and other algorithms with parameters are not known here.
			return GetInstanceByOid(algId.Algorithm.Id);
		}

		/// <summary>
		/// Verifies a signature on the given data with the given public key.
		/// </summary>
		public bool VerifyData(PublicKey publicKey, byte[] data, byte[] signature) {
			return GetCsp(publicKey).VerifyData(data, signature);
		}

		public override string ToString() {
			return Name;
		}

		public static bool operator ==(SignatureAlgorithm a, SignatureAlgorithm b) {
			if (ReferenceEquals(a, b)) {
				return true;
			}
			if ((object)a == null || (object)b == null) {
				return false;
			}
			return a.PKAlgorithm == b.PKAlgorithm && a.DigestAlgorithm == b.DigestAlgorithm;
		}

		public static bool operator !=(SignatureAlgorithm a, SignatureAlgorithm b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return obj is SignatureAlgorithm && this == (SignatureAlgorithm)obj;
		}

		public override int GetHashCode() {
			return PKAlgorithm.GetHashCode() ^ DigestAlgorithm.GetHashCode();
		}
	}

	internal class RSASignatureAlgorithm : SignatureAlgorithm {
		private readonly DigestAlgorithm digestAlgorithm;

		internal RSASignatureAlgorithm(DigestAlgorithm digestAlgorithm) {
			this.digestAlgorithm = digestAlgorithm;
		}

		public override string Name {
			get { return digestAlgorithm.Name + " with RSA"; }
		}

		public override string Oid {
			get {
				if (digestAlgorithm == DigestAlgorithm.MD5) return Oids.MD5WithRSA;
				if (digestAlgorithm == DigestAlgorithm.SHA1) return Oids.SHA1WithRSA;
				if (digestAlgorithm == DigestAlgorithm.SHA256) return Oids.SHA256WithRSA;
				if (digestAlgorithm == DigestAlgorithm.SHA384) return Oids.SHA384WithRSA;
				if (digestAlgorithm == DigestAlgorithm.SHA512) return Oids.SHA512WithRSA;
				throw new NotSupportedException();
			}
		}

		public override string XmlUri {
			get {
				if (digestAlgorithm == DigestAlgorithm.MD5) return "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
				if (digestAlgorithm == DigestAlgorithm.SHA1) return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
				if (digestAlgorithm == DigestAlgorithm.SHA256) return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
				if (digestAlgorithm == DigestAlgorithm.SHA384) return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
				if (digestAlgorithm == DigestAlgorithm.SHA512) return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
				throw new NotSupportedException();
			}
		}

		public override DigestAlgorithm DigestAlgorithm {
			get { return digestAlgorithm; }
		}

		public override PKAlgorithm PKAlgorithm {
			get { return PKAlgorithm.RSA; }
		}

		public override ISignatureCsp GetCsp(PublicKey publicKey) {
			if (publicKey is RSAPublicKey) {
				return new CngRSASignatureCsp(digestAlgorithm, (RSAPublicKey)publicKey);
			}
			throw new NotSupportedException("An RSA signature needs an RSA public key, not " + publicKey.GetType().Name);
		}

		internal override BC.Asn1.X509.AlgorithmIdentifier GetAsn1() {
			// PKCS#1 signature identifiers carry an explicit NULL parameter.
			return new BC.Asn1.X509.AlgorithmIdentifier(new BC.Asn1.DerObjectIdentifier(Oid), BC.Asn1.DerNull.Instance);
		}
	}

	internal class RSAPKAlgorithm : PKAlgorithm {
		public override string Name {
			get { return "RSA"; }
		}

		public override string Oid {
			get { return Oids.RSA; }
		}

		public override SignatureAlgorithm GetSignatureAlgorithm(DigestAlgorithm digestAlgorithm) {
			if (digestAlgorithm == DigestAlgorithm.MD5) return SignatureAlgorithm.MD5WithRSA;
			if (digestAlgorithm == DigestAlgorithm.SHA1) return SignatureAlgorithm.SHA1WithRSA;
			if (digestAlgorithm == DigestAlgorithm.SHA256) return SignatureAlgorithm.SHA256WithRSA;
			if (digestAlgorithm == DigestAlgorithm.SHA384) return SignatureAlgorithm.SHA384WithRSA;
			if (digestAlgorithm == DigestAlgorithm.SHA512) return SignatureAlgorithm.SHA512WithRSA;
			return new RSASignatureAlgorithm(digestAlgorithm);
		}

		internal override BC.Asn1.X509.AlgorithmIdentifier GetAsn1(object algParams) {
			return new BC.Asn1.X509.AlgorithmIdentifier(new BC.Asn1.DerObjectIdentifier(Oid), BC.Asn1.DerNull.Instance);
		}
	}

	/// <summary>
	/// PKCS#1 v1.5 RSA signing with a key given as parameters or as an RSA object.
	/// </summary>
	internal class RSASignatureCsp : CngRSASignatureCsp {
		internal RSASignatureCsp(DigestAlgorithm digestAlgorithm, System.Security.Cryptography.RSAParameters parameters) : base(digestAlgorithm, parameters) {
		}

		internal RSASignatureCsp(DigestAlgorithm digestAlgorithm, System.Security.Cryptography.RSA csp) : base(digestAlgorithm, csp) {
		}
	}
}

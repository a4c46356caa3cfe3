using System;
using System.Security.Cryptography;

namespace Melsano.Pki {

	/// <summary>
	/// RSA PKCS#1 v1.5 signature description for XMLDSig, for a given digest algorithm.
	/// DO NOT USE THIS CLASS (it is only public because of limitations of the .NET Framework)
	/// </summary>
	public class PkiRsaPkcs1SignatureDescription : SignatureDescription {
		private readonly Melsano.Pki.DigestAlgorithm digestAlgorithm;

		public PkiRsaPkcs1SignatureDescription(Melsano.Pki.DigestAlgorithm digestAlgorithm) {
			this.digestAlgorithm = digestAlgorithm;
			KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
			FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).AssemblyQualifiedName;
			DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).AssemblyQualifiedName;
		}

		public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key) {
			var deformatter = new RSAPKCS1SignatureDeformatter(key);
			deformatter.SetHashAlgorithm(digestAlgorithm.HashAlgorithmName.Name);
			return deformatter;
		}

		public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key) {
			var formatter = new RSAPKCS1SignatureFormatter(key);
			formatter.SetHashAlgorithm(digestAlgorithm.HashAlgorithmName.Name);
			return formatter;
		}

		public override HashAlgorithm CreateDigest() {
			return digestAlgorithm.GetCsp();
		}
	}
}

using System;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki {
	/// <summary>
	/// What a revocation artifact generator (OCSP responses) hands to the party that signs
	/// elsewhere and gets back with the signature: the issuer certificate, the bytes to sign and the
	/// signature algorithm. Encoded as SEQUENCE { issuer OCTET STRING (DER of the certificate),
	/// tbs OCTET STRING, algorithm OID }.
	/// </summary>
	internal class RevocationArtifactTransferData {

		public PKCertificate IssuerCertificate { get; private set; }

		public byte[] TbsData { get; private set; }

		public SignatureAlgorithm SignatureAlg { get; private set; }

		public RevocationArtifactTransferData(PKCertificate issuerCertificate, byte[] tbsData, SignatureAlgorithm signatureAlg) {
			IssuerCertificate = issuerCertificate;
			TbsData = tbsData;
			SignatureAlg = signatureAlg;
		}

		public byte[] Encode() {
			return new DerSequence(
				new DerOctetString(IssuerCertificate.EncodedValue),
				new DerOctetString(TbsData),
				new DerObjectIdentifier(SignatureAlg.Oid)).GetDerEncoded();
		}

		public static RevocationArtifactTransferData GetInstance(byte[] encoded) {
			var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(encoded));
			return new RevocationArtifactTransferData(
				PKCertificate.Decode(Asn1OctetString.GetInstance(seq[0]).GetOctets()),
				Asn1OctetString.GetInstance(seq[1]).GetOctets(),
				SignatureAlgorithm.GetInstanceByOid(DerObjectIdentifier.GetInstance(seq[2]).Id));
		}
	}
}

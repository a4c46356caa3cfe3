/*
 * Chooses the reference date for an XML signature, preferring timestamped times over the signer's
 * own SigningTime.
 */
using Melsano.Pki;
using System;
using System.Linq;

namespace Melsano.Pki.Xml {
    public static class XmlSignatureExtensions {

		/// <summary>
		/// Groups are tried in order: signature, SigAndRefs, then archive timestamps. The earliest
		/// GenTime of the first non-empty group is returned, with isCertified true. Otherwise
		/// SigningTime is used with isCertified false. If neither exists, it throws.
		/// </summary>
		public static DateTimeOffset GetDateReference(this XmlSignature xmlSignature, out bool isCertified) {
			if (xmlSignature.SignatureTimestamps.Any()) {
				isCertified = true;
				return xmlSignature.SignatureTimestamps.Min(s => s.EncapsulatedTimestamp.GenTime);
			}
			if (xmlSignature.SigAndRefsTimestamps.Any()) {
				isCertified = true;
				return xmlSignature.SigAndRefsTimestamps.Min(s => s.EncapsulatedTimestamp.GenTime);
			}
			if (xmlSignature.ArchiveTimestamps.Any()) {
				isCertified = true;
				return xmlSignature.ArchiveTimestamps.Min(s => s.EncapsulatedTimestamp.GenTime);
			}
			if (xmlSignature.SigningTime != null) {
				isCertified = false;
				return (DateTimeOffset)xmlSignature.SigningTime;
			}
			throw new Exception("The signature does not contain a SigningTime element nor any timestamps");
		}

		public static bool TryGetDateReference(this XmlSignature xmlSignature, out DateTimeOffset dateReference, out bool isCertified) {
			dateReference = default(DateTimeOffset);
			isCertified = false;
			try {
				dateReference = GetDateReference(xmlSignature, out isCertified);
				return true;
			} catch {
				return false;
			}
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Internal class used to open the complete-revocation-refs unsigned attribute
	/// </summary>
	public class CompleteRevocationReferences {
		
		/// <summary>
		/// The list of \CRL references
		/// </summary>
		public List<CrlReference> CrlReferences { get; internal set; }

		/// <summary>
		/// The list of \OCSP references
		/// </summary>
		public List<OcspReference> OcspReferences { get; internal set; }

		internal CompleteRevocationReferences() {
			this.CrlReferences = new List<CrlReference>();
			this.OcspReferences = new List<OcspReference>();
		}

		/// <summary>
		/// Each element of the sequence is read on its own, and an element that fails to decode is
		/// skipped silently, so a malformed entry yields fewer references instead of an exception.
		/// </summary>
		internal static CompleteRevocationReferences GetInstance(BC.Asn1.Asn1Object obj) {
			var sr = BC.Asn1.Asn1Sequence.GetInstance(obj);
			var result = new CompleteRevocationReferences();
			foreach(var element in sr) {
			    try {
			        var crlOcspRef = BC.Asn1.Esf.CrlOcspRef.GetInstance(element);

			        // A missing CRL or OCSP part contributes an empty array, so both lists are
			        // never null, only possibly empty.
			        result.CrlReferences.AddRange(
			            crlOcspRef?.CrlIDs?.GetCrls()?.Select(x => CrlReference.GetInstance(x)) ?? new CrlReference[0]
			        );
			        result.OcspReferences.AddRange(
			            crlOcspRef?.OcspIDs?.GetOcspResponses()?.Select(x => OcspReference.GetInstance(x)) ?? new OcspReference[0]
			        );
			    }
			    catch {
                    // failed to get it
                }
			}
			// Returns an object with empty lists when the attribute holds no decodable entries.
			return result;
		}
	}
}

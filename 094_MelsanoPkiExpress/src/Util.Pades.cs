using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.PkiExpress.Commands;

namespace Melsano.PkiExpress {

	/// <summary>
	/// The PAdES helpers of Util (apart, as they need the PKI library's PAdES classes).
	/// </summary>
	internal static partial class Util {

		/// <summary>
		/// Policy names accepted by -p for PAdES: basic (default), pades-t, adrb, adrt.
		/// </summary>
		public static IPadesPolicyMapper GetPadesPolicy(string policy, bool offline, ITrustArbitrator arbitrator, out bool timestampRequired) {
			switch ((policy ?? "basic").ToLowerInvariant()) {
				case "basic": timestampRequired = false; return PadesPoliciesForGeneration.GetPadesBasic(arbitrator);
				case "pades-t": timestampRequired = true; return PadesPoliciesForGeneration.GetPadesT(arbitrator);
				case "adrb": timestampRequired = false; return PadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
				case "adrt": timestampRequired = true; return PadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
				default: throw new CommandException("Unknown PAdES policy: " + policy, ReturnCodes.BadPolicy);
			}
		}

		public static void PadesTimestampPoliciesEditor(PadesPolicySpec policy, ITrustArbitrator arbitrator) {
			policy.AddTrustArbitrator(arbitrator, true);
		}

		public static void SetOfflineValidation(PadesSigner signer) {
			signer.SetCertificateValidationConfigurator(offlineValidation);
		}
	}
}

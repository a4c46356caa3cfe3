/*
 * Keeps the timestamper's message texts as constants, formatted on demand.
 */
namespace Melsano.Pki.Pades {
	/// <summary>
	/// The messages of the PAdES timestamper, by name.
	/// </summary>
	internal static class SR {
		internal const string MsgInvokeAfterCall = "{0} may only be called after {1}.";
		internal const string MsgPadesTimestampNotContainingCerts = "The timestamp token holds no certificates.";
		internal const string MsgPadesTimestampWithoutPdf = "No PDF was set to be timestamped.";
		internal const string MsgPadesTimestampWithoutTSRequester = "No timestamp requester was set.";
		internal const string MsgPadesTimestampWithoutPolicy = "No policy was set.";

		/// <summary>
		/// With no arguments the message is returned as is, so braces in it are left alone;
		/// otherwise string.Format fills them, e.g. MsgInvokeAfterCall with "Sign", "Start" gives
		/// "Sign may only be called after Start."
		/// </summary>
		internal static string GetString(string message, params object[] args) {
			return args.Length == 0 ? message : string.Format(message, args);
		}
	}
}

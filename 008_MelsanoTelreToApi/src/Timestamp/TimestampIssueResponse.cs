using Melsano.TelreTo.Api.CadesSignature;

namespace Melsano.TelreTo.Api.Timestamp {

	/// <summary>
	/// An issued RFC 3161 timestamp token and its decoded contents.
	/// </summary>
	public class TimestampIssueResponse {
		public byte[] EncodedValue { get; set; }
		public CadesTimestampModel Info { get; set; }
	}
}

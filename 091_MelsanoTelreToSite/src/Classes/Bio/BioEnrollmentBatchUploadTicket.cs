using Newtonsoft.Json;
using System;
using System.IO;

namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Tracks a segmented batch upload to blob storage. Serialized and returned on every segment
/// upload, so the upload can be resumed. Keep the property names (and JSON names) stable —
/// they are the wire format.
/// </summary>
public class BioEnrollmentBatchUploadTicket {
	/// <summary>The blob storage ticket of the destination blob.</summary>
	[JsonProperty("t")]
	public string BlobTicket { get; init; } = null!;
	/// <summary>The destination blob name.</summary>
	[JsonProperty("b")]
	public Guid BlobName { get; init; }
	/// <summary>The 32-byte content encryption key.</summary>
	[JsonProperty("k")]
	public byte[] ContentEncryptionKey { get; init; } = null!;
	/// <summary>The 16-byte nonce.</summary>
	[JsonProperty("n")]
	public byte[] Nonce { get; init; } = null!;
	/// <summary>The protected content encryption key.</summary>
	[JsonProperty("p")]
	public byte[] ProtectedContentEncryptionKey { get; init; } = null!;
	/// <summary>The client-side file name.</summary>
	[JsonProperty("fn")]
	public string FileName { get; init; } = null!;
	/// <summary>The client-side content type.</summary>
	[JsonProperty("ct")]
	public string ContentType { get; init; } = null!;
	/// <summary>The total plaintext file length.</summary>
	[JsonProperty("fl")]
	public long FileLength { get; init; }
	/// <summary>The maximum plaintext segment length.</summary>
	[JsonProperty("sl")]
	public int SegmentLength { get; init; }
	/// <summary>The total number of plaintext segments.</summary>
	[JsonProperty("sc")]
	public int SegmentCount { get; init; }
	/// <summary>The next plaintext segment to be uploaded.</summary>
	[JsonProperty("ns")]
	public int NextSegment { get; private set; }
	/// <summary>The plaintext bytes received so far.</summary>
	[JsonProperty("br")]
	public long BytesReceived { get; private set; }
	/// <summary>The subscription that owns this ticket.</summary>
	[JsonProperty("s")]
	public Guid SubscriptionId { get; init; }
	/// <summary>The creation UTC date.</summary>
	[JsonProperty("d")]
	public DateTime DateCreatedUtc { get; init; }

	/// <summary>
	/// Derived from the segment counters, so it is not written into the ticket.
	/// </summary>
	[JsonIgnore]
	public bool Completed => NextSegment == SegmentCount;

	/// <summary>
	/// Advances one segment and recomputes bytes received. With a file length of 10 and a segment
	/// length of 4: 4, 8, then 10 for the short last segment.
	/// </summary>
	public void RecordNextSegmentReceived() {
		// Refuses calls past the last segment so counters never exceed the segment count.
		if (Completed) throw new InvalidOperationException("Every segment was already received");
		++NextSegment;
		BytesReceived = Math.Min((long)NextSegment * SegmentLength, FileLength);
	}

	/// <summary>
	/// Run this on tickets that come back from clients, since every field arrives from serialized
	/// input.
	/// </summary>
	public void Validate() {
		if (string.IsNullOrEmpty(BlobTicket)) {
			throw new InvalidDataException("The upload ticket has no blob storage ticket");
		}
		if (FileLength <= 0 || SegmentLength <= 0) {
			throw new InvalidDataException("The upload ticket has no file or segment length");
		}
		// Ceiling division: a file length of 10 with a segment length of 4 needs 3 segments.
		// Lengths are checked positive first, so this never divides by zero.
		if (SegmentCount != (FileLength + SegmentLength - 1) / SegmentLength) {
			throw new InvalidDataException(
				"The upload ticket's segment count does not match its file and segment lengths");
		}
		if (NextSegment is < 0 || NextSegment > SegmentCount) {
			throw new InvalidDataException("The upload ticket's next segment is out of range");
		}
		// Must agree with the formula used in RecordNextSegmentReceived, or a resumed ticket is
		// rejected.
		if (BytesReceived != Math.Min((long)NextSegment * SegmentLength, FileLength)) {
			throw new InvalidDataException(
				"The upload ticket's bytes received do not match its next segment");
		}
		// Key and nonce lengths are fixed at 32 and 16 bytes, and the protected key must not be
		// empty.
		if (ContentEncryptionKey?.Length != 32 ||
			Nonce?.Length != 16 ||
			ProtectedContentEncryptionKey is not { Length: > 0 }) {
			throw new InvalidDataException("The upload ticket's encryption parameters are invalid");
		}
	}

	public string Serialize() => JsonConvert.SerializeObject(this);

	/// <summary>
	/// The private setters on NextSegment and BytesReceived still need to be restored from JSON;
	/// call Validate before use.
	/// </summary>
	public static BioEnrollmentBatchUploadTicket Deserialize(string s) =>
		JsonConvert.DeserializeObject<BioEnrollmentBatchUploadTicket>(s)!;
}

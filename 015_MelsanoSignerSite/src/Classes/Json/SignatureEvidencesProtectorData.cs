/*
 * These are plain data shapes that are serialized into a signature evidences ticket. They carry
 * the action, document and user ids, the ID-scan hashes and blob ids, the liveness results, a
 * session state string and an expiration time.
 */
namespace Melsano.Signer.Site.Classes.Json
{
	public class SignatureEvidencesProtectorData
	{
		public Guid ActionId { get; set; }
		public Guid DocumentId { get; set; }
		public Guid UserId { get; set; }
		public SignatureEvidencesIdScanData IdScan { get; set; }
		public SignatureEvidencesLiveness3dData Liveness { get; set; }
		public string FaceTecSessionState { get; set; }
		/// <summary>
		/// The protector service overwrites this on each Protect call, and Validate rejects the
		/// ticket once the current time passes it.
		/// </summary>
		public DateTimeOffset Expiration { get; set; }
	}

	public class SignatureEvidencesLiveness3dData
	{
		public bool Allowed { get; set; }
		public bool Success { get; set; }
		public byte[] SelfieHash { get; set; }
		public string SessionId { get; set; }
	}

	public class Liveness3dRequestEvidences
	{
		public string SessionId { get; set; }
	}

	public class SignatureEvidencesIdScanData
	{
		public IdScanHashes Hashes { get; set; }
		public IdScanBlobIds BlobIds { get; set; }
		public bool Allowed { get; set; }
		public bool Success { get; set; }
	}

	public class IdScanBlobIds
	{
		public Guid? PhotoIDBackCropBlobId { get; set; }
		public Guid? PhotoIDFrontCropBlobId { get; set; }
		public Guid? PhotoIDFaceCropBlobId { get; set; }
	}
}

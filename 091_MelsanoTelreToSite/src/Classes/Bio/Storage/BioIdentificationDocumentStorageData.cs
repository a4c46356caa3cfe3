/*
 * Versioned JSON record (version 3) of a stored identification document: side, face-crop and file
 * blobs, parsed fields, and a flag for possible truncation of back-side data.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;

namespace Melsano.TelreTo.Site.Classes.Bio.Storage;

public class BioIdentificationDocumentStorageData : IVersionedJsonStorageData
{
	public int GetVersion() => 3;

	public BlobModel FrontImage { get; set; }
	public BlobModel BackImage { get; set; }
	public BlobModel FaceCropImage { get; set; }
	public BlobModel File { get; set; }
	public IdentificationDocumentFields Fields { get; set; }
	public bool PossibleTruncationDetectedOnBackData { get; set; }
}

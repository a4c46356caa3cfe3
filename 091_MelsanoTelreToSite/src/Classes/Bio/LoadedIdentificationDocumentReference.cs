/*
 * Holds an identification document loaded in memory: side images, face crop and file as parts, the
 * parsed fields, and the entity and FaceTec session it came from. ToStorageData and
 * FromIdentificationDocument convert to and from the versioned storage record. Only the four
 * blobs, the fields and the truncation flag cross that boundary, so the attempts,
 * FaceTecDocumentData and OriginFaceTecSession are lost in a round trip.
 */
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class LoadedIdentificationDocumentReference
{
	public LoadedIdentificationDocumentPart Front { get; set; }
	public LoadedIdentificationDocumentPart Back { get; set; }
	public LoadedIdentificationDocumentPart FaceCrop { get; set; }
	public LoadedIdentificationDocumentPart File { get; set; }
	public IdentificationDocumentFields Fields { get; set; }
	public bool PossibleTruncationDetectedOnBackData { get; set; }
	public FaceTecDocumentData FaceTecDocumentData { get; set; }
	public BioIdentificationDocument IdentificationDocument { get; set; }
	public FaceTecSession OriginFaceTecSession { get; set; }

	public BioIdentificationDocumentStorageData ToStorageData()
	{
		// A record is built only when at least one blob exists; parsed fields with every blob null
		// give null, so such fields are not stored.
		if (this.Front?.Blob != null || this.Back?.Blob != null || this.FaceCrop?.Blob != null || this.File?.Blob != null) {
			return new BioIdentificationDocumentStorageData {
				FrontImage = this.Front?.Blob,
				BackImage = this.Back?.Blob,
				FaceCropImage = this.FaceCrop?.Blob,
				File = this.File?.Blob,
				Fields = this.Fields,
				PossibleTruncationDetectedOnBackData = this.PossibleTruncationDetectedOnBackData
			};
		}
		return null;
	}

	/// <summary>
	/// storageData may be null; every field then reads null and the flag reads false, leaving only
	/// the document entity set.
	/// </summary>
	public static LoadedIdentificationDocumentReference FromIdentificationDocument(BioIdentificationDocument document, BioIdentificationDocumentStorageData storageData)
	{
		// A part is created only for a non-null blob, so a missing side stays null rather than
		// becoming an empty part, which matches the blob checks in ToStorageData.
		return new LoadedIdentificationDocumentReference {
			IdentificationDocument = document,
			Fields = storageData?.Fields,
			Back = storageData?.BackImage == null ? null : new LoadedIdentificationDocumentPart { Blob = storageData?.BackImage },
			Front = storageData?.FrontImage == null ? null : new LoadedIdentificationDocumentPart { Blob = storageData?.FrontImage },
			FaceCrop = storageData?.FaceCropImage == null ? null : new LoadedIdentificationDocumentPart { Blob = storageData?.FaceCropImage },
			File = storageData?.File == null ? null : new LoadedIdentificationDocumentPart { Blob = storageData?.File },
			PossibleTruncationDetectedOnBackData = storageData?.PossibleTruncationDetectedOnBackData ?? false
		};
	}
}

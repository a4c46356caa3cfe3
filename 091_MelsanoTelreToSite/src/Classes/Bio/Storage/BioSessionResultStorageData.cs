/*
 * Versioned result record combining stored document data and stored face data for one bio session.
 */
namespace Melsano.TelreTo.Site.Classes.Bio.Storage;

public class BioSessionResultStorageData : IVersionedJsonStorageData
{
	public int GetVersion() => 1;

	public BioIdentificationDocumentStorageData DocumentData { get; set; }
	public BioSessionFaceStorageData FaceData { get; set; }
}

/*
 * Versioned JSON record (version 1) holding the captured face image blob.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.Bio.Storage;

public class BioSessionFaceStorageData : IVersionedJsonStorageData
{
	public int GetVersion() => 1;

	public BlobModel FaceImage { get; set; }
}

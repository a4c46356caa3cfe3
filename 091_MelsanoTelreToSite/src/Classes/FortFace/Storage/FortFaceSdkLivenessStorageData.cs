/*
 * Storage record reporting version 1 that bundles an SDK liveness photo result, API and SDK info,
 * and image bytes with their hash.
 */
namespace Melsano.TelreTo.Site.Classes.FortFace.Storage {

	public class FortFaceSdkLivenessStorageData : IVersionedJsonStorageData {

		public int GetVersion() => 1;

		public FortFaceServerSdkLivenessPhotoModel? Photo { get; set; }
		public FortFaceServerApiInfo? Api { get; set; }
		public FortFaceServerSdkInfo? Sdk { get; set; }
		public byte[]? ImageHash { get; set; }
		public byte[]? ImageData { get; set; }

	}
}

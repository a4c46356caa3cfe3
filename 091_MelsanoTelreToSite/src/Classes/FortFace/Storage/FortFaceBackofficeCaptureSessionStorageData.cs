using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Classes.FortFace.Storage;

/// <summary>The providers' results of a back-office capture, kept as the attempt's blob.</summary>
public class FortFaceBackofficeCaptureSessionStorageData : IVersionedJsonStorageData {
	public int GetVersion() => 1;

	public FortFaceServerBackofficeCaptureProviders? Providers { get; set; }
}

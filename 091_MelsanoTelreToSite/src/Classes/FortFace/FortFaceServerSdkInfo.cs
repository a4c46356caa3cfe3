namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace SDK details, kept as they come with a capture.</summary>
public class FortFaceServerSdkInfo {
}

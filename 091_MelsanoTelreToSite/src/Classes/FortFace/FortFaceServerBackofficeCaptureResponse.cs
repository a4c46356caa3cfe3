namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's back-office capture reply.</summary>
public class FortFaceServerBackofficeCaptureResponse {
	public FortFaceServerBackofficeCaptureProviders? Providers { get; set; }
}

/// <summary>The providers' results of a back-office capture.</summary>
public class FortFaceServerBackofficeCaptureProviders {
	public FortFaceServerIdentityResult? Identity { get; set; }
}

/// <summary>The identity check of a capture.</summary>
public class FortFaceServerIdentityResult {
	public int? Rank { get; set; }
}

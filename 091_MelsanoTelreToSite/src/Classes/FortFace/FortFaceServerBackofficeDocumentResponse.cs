namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's back-office document reply.</summary>
public class FortFaceServerBackofficeDocumentResponse {
	public FortFaceServerBackofficeDocumentProviders? Providers { get; set; }
	public Guid? DocumentGroupId { get; set; }
}

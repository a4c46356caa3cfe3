namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The providers' results of a back-office document call.</summary>
public class FortFaceServerBackofficeDocumentProviders {
	public FortFaceServerIdentifyResult? Identify { get; set; }
	public FortFaceServerTypifierResult? Typifier { get; set; }
}

/// <summary>The face identification of a document.</summary>
public class FortFaceServerIdentifyResult {
	public int? MatchLevel { get; set; }
}

/// <summary>The document typifier's result.</summary>
public class FortFaceServerTypifierResult {
	public string? DocumentSide { get; set; }
}

namespace Melsano.TelreTo.Site.Classes.Bio.Settings;

/// <summary>
/// One MRZ consistency check for ID validation, tied to a single document profile.
/// </summary>
public class FaceTecIdScanMrzCheckCondition
{
	/// <summary>
	/// The document type the condition applies to.
	/// </summary>
	public FaceTecDocumentTypes DocumentType { get; set; }

	/// <summary>
	/// The document country the condition applies to.
	/// </summary>
	public string DocumentCountry { get; set; }
}

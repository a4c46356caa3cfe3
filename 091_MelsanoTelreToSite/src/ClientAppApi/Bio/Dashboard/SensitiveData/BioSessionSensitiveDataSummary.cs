using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;

/// <summary>
/// Dashboard view of one session's captured face data and optional identification document data.
/// </summary>
public class BioSessionSensitiveDataSummary {
    /// <summary>
    /// Holds the captured face data, with no flag marking it optional.
    /// </summary>
    public BioSensitiveFaceDataModel Face { get; set; }

    /// <summary>
    /// Only present if the doc verification was enabled for the session
    /// </summary>
    public BioSensitiveIdentificationDocumentDataModel Document { get; set; }
}

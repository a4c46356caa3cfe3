/*
 * Holds a FaceTec ID scan outcome: the extracted ID number, expected document type, accepted
 * countries, and each failure's validation strategies.
 */
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Connections;

public class FaceTecIdScanStatusModel
{
    public string? ExtractedIdNumber { get; set; }
    public string ExpectedDocumentType { get; set; }
    public List<string> AcceptedCountries { get; set; }
    public bool AllowAnyCountryPassport { get; set; }
    public Dictionary<FaceTecIdScanFailures, List<FaceTecIdScanValidationStrategies>> Failures { get; set; }
}

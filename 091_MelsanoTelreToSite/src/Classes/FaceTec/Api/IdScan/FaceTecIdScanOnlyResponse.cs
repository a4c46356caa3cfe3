/*
 * Adds the ID-scan security check results to the shared ID-scan response fields.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

public class FaceTecIdScanOnlyResponse : FaceTecIdScanBaseResponse
{
    public FaceTecIdScanSecurityChecks IdScanSecurityChecks { get; set; }
}

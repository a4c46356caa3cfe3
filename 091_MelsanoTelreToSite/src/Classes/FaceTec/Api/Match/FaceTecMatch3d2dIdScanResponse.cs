/*
 * Shared ID-scan response fields plus the integer match level that was reached.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

public class FaceTecMatch3d2dIdScanResponse : FaceTecIdScanBaseResponse
{
    public int MatchLevel { get; set; }
}

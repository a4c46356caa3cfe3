/*
 * ID scan response extended with the resulting match level.
 */
using Melsano.FaceTec.Api.IdScan;

namespace Melsano.FaceTec.Api.Match
{
    public class FaceTecMatch3d2dIdScanResponse : FaceTecIdScanBaseResponse
    {
        public int MatchLevel { get; set; }
    }
}

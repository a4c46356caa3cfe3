/*
 * Adds no members; same shape as FaceTecServerIdScanBaseResponse under its own name.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecServerIdScanOnlyResponse : FaceTecServerIdScanBaseResponse
    {
    }
}

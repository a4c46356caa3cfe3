/*
 * Request wrapper for an ID-only scan, adding the inherited user agent.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanOnlyRequest : FaceTecBaseRequest
    {
        public IdScanOnlyParameters IdScanOnlyParameters { get; set; }
    }
}

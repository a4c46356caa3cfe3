/*
 * Request wrapper that carries extended ID scan parameters and the inherited user agent.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanExtendedRequest : FaceTecBaseRequest
    {
        public IdScanExtendedParameters IdScanExtendedParameters { get; set; }
    }
}

/*
 * Input for an ID-only scan: the scan data plus front and back images, all as strings.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanOnlyParameters
    {
        public string IdScan { get; set; }
        public string IdScanFrontImage { get; set; }
        public string IdScanBackImage { get; set; }
    }
}

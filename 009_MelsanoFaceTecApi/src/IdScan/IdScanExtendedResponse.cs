/*
 * Extends the ID-only scan result with three crop strings: back, front and face.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanExtendedResponse : IdScanOnlyResponse
    {
        public string PhotoIDBackCrop { get; set; }
        public string PhotoIDFrontCrop { get; set; }
        public string PhotoIDFaceCrop { get; set; }
    }
}

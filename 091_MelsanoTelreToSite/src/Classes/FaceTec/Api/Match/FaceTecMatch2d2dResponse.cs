/*
 * Result of a 2D-to-2D face match. It gives the processing status of each input image and the
 * match level reached, on top of the base FaceTec response.
 */
using Melsano.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match
{
    public class FaceTecMatch2d2dResponse
        : FaceTecBaseResponse
    {
        public ImageProcessingStatusEnumInt Image0ProcessingStatusEnumInt { get; set; }
        public ImageProcessingStatusEnumInt Image1ProcessingStatusEnumInt { get; set; }
        public int MatchLevel { get; set; }
    }
}

/*
 * Request to match a 3D face against an ID scan, adding a minimum match level and the subject
 * identifier to the base ID scan request; both are marked required.
 */
using Melsano.FaceTec.Api.IdScan;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match
{
    public class FaceTecMatch3d2dIdScanRequest : FaceTecIdScanBaseRequest
    {
        [Required]
        public int MinMatchLevel { get; set; }
        [Required]
        public string SubjectIdentifier { get; set; }
    }
}

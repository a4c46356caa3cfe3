namespace Melsano.FaceTec.Api.Match
{
    using System.ComponentModel.DataAnnotations;
    
    using Melsano.FaceTec.Api.IdScan;

    /// <summary>
    /// Adds a threshold and a subject to the inherited ID-scan fields.
    /// </summary>
    public class FaceTecMatch3d2dIdScanRequest : FaceTecIdScanBaseRequest
    {
        [Required]
        public int MinMatchLevel { get; set; }

        [Required]
        public string SubjectIdentifier { get; set; }
    }
}

namespace Melsano.FaceTec.Api.Match
{
    using System.ComponentModel.DataAnnotations;
    
    using Melsano.FaceTec.Api.Liveness;

    /// <summary>
    /// Carries the inherited 3D liveness data plus the subject to compare against.
    /// </summary>
    public class FaceTecMatch3d3dRequest : FaceTecLiveness3dRequest
    {
        /// <summary>
        /// This is the user's enrolled identifier... 
        /// </summary> 
        [Required]
        public string SubjectIdentifier { get; set; }
    }
}

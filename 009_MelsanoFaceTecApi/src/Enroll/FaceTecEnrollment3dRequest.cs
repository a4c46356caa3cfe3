namespace Melsano.FaceTec.Api.Enroll
{
    using System.ComponentModel.DataAnnotations;
    
    using Melsano.FaceTec.Api.Liveness;

    /// <summary>
    /// Uses the same shape as a 3D liveness request, keyed by the subject to enroll.
    /// </summary>
    public class FaceTecEnrollment3dRequest : FaceTecLiveness3dRequest
    {
        /// <summary>
        /// This is the user's enrolled identifier... 
        /// </summary> 
        [Required]
        public string SubjectIdentifier { get; set; }
    }
}

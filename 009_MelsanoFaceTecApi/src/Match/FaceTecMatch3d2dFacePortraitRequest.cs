namespace Melsano.FaceTec.Api.Match
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Matches one 2D image against the 3D enrollment stored under SubjectIdentifier.
    /// </summary>
    public class FaceTecMatch3d2dFacePortraitRequest
    {
        /// <summary>
        /// This is the user's enrolled identifier... 
        /// </summary> 
        [Required]
        public string SubjectIdentifier { get; set; }

        /// <summary>
        /// The image to be matched against the 3D enrollment...         
        /// </summary> 
        [Required]
        public byte[] Image { get; set; }
        
        /// <summary>
        /// This is the match level threshold...
        /// </summary> 
        [Required] 	
        public int MinMatchLevel { get; set; }
    }
}

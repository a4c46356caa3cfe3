namespace Melsano.FaceTec.Api.Match
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Matches one 2D image against the 3D enrollment stored under SubjectIdentifier.
    /// </summary>
    public class FaceTecMatch3d2dFacePortraitRequest : IValidatableObject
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
        public int MinMatchLevel { get { return minMatchLevel ?? 0; } set { minMatchLevel = value; } }

        private int? minMatchLevel;

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!minMatchLevel.HasValue)
            {
                yield return new ValidationResult("The MinMatchLevel field is required.", new[] { nameof(MinMatchLevel) });
            }
        }
    }
}

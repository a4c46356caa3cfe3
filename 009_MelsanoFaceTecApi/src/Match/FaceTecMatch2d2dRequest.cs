namespace Melsano.FaceTec.Api.Match
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    /// <summary>
    /// Both images are required; validation rejects a null array but lets an empty array through.
    /// </summary>
    public class FaceTecMatch2d2dRequest : IValidatableObject
    {
        /// <summary>
        /// The first image to be compared. 
        /// </summary> 
        [Required]
        public byte[] Image0 { get; set; }

        /// <summary>
        /// The second image to be compared.         
        /// </summary> 
        [Required]
        public byte[] Image1 { get; set; }
        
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

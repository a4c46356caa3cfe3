/*
 * Request to match an ID scan against an enrolled subject with an explicit minimum match level.
 */
namespace Melsano.FaceTec.Api.Match
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    using Melsano.FaceTec.Api.IdScan;

    public class FaceTecMatch3d2dIdScanRequest : FaceTecIdScanBaseRequest, IValidatableObject
    {
        [Required]
        public int MinMatchLevel { get { return minMatchLevel ?? 0; } set { minMatchLevel = value; } }

        /// <summary>
        /// Null until the setter runs, because the Required attribute never fails on an int;
        /// Validate flags only this null, so an explicit 0 passes.
        /// </summary>
        private int? minMatchLevel;

        [Required]
        public string SubjectIdentifier { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!minMatchLevel.HasValue)
            {
                yield return new ValidationResult("The MinMatchLevel field is required.", new[] { nameof(MinMatchLevel) });
            }
        }
    }
}

/*
 * Shared organization request fields: a required name and key.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Organizations
{
    public class OrganizationBaseRequest
    {
        [Required]
        [MaxLength(200)]
        public string? Name { get; set; }
        /// <summary>
        /// The key must be 3 to 50 ASCII letters or digits; the pattern alone accepts an empty
        /// string, but Required and MinLength reject it.
        /// </summary>
        [Required]
        [MinLength(3)]
        [MaxLength(50)]
        [RegularExpression("^[0-9a-zA-Z]*$")]
        public string? Key { get; set; }
    }
}

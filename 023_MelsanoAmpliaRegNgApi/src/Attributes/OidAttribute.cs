/*
 * Accepts null and otherwise requires dotted-number OID text through Validations.IsValidOid,
 * failing with ErrorMessage or "Invalid OID".
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OidAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Only null skips the check: an empty string reaches IsValidOid and fails.
            if (value == null)
            {
                return ValidationResult.Success;
            }
            if (!Validations.IsValidOid(value.ToString()))
            {
                return new ValidationResult(ErrorMessage ?? "Invalid OID");
            }
            return ValidationResult.Success;
        }
    }
}

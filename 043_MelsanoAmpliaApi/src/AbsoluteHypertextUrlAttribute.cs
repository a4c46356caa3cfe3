/*
 * Validates a field or property by passing its string form to
 * Validations.IsValidAbsoluteHypertextUrl. Null or empty values pass, so this attribute on its own
 * does not make a value required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class AbsoluteHypertextUrlAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
                return ValidationResult.Success;

            // When no ErrorMessage was set on the attribute, a fixed message is used instead.
            if (!Validations.IsValidAbsoluteHypertextUrl(value.ToString()))
                return new ValidationResult(base.ErrorMessage ?? "Invalid URL");

            return ValidationResult.Success;
        }
    }
}

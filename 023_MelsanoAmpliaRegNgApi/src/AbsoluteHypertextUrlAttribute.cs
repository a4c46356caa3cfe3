/*
 * Validation attribute for fields and properties. Null, empty, or any value whose ToString is
 * empty passes; any other value's text goes to a shared absolute-URL check.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AbsoluteHypertextUrlAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString())) {
                return ValidationResult.Success;
            }
            // On failure, a custom ErrorMessage takes precedence over the built-in text.
            if (!Attributes.Validations.IsValidAbsoluteHypertextUrl(value.ToString())) {
                return new ValidationResult(ErrorMessage ?? "Invalid URL");
            }
            return ValidationResult.Success;
        }

    }
}

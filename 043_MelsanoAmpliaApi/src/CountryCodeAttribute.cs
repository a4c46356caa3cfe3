/*
 * Checks a property's string form with Validations.IsValidCountryCode. Null or empty values pass,
 * and on failure the message quotes the rejected code.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Validation attribute to check country code is ISO 3166-1.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class CountryCodeAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext e)
        {
            var code = value?.ToString();

            if (string.IsNullOrEmpty(code))
                return ValidationResult.Success;

            // Unlike the URL attribute, this always builds its own message and ignores any
            // configured ErrorMessage.
            if (!Validations.IsValidCountryCode(code))
                return new ValidationResult($"Invalid ISO 3166-1 alpha-2 country code: '{code}'");
            else
                return ValidationResult.Success;
        }
    }
}

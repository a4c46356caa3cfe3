/*
 * Checks an e-mail field in two stages, with null and empty values passing. First every character
 * must be printable ASCII; then the value must pass Melsano.DataAnnotations' EmailAttribute.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EmailAttribute : ValidationAttribute
    {
        public EmailAttribute()
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var email = value?.ToString();
            if (string.IsNullOrEmpty(email))
            {
                // not validating, one can add a Required attribute.
                return ValidationResult.Success;
            }
            var dataAnnotation = new Melsano.DataAnnotations.EmailAttribute();
            // ValidationResult.Success is null, so this compares against null; a failure here
            // returns a fixed "Invalid email" and ignores ErrorMessage.
            if(validatePrintableAscii(email) != ValidationResult.Success)
            {
                return new ValidationResult("Invalid email");
            }
            // Runs the Melsano.DataAnnotations e-mail rule on the original value, so its message is
            // returned as is.
            return dataAnnotation.GetValidationResult(value, validationContext);
        }

        private ValidationResult validatePrintableAscii(string value)
        {
            foreach(var c in value)
            {
                // Only 0x20 (space) through 0x7E (tilde) pass, so a tab or an accented letter such
                // as 'é' fails the whole address.
                if (c < 0x20 || c > 0x7E)
                {
                    return new ValidationResult("Invalid email");
                }
            }
            return ValidationResult.Success;
        }
    }
}

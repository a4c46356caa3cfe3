/*
 * Passes null or empty values and otherwise checks the value's ToString text with
 * Validations.IsValidPhoneNumber. A non-string such as a long is therefore judged by its text.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Validators;

namespace Melsano.AmpliaRegNg.Site.Validators
{
    public class PhoneNumberValidator : IPhoneNumberValidator
    {
        public ValidationResult IsValid(object? value, ValidationContext validationContext, ValidationAttribute attribute)
        {
            if(string.IsNullOrEmpty(value?.ToString()))
            {
                return ValidationResult.Success!;
            }
            var phoneNumber = value.ToString();
            if(!Validations.IsValidPhoneNumber(phoneNumber!))
            {
                return new ValidationResult(attribute.ErrorMessage ?? "Invalid Phone Number");
            }

            return ValidationResult.Success!;
        }
    }
}

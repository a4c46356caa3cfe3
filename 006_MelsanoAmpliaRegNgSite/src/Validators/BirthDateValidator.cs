/*
 * Checks a birth date given as a DateTime or an ISO 8601 string. Null passes; a parse failure or a
 * date outside 1 January 1900 through today fails. A configured ErrorMessage replaces both default
 * messages.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Validators;

public class BirthDateValidator : IBirthDateValidator
{
    public ValidationResult IsValid(
        object? value, ValidationContext validationContext,
        ValidationAttribute attribute)
    {
        if (value is null)
        {
            // If the value is null, we cannot validate it, so return success
            return ValidationResult.Success!;
        }

        DateTime birthDate;
        if (value is DateTime dateTime)
        {
            birthDate = dateTime.Date; // Remove time component for comparison
        }
        else if (value is string stringValue)
        {
            if (!Util.TryParseIso8601Date(stringValue, out birthDate))
            {
                return new ValidationResult(attribute.ErrorMessage ?? "Invalid ISO 8601 date");
            }
        }
        else
        {
            // Any other type, such as an int, throws instead of returning a failed result.
            throw new ArgumentException("Unexpected value type: " + value.GetType().Name);
        }
        
        // Both bounds are inclusive: 1900-01-01 and today pass, while 1899-12-31 and tomorrow
        // fail. DateTime.Today is the server's local date.
        if (birthDate < new DateTime(1900,1,1) || birthDate > DateTime.Today)
        {
            return new ValidationResult(attribute.ErrorMessage ?? "Invalid birth date");
        }

        return ValidationResult.Success!;
    }
}

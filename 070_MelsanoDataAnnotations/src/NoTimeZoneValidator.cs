/*
 * Applies the date-only flow without the midnight rule. Null passes, and DateTime values or
 * strings that DateTime.TryParse can read pass only when their Kind is Unspecified. Any other
 * value type throws InvalidOperationException.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    internal class NoTimeZoneValidator : IValidator<NoTimeZoneAttribute>
    {
        private const string DefaultErrorMessage = "The given date was not in the expected format (\"yyyy-mm-ddT00:00:00\")";

        public ValidationResult Validate(object value, ValidationContext validationContext, NoTimeZoneAttribute attribute)
        {
            if (value != null)
            {
                DateTime dateValue;

                if (value is DateTime)
                {
                    dateValue = (DateTime)value;
                    if (!isValid(dateValue))
                    {
                        return new ValidationResult(attribute.ErrorMessage ?? DefaultErrorMessage);
                    }
                }
                else if (value is string strValue)
                {
                    // A string without zone information parses as Unspecified and passes at any
                    // time of day. One carrying 'Z' or an offset comes back Local and fails.
                    if (!DateTime.TryParse(strValue, out dateValue) || !isValid(dateValue))
                    {
                        return new ValidationResult(attribute.ErrorMessage ?? DefaultErrorMessage);
                    }
                }
                else
                {
                    throw new InvalidOperationException("The DateOnly attribute can only be applied to DateTime properties");
                }
            }

            return ValidationResult.Success;
        }

        private bool isValid(DateTime dateValue)
        {
            // Kind is the only test, so a DateTime created as Utc or Local fails whatever its
            // clock value is.
            return dateValue.Kind == DateTimeKind.Unspecified;
        }
    }
}

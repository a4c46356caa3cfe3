/*
 * Accepts null, DateTime values, and strings that DateTime.TryParse can read. A date passes only
 * if its Kind is Unspecified and its time of day is exactly midnight. Any other value type throws
 * instead of returning a failed result.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    internal class DateOnlyValidator : IValidator<DateOnlyAttribute>
    {
        private const string DefaultErrorMessage = "The given date was not in the expected format (\"yyyy-mm-dd\" or \"yyyy-mm-ddT00:00:00\")";

        public ValidationResult Validate(object value, ValidationContext validationContext, DateOnlyAttribute attribute)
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
                    // TryParse uses the current culture, and a string with 'Z' or an offset parses
                    // to a Local Kind, so it fails even at midnight.
                    if (!DateTime.TryParse(strValue, out dateValue) || !isValid(dateValue))
                    {
                        return new ValidationResult(attribute.ErrorMessage ?? DefaultErrorMessage);
                    }
                }
                else
                {
                    throw new InvalidOperationException("The DateOnly attribute can only be applied to DateTime or string properties");
                }
            }

            return ValidationResult.Success;
        }

        private bool isValid(DateTime dateValue)
        {
            // Both conditions must hold: Kind rejects values carrying zone information, and
            // TimeOfDay rejects any nonzero time.
            return dateValue.Kind == DateTimeKind.Unspecified && dateValue.TimeOfDay == TimeSpan.Zero;
        }
    }
}

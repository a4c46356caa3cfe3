/*
 * Matches the ToString text of a non-null value against one case-insensitive regular expression.
 * Null passes, and a non-match returns the attribute's message or a default message.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Melsano.DataAnnotations
{
    internal class EmailValidator : IValidator<EmailAttribute>
    {
        /// <summary>
        /// The local part is either quoted or starts alphanumeric without consecutive dots. The
        /// domain is either a bracketed dotted-number literal or labels ending in a top label of
        /// 2-24 characters.
        /// </summary>
        private const string EmailRegex =
        @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z-_.])@))" +
        @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        public ValidationResult Validate(object value, ValidationContext validationContext, EmailAttribute attribute)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }

            // An empty string is not null, so it reaches the pattern and fails.
            if (!isValidEmail(value.ToString()))
            {
                return new ValidationResult(attribute.ErrorMessage ?? "Invalid email address");
            }

            return ValidationResult.Success;
        }

        private static bool isValidEmail(string emailAddress)
        {
            return Regex.IsMatch(emailAddress, EmailRegex, RegexOptions.IgnoreCase);
        }
    }
}

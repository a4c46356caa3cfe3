/*
 * Checks a fourteen-character identifier whose last two positions are mod-11 check digits.
 * Validate lets null or empty text pass and hands anything else to IsValidCnpj. IsValidCnpj
 * normalizes the text and turns it into numeric values through tryParseDigits. It then recomputes
 * each check digit from the positions before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.DataAnnotations
{
    internal class CnpjValidator : IValidator<CnpjAttribute>
    {
        public ValidationResult Validate(object value, ValidationContext validationContext, CnpjAttribute attribute)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return ValidationResult.Success;
            }

            if (!IsValidCnpj(value.ToString()))
            {
                return new ValidationResult(attribute.ErrorMessage ?? "Invalid CNPJ");
            }

            return ValidationResult.Success;
        }

        public static bool IsValidCnpj(string s, bool ignorePunctuation = true)
        {
            // Whitespace-only input counts as valid, matching the empty-string pass in Validate.
            if (string.IsNullOrWhiteSpace(s))
            {
                return true;
            }

            // Uppercasing gives each letter one value in either case, because tryParseDigits
            // subtracts '0' from every character ('A' - '0' = 17).
            s = s.Trim().ToUpperInvariant();

            if (ignorePunctuation)
            {
                s = s.RemovePunctuation();
            }

            if (!tryParseDigits(s, out var digits))
            {
                return false;
            }

            // First check digit: positions 0-3 are weighted 5 down to 2 and positions 4-11 are
            // weighted 9 down to 2. A result of 10 or 11 becomes 0, so sum % 11 = 3 gives 8, while
            // sum % 11 = 0 gives 11 and then 0.
            var sum = Enumerable.Range(0, 4).Select(i => digits[i] * (5 - i)).Sum() +
                      Enumerable.Range(0, 8).Select(i => digits[i + 4] * (9 - i)).Sum();
            var rest = 11 - sum % 11;
            if (rest >= 10)
            {
                rest = 0;
            }

            if (digits[12] != rest)
            {
                return false;
            }

            // The second check digit covers thirteen positions with weights 6 down to 2, then 9
            // down to 2, so it also depends on the first check digit.
            sum = Enumerable.Range(0, 5).Select(i => digits[i] * (6 - i)).Sum() +
                  Enumerable.Range(0, 8).Select(i => digits[i + 5] * (9 - i)).Sum();
            rest = 11 - sum % 11;
            if (rest >= 10)
            {
                rest = 0;
            }

            if (digits[13] != rest)
            {
                return false;
            }

            return true;
        }

        private static bool tryParseDigits(string s, out List<int> digits)
        {
            digits = null;
            if (Regex.IsMatch(s, @"^[a-zA-Z0-9]{12}\d{2}$"))
            {
                digits = s.ToCharArray().Select(c => c - '0').ToList();
                return true;
            }

            // The punctuated layout can only match when ignorePunctuation is false, because
            // otherwise RemovePunctuation has already stripped the dots, slash and dash.
            if (Regex.IsMatch(s, @"^[a-zA-Z0-9]{2}\.[a-zA-Z0-9]{3}\.[a-zA-Z0-9]{3}\/[a-zA-Z0-9]{4}-\d{2}$"))
            {
                digits = s.Replace(".", "").Replace("-", "").Replace("/", "").ToCharArray().Select(c => c - '0').ToList();
                return true;
            }

            return false;
        }
    }
}

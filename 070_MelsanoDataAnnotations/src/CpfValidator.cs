/*
 * Checks an eleven-digit number whose last two digits are mod-11 check digits. Validate lets null
 * or empty text pass and hands anything else to IsValidCpf. IsValidCpf builds the digit list from
 * punctuation-stripped text, or, when punctuation is not ignored, from bare digits or the
 * ddd.ddd.ddd-dd layout. It then compares positions 9 and 10 with digits computed from the
 * positions before them.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

namespace Melsano.DataAnnotations
{
    internal class CpfValidator : IValidator<CpfAttribute>
    {
        public ValidationResult Validate(object value, ValidationContext validationContext, CpfAttribute attribute)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return ValidationResult.Success;
            }

            if (!IsValidCpf(value.ToString()))
            {
                return new ValidationResult(attribute.ErrorMessage ?? "Invalid CPF");
            }

            return ValidationResult.Success;
        }

        public static bool IsValidCpf(string cpf, bool ignorePunctuation = true)
        {
            List<int> digits;
            // Whitespace-only input is treated as valid, like the empty-string pass in Validate.
            if (string.IsNullOrWhiteSpace(cpf))
            {
                return true;
            }

            // remove punctuation if option is set
            cpf = cpf.Trim();
            if (ignorePunctuation)
            {
                cpf = cpf.RemovePunctuation();
                // RemovePunctuation has already removed the dots and dash, so formatted input
                // arrives here as bare digits and only the eleven-digit pattern is needed.
                if (Regex.IsMatch(cpf, @"^\d{11}$"))
                {
                    digits = cpf.ToCharArray().Select(c => Int32.Parse(c.ToString())).ToList();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // if punctuation is not allowed we must make sure that the CPF is well formed
                if (Regex.IsMatch(cpf, @"^\d{11}$"))
                {
                    digits = cpf.ToCharArray().Select(c => Int32.Parse(c.ToString())).ToList();
                }
                else if (Regex.IsMatch(cpf, @"^\d{3}\.\d{3}\.\d{3}-\d{2}$"))
                {
                    digits = cpf.Replace(".", "").Replace("-", "").ToCharArray().Select(c => Int32.Parse(c.ToString())).ToList();
                }
                else
                {
                    return false;
                }
            }

            // First check digit: positions 0-8 are weighted 10 down to 2. For example, a sum of
            // 100 gives 100 % 11 = 1, so rest is 10 and becomes 0.
            var sum = Enumerable.Range(0, 9).Select(i => digits[i] * (10 - i)).Sum();
            var rest = 11 - (sum % 11);
            if (rest >= 10)
            {
                rest = 0;
            }

            if (digits[9] != rest)
            {
                return false;
            }

            // The second check digit weights positions 0-9 with 11 down to 2, so a wrong first
            // check digit also changes this result.
            sum = Enumerable.Range(0, 10).Select(i => digits[i] * (11 - i)).Sum();
            rest = 11 - (sum % 11);
            if (rest >= 10)
            {
                rest = 0;
            }

            if (digits[10] != rest)
            {
                return false;
            }

            return true;
        }

    }
}

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Api.Attributes
{
    /// <summary>
    /// Checks of the values the site validates: e-mail addresses and the check digits of the
    /// identifiers (CPF, CNPJ, RUC, Ecuadorian ids). CPF and CNPJ checks treat null or blank input
    /// as valid; callers that require a value check its presence themselves.
    /// </summary>
    public static class Validations
    {
        private static readonly EmailAddressAttribute email = new EmailAddressAttribute();

        public static bool IsValidEmail(string value)
        {
            return email.IsValid(value);
        }

        public static bool IsValidCpf(string cpf, bool ignorePunctuation = true)
        {
            var digits = getDigits(cpf, 11, @"^\d{3}\.\d{3}\.\d{3}-\d{2}$", ignorePunctuation);
            if (digits == null)
            {
                return string.IsNullOrWhiteSpace(cpf);
            }

            // Repeated-digit numbers pass both checksums, so they are rejected separately (as the
            // PGCC service's CPF check does).
            if (digits.All(d => d == digits[0]))
            {
                return false;
            }

            // Weights 10 to 2 over the first nine digits, then 11 to 2 over the first ten.
            return digits[9] == mod11CheckDigit(digits.Take(9).Select((d, i) => d * (10 - i)).Sum())
                && digits[10] == mod11CheckDigit(digits.Take(10).Select((d, i) => d * (11 - i)).Sum());
        }

        public static bool IsValidCnpj(string cnpj, bool ignorePunctuation = true)
        {
            var digits = getDigits(cnpj, 14, @"^\d{2}\.\d{3}\.\d{3}/\d{4}-\d{2}$", ignorePunctuation);
            if (digits == null)
            {
                return string.IsNullOrWhiteSpace(cnpj);
            }

            // Weights 5 to 2 then 9 to 2 over the first twelve digits; 6 to 2 then 9 to 2 over the first thirteen.
            return digits[12] == mod11CheckDigit(digits.Take(4).Select((d, i) => d * (5 - i)).Sum() + digits.Skip(4).Take(8).Select((d, i) => d * (9 - i)).Sum())
                && digits[13] == mod11CheckDigit(digits.Take(5).Select((d, i) => d * (6 - i)).Sum() + digits.Skip(5).Take(8).Select((d, i) => d * (9 - i)).Sum());
        }

        /// <summary>
        /// Paraguayan RUC: the base number and its check digit (the last character), with or without
        /// the dash between them. Letters of the base count by their character code, as for the
        /// identity documents a RUC is built from.
        /// </summary>
        public static bool IsValidRuc(string ruc)
        {
            if (string.IsNullOrWhiteSpace(ruc))
            {
                return false;
            }
            var value = ruc.Trim().ToUpperInvariant();
            var match = Regex.Match(value, @"^([0-9A-Z]+)-?([0-9])$");
            if (!match.Success)
            {
                return false;
            }

            var baseNumber = string.Concat(match.Groups[1].Value.Select(c => char.IsDigit(c) ? c.ToString() : ((int)c).ToString()));
            int sum = 0, k = 2;
            foreach (var c in baseNumber.Reverse())
            {
                if (k > 11)
                {
                    k = 2;
                }
                sum += (c - '0') * k++;
            }
            var remainder = sum % 11;
            var checkDigit = remainder > 1 ? 11 - remainder : 0;
            return match.Groups[2].Value[0] - '0' == checkDigit;
        }

        /// <summary>
        /// Modulo-10 check of the first <paramref name="length"/> characters of the value: the last
        /// of them is the check digit of the ones before (weights 2 and 1 alternating, products above
        /// 9 less 9). Characters after them are not checked.
        /// </summary>
        public static bool CheckMod10Number(string value, int length)
        {
            if (value == null || value.Length < length || !value.Take(length).All(char.IsDigit))
            {
                return false;
            }

            var digits = value.Take(length).Select(c => c - '0').ToList();
            var sum = digits.Take(length - 1).Select((d, i) => d * (i % 2 == 0 ? 2 : 1)).Sum(p => p > 9 ? p - 9 : p);
            return digits[length - 1] == (10 - sum % 10) % 10;
        }

        /// <summary>
        /// Modulo-11 check: the digit after the ones the coefficients weigh is their check digit
        /// (11 less the remainder, 0 when the remainder is 0).
        /// </summary>
        public static bool CheckMod11Digits(List<int> digits, List<int> coefficients)
        {
            if (digits == null || coefficients == null || digits.Count <= coefficients.Count)
            {
                return false;
            }

            var remainder = coefficients.Select((c, i) => c * digits[i]).Sum() % 11;
            return digits[coefficients.Count] == (remainder == 0 ? 0 : 11 - remainder);
        }

        private static int mod11CheckDigit(int sum)
        {
            var r = 11 - sum % 11;
            return r >= 10 ? 0 : r;
        }

        // The digits of a value of the given length, bare or (when punctuation is not ignored) in
        // its formatted mask; null when it is neither.
        private static List<int> getDigits(string value, int length, string mask, bool ignorePunctuation)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            if (ignorePunctuation)
            {
                value = new string(value.Where(c => !char.IsPunctuation(c) && !char.IsSymbol(c) && !char.IsWhiteSpace(c)).ToArray());
            }
            else if (Regex.IsMatch(value, mask))
            {
                value = new string(value.Where(char.IsDigit).ToArray());
            }
            return Regex.IsMatch(value, "^\\d{" + length + "}$") ? value.Select(c => c - '0').ToList() : null;
        }
    }
}

using Melsano.Spa.Engine;
using PhoneNumbers;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.AmpliaRegNg.Site.Validators;

/// <summary>
/// CPF and CNPJ checks treat null, empty or whitespace-only input as valid, but phone checks treat
/// it as invalid. Callers that require a value must check presence themselves.
/// </summary>
public static class Validations
{
    private static readonly PhoneNumberUtil
        phoneNumberUtil = PhoneNumberUtil.GetInstance();
    /// <summary>
    /// Region "ZZ" means no default region, so Parse accepts only international form. That is why a
    /// missing '+' is added before parsing.
    /// </summary>
    public const string DefaultPhoneNumberRegion = "ZZ";

    public static bool IsValidCPF(string cpf, bool ignorePunctuation = true)
    {
        if (string.IsNullOrWhiteSpace(cpf))
        {
            return true; // Empty CPF is considered valid
        }

        cpf = cpf.Trim();

        // Remove punctuation/format if requested
        if (ignorePunctuation)
        {
            cpf = EngineUtil.RemovePunctuation(cpf);

            if (Regex.IsMatch(cpf, @"^\d{11}$"))
            {
                // numeric only
            }
            else
            {
                return false;
            }
        }
        else
        {
            // Ensure we have exactly 11 digits and in the expected format with dashes/dots
            if (Regex.IsMatch(cpf, @"^\d{11}$"))
            {
                // numeric only
            }
            else if (Regex.IsMatch(cpf, @"^\d{3}\.\d{3}\.\d{3}-\d{2}$"))
            {
                cpf = cpf.Replace(".", "").Replace("-", "");
            }
            else
            {
                return false;
            }
        }

        // The regex checks above leave exactly 11 digits, so digits[9] and digits[10] are in
        // range.
        var digits = cpf.Select(c => int.Parse(c.ToString())).ToList();

        // Calculate the first check digit of the CPF
        int c1 = digits.Select((d, i) => d * (10 - i)).Take(9).Sum();
        // c1 weights the first nine digits from 10 down to 2. A remainder of 0 or 1 gives r1 of 11
        // or 10, which maps to 0. Example 529.982.247-25: c1 = 295, 295 % 11 = 9, r1 = 2, which
        // matches the tenth digit.
        int r1 = 11 - (c1 % 11);
        int d1 = r1 >= 10 ? 0 : r1;

        // Check if the calculated first digit matches the first check digit of the CPF
        if (digits[9] != d1)
        {
            return false; // If not, the CPF is invalid
        }

        // Calculate the second check digit of the CPF
        int c2 = digits.Select((d, i) => d * (11 - i)).Take(10).Sum();
        // The second pass weights the first ten digits, including the first check digit, from 11
        // down to 2. Same example: c2 = 347, 347 % 11 = 6, d2 = 5.
        int r2 = 11 - (c2 % 11);
        int d2 = r2 >= 10 ? 0 : r2;

        // Check if the calculated second digit matches the second check digit of the CPF
        if (digits[10] != d2)
        {
            return false; // If not, the CPF is invalid
        }

        // If both check digits match, the CPF is valid
        return true;
    }

    public static bool IsValidCnpj(string s, bool ignorePunctuation = true)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return true; // Empty cnpj is considered valid
        }

        s = s.Trim();

        // Remove punctuation/format if requested
        if (ignorePunctuation)
        {
            s = EngineUtil.RemovePunctuation(s);

            if (Regex.IsMatch(s, @"^\d{14}$"))
            {
                // numeric only
            }
            else
            {
                return false;
            }
        }
        else
        {
            // Ensure we have exactly 14 digits and in the expected format with dashes/dots
            if (Regex.IsMatch(s, @"^\d{14}$"))
            {
                // numeric only
            }
            else if (Regex.IsMatch(s, @"^\d{2}\.\d{3}\.\d{3}\/\d{4}-\d{2}$"))
            {
                s = s.Replace(".", "").Replace("-", "").Replace("/", "");
            }
            else
            {
                return false;
            }
        }

        // The regex checks above leave exactly 14 digits, so digits[12] and digits[13] are in
        // range.
        var digits = s.Select(c => int.Parse(c.ToString())).ToList();

        // Calculate the first check digit of the CNPJ
        int c1 = digits.Select((d, i) => d * (5 - i)).Take(4).Sum() +
            digits.Skip(4).Take(8).Select((d, i) => d * (9 - i)).Sum();
        // Weights run 5 to 2 over digits 0-3, then 9 to 2 over digits 4-11. Example
        // 11.222.333/0001-81: c1 = 102, 102 % 11 = 3, d1 = 8.
        int r1 = 11 - (c1 % 11);
        int d1 = r1 >= 10 ? 0 : r1;

        // Check if the calculated first digit matches the first check digit of the CNPJ
        if (digits[12] != d1)
        {
            return false; // If not, the CNPJ is invalid
        }

        // Calculate the second check digit of the CNPJ
        int c2 = digits.Select((d, i) => d * (6 - i)).Take(5).Sum() +
            digits.Skip(5).Take(8).Select((d, i) => d * (9 - i)).Sum();
        // This is the same scheme shifted by one over the first 13 digits (6 to 2, then 9 to 2):
        // c2 = 120, 120 % 11 = 10, d2 = 1.
        int r2 = 11 - (c2 % 11);
        int d2 = r2 >= 10 ? 0 : r2;

        // Check if the calculated second digit matches the second check digit of the CNPJ
        if (digits[13] != d2)
        {
            return false; // If not, the CNPJ is invalid
        }

        // If both check digits match, the CNPJ is valid
        return true;
    }

    public static bool IsValidPhoneNumber(string phoneStr)
    {
        if (string.IsNullOrWhiteSpace(phoneStr))
        {
            return false;
        }

        try
        {
            if (phoneStr[0] != '+')
                phoneStr = "+" + phoneStr;

            var phoneNumber = phoneNumberUtil.Parse(phoneStr, DefaultPhoneNumberRegion);

            if (!isValidPhoneNumber(phoneNumber))
            {
                return false;
            }

            phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.INTERNATIONAL);
            return true;
        }
        catch
        {
            // Any parse failure is reported as an invalid number rather than thrown.
            return false;
        }
    }

    private static bool isValidPhoneNumber(PhoneNumber phoneNumber)
    {
        if (phoneNumberUtil.IsValidNumber(phoneNumber))
        {
            return true;
        }

        // phone_number seems to consider mobile numbers from Paraguay to be invalid
        // so we'll allow them so return true if it's a paraguayan phone number
        if (phoneNumber.CountryCode == 595 && isValidParaguayNationalNumber(phoneNumber.NationalNumber))
        {
            return true;
        }
        return false;
    }

    public static bool IsMobilePhoneNumber(string phoneStr)
    {
        if (!IsValidPhoneNumber(phoneStr))
        {
            return false;
        }

        // The '+' added inside IsValidPhoneNumber changed only its own copy of the string, so it
        // has to be added again here.
        if (phoneStr[0] != '+')
            phoneStr = "+" + phoneStr;

        var phoneNumber = phoneNumberUtil.Parse(phoneStr, DefaultPhoneNumberRegion);
        return phoneNumberUtil.GetNumberType(phoneNumber) == PhoneNumberType.MOBILE;
    }

    /// <summary>
    /// Accepts nine-digit national numbers that start with 9 followed by a non-zero digit, e.g.
    /// 981123456.
    /// </summary>
    private static bool isValidParaguayNationalNumber(ulong nationalNumber)
    {
        return Regex.IsMatch(nationalNumber.ToString(), "^9[1-9][0-9]\\d{6}$");
    }
}

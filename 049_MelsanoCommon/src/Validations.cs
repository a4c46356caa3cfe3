/*
 * Checks whether a string is a well-formed 11-digit or 14-digit identifier by extracting its
 * digits and recomputing its two trailing mod-11 check digits. Both methods follow the same flow:
 * reject blank input, trim, then get the digit list either after StringUtil.RemovePunctuation or
 * by matching a bare or exactly punctuated pattern. Each check digit is then verified in turn, and
 * the second one also covers the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Common
{
    public static class Validations
    {
        public static bool IsValidCPF(string cpf, bool ignorePunctuation = true)
        {
            List<int> digits;

            if (String.IsNullOrWhiteSpace(cpf))
                return false;

            cpf = cpf.Trim();

            if (ignorePunctuation)
            {
                cpf = StringUtil.RemovePunctuation(cpf);

                // When punctuation is ignored, the input must reduce to exactly 11 digits; the
                // punctuated-pattern branch below is reached only when ignorePunctuation is false.
                if (Regex.IsMatch(cpf, @"^\d{11}$"))
                    digits = cpf.Select(c => int.Parse(c.ToString())).ToList();
                else
                    return false;
            }
            else if (Regex.IsMatch(cpf, @"^\d{11}$"))
                digits = cpf.Select(c => int.Parse(c.ToString())).ToList();
            else if (Regex.IsMatch(cpf, @"^\d{3}\.\d{3}\.\d{3}-\d{2}$"))
                digits = cpf.Replace(".", "").Replace("-", "").Select(c => int.Parse(c.ToString())).ToList();
            else
                return false;

            // Weights run from 10 down to 2 over the first nine digits. For example, soma 105
            // gives 105 % 11 = 6 and resto 5; soma 100 gives remainder 1 and resto 10, which
            // becomes 0.
            int soma = Enumerable.Range(0, 9).Select(i => digits[i] * (10 - i)).Sum();
            int resto = 11 - (soma % 11);
            
            if (resto >= 10) 
                resto = 0;
            
            if (digits[9] != resto)
                return false;

            // The weights become 11 down to 2 over the first ten digits, so the first check digit
            // feeds into the second.
            soma = Enumerable.Range(0, 10).Select(i => digits[i] * (11 - i)).Sum();
            resto = 11 - (soma % 11);

            if (resto >= 10) 
                resto = 0;

            if (digits[10] != resto)
                return false;

            return true;
        }

        public static bool IsValidCNPJ(string s, bool ignorePunctuation = true)
        {
            List<int> digits;

            if (String.IsNullOrWhiteSpace(s))
                return false;

            s = s.Trim();

            if (ignorePunctuation)
            {
                s = StringUtil.RemovePunctuation(s);

                if (Regex.IsMatch(s, @"^\d{14}$"))
                    digits = s.Select(c => int.Parse(c.ToString())).ToList();
                else
                    return false;
            }
            else if (Regex.IsMatch(s, @"^\d{14}$"))
                digits = s.Select(c => int.Parse(c.ToString())).ToList();
            else if (Regex.IsMatch(s, @"^\d{2}\.\d{3}\.\d{3}\/\d{4}-\d{2}$"))
                digits = s.Replace(".", "").Replace("-", "").Replace("/", "").Select(c => int.Parse(c.ToString())).ToList();
            else
                return false;

            // Weights 5,4,3,2 apply to digits 0-3, then 9 down to 2 to digits 4-11, covering the
            // first twelve digits.
            int soma = Enumerable.Range(0, 4).Select(i => digits[i] * (5 - i)).Sum()
                     + Enumerable.Range(0, 8).Select(i => digits[i + 4] * (9 - i)).Sum();

            int resto = 11 - (soma % 11);
            
            if (resto >= 10) 
                resto = 0;
            
            if (digits[12] != resto)
                return false;

            // The second check shifts to 6 down to 2, then 9 down to 2, across thirteen digits, so
            // it includes digit 12.
            soma = Enumerable.Range(0, 5).Select(i => digits[i] * (6 - i)).Sum()
                 + Enumerable.Range(0, 8).Select(i => digits[i + 5] * (9 - i)).Sum();

            resto = 11 - (soma % 11);

            if (resto >= 10) 
                resto = 0;
            
            if (digits[13] != resto)
                return false;

            return true;
        }
    }
}

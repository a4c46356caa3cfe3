/*
 * Static string checks the validation attributes call, each returning true or false: absolute
 * HTTP(S) URLs, Paraguay RUC check digits, DNS host names and dotted-number OIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    /// <summary>
    /// Utility class for validating.
    /// </summary>
    public static class Validations
    {
        public static bool IsValidAbsoluteHypertextUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            // Relative URLs and other schemes such as ftp return false.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Validates a Paraguay RUC.
        /// </summary>
        /// <param name="ruc">RUC.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public static bool IsValidParaguayRuc(string ruc)
        {
            if (string.IsNullOrWhiteSpace(ruc))
            {
                return false;
            }
            var match = Regex.Match(ruc, @"^(\d{6,8})([A-Za-z]?)(\d)$");
            if (!match.Success)
            {
                return false;
            }
            // The optional letter is dropped, so "123456A0" is checked as the digits 1234560.
            var digits = string.Format("{0}{1}", match.Groups[1], match.Groups[3]).Select(c => int.Parse(c.ToString())).ToList();
            int sum = 0;
            for (int i = 0; i < digits.Count; i++)
            {
                // Weights run from the digit count down to 1 on the check digit; for 1234560 they
                // are 7 to 1, giving 7+12+15+16+15+12+0 = 77.
                sum += digits[i] * (digits.Count - i);
            }
            // 77 is a multiple of 11, so 1234560 passes; a check digit of 0 also passes when sum +
            // 10 is one, as for 8000000 with sum 56.
            return (sum % 11 == 0 || (digits[digits.Count - 1] == 0 && (sum + 10) % 11 == 0));
        }

        /// <summary>
        /// Validates a dns name.
        /// </summary>
        /// <param name="dnsName">Dns name.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public static bool IsValidDnsName(string dnsName)
        {
            if (string.IsNullOrWhiteSpace(dnsName))
            {
                return false;
            }
            // A leading "*." is stripped, so "*.shop.example" is checked as "shop.example"; plain
            // IP addresses also return true.
            var validatingString = dnsName.StartsWith("*.") ? dnsName.Substring(2) : dnsName;
            var hostNameType = Uri.CheckHostName(validatingString);
            return new List<UriHostNameType>() { UriHostNameType.Dns, UriHostNameType.IPv4, UriHostNameType.IPv6 }.Contains(hostNameType);
        }

        /// <summary>
        /// Validates an oid.
        /// </summary>
        /// <param name="oid">Oid.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public static bool IsValidOid(string oid)
        {
            // Input must be non-null; "1.2.3" matches, while "1.", ".1" and "1..2" do not.
            return Regex.IsMatch(oid, @"^\d+(\.\d+)*$");
        }
    }
}

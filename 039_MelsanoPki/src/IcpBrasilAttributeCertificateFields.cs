/*
 * Reads ICP-Brasil values from an attribute certificate's holder common name, which is either a
 * single value or two values joined by a colon. getPersonIdentifier and getRegistrationNumber both
 * split that name and compare how many times the countDigits pattern matches in each half. Their
 * comparisons are opposite, so for a two-part name the two methods always return different halves.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Text.RegularExpressions;
using System.Linq;

namespace Melsano.Pki
{
    /// <summary>
    /// Extracts and parses ICP-Brasil custom values from an AttributeCertificate.
    /// </summary>
    public partial class IcpBrasilAttributeCertificateFields
    {
        /// <summary>
        /// Creates a new instance given an AttributeCertificate.
        /// </summary>
        public IcpBrasilAttributeCertificateFields(AttributeCertificate certificate)
        {
            this.certificate = certificate;
        }

        private AttributeCertificate certificate;

        private LazyLoadedValue personIdentifier;
        private LazyLoadedValue registrationNumber;
        private LazyLoadedValue holderCommonName;
        
        private static int countDigits(string value)
        {
            return Regex.Matches(value, t.A(1625922678)).Count;
        }

        private string getHolderCommonName()
        {
            return certificate.HolderName.GetName().CommonName;
        }

        private string getPersonIdentifier()
        {
            // No colon returns the whole name, and more than one colon throws. With two parts, the
            // part with fewer matches wins and a tie goes to the second part: counts 2 and 5 pick
            // values[0], while counts 3 and 3 pick values[1].
            string[] values = HolderCommonName.Split(new char[] { ':' });

            if (values.Length == 1)
            {
                return HolderCommonName;
            }
            else if (values.Length == 2)
            {
                var count1 = countDigits(values[0]);
                var count2 = countDigits(values[1]);
                if (count1 < count2)
                {
                    return values[0];
                }
                else
                {
                    return values[1];
                }
            }
            else
            {
                throw new Exception(String.Format(t.A(1625922687), HolderCommonName));
            }
        }

        private string getRegistrationNumber()
        {
            // Requires exactly two parts, so a name without a colon throws here even though
            // getPersonIdentifier accepts it. The part with at least as many matches wins, so a
            // tie picks values[0], the opposite half from getPersonIdentifier.
            string[] values = HolderCommonName.Split(new char[] { ':' });

            if (values.Length == 2)
            {
                var count1 = countDigits(values[0]);
                var count2 = countDigits(values[1]);
                if (count1 >= count2)
                {
                    return values[0];
                }
                else
                {
                    return values[1];
                }
            }
            else
            {
                throw new Exception(String.Format(t.A(1625922687), HolderCommonName));
            }
        }
    }
}

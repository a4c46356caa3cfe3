/*
 * Validity period in which each part ranges from 0 to 9999 inclusive, so 1 year and 6 months
 * passes while 10000 days fails.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class PeriodData
    {
        [Range(0, 9999)]
        public int Years { get; set; }

        [Range(0, 9999)]
        public int Months { get; set; }

        [Range(0, 9999)]
        public int Days { get; set; }
    }
}

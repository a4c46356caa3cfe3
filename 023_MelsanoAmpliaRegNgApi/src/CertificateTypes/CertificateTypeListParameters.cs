/*
 * Optional certificate type list filters. Every field can be left null, including either end of
 * the date range.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeListParameters
    {
        public string Name { get; set; }

        public KeyMediaTypes? KeyMediaType { get; set; }

        public string Code { get; set; }

        public bool? IsDisabled { get; set; }

        public DateTimeOffset? StartDate { get; set; }

        public DateTimeOffset? EndDate { get; set; }
    }
}

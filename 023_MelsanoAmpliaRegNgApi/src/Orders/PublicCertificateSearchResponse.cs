/*
 * Public certificate search result, a list of CertificateSearchItem rows.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicCertificateSearchResponse
    {
        public List<CertificateSearchItem> Certificates { get; set; }
    }
}

/*
 * Cumulative certificates-by-type report. The parameters carry only an end date; the model holds a
 * list of items, and each item gives one certificate type's counts of operative, expired and
 * revoked certificates.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Reports
{
    public class CumulativeCertificatesByTypeReportParameters
    {
        public DateTime EndDate { get; set; }

    }

    public class CumulativeCertificatesByTypeReportModel
    {
        public List<CumulativeCertificatesByTypeReportItem> Items { get; set; }
    }
    
    public class CumulativeCertificatesByTypeReportItem
    {
        public string CertificateTypeName { get; set; }

        public int Operative { get; set; }

        public int Expired { get; set; }

        public int Revoked { get; set; }
    }
}

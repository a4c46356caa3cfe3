/*
 * Qualified-certificate statement settings: compliance and device flags, an optional type and
 * retention period in years, and a list of legislation countries.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Api
{
    public class QualifiedCertificateStatementsModel
    {
        public bool Compliance { get; set; }
        public bool QualifiedDevice { get; set; }
        public QualifiedCertificateTypes? Type { get; set; }
        public int? RetentionPeriodYears { get; set; }
        public List<string> LegislationCountries { get; set; }
    }
}

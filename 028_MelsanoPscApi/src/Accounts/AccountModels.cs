/*
 * An account summary is a Guid Id and an email address; the full account model adds the list of
 * paired certificates.
 */
using System;
using System.Collections.Generic;
using Melsano.Psc.Api.Certificates;

namespace Melsano.Psc.Api.Accounts
{
    public class AccountSummary
    {
        public Guid Id { get; set; }
        public string EmailAddress { get; set; }
    }

    public class AccountModel : AccountSummary
    {
        public List<CertificateSummary> PairedCertificates { get; set; }
    }
}

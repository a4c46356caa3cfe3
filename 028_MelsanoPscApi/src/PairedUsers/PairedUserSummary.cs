/*
 * Links a user to a certificate: pairing id, certificate id, user id, user email and pairing date.
 */
using System;

namespace Melsano.Psc.Api.PairedUsers
{
    public class PairedUserSummary
    {
        public Guid Id { get; set; }
        public Guid CertificateId { get; set; }
        public Guid UserId { get; set; }
        public string UserEmail { get; set; }
        public DateTimeOffset DatePaired { get; set; }
    }
}

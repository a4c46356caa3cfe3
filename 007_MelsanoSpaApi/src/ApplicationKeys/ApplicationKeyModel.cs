/*
 * Describes one key of an application: its identifier, key type, owning application identifier,
 * description, expiry time and certificate thumbprint.
 */
using System;

namespace Melsano.Spa.Api.ApplicationKeys
{
    public class ApplicationKeyModel
    {
        public Guid Id { get; set; }
        public ApplicationKeyTypes Type { get; set; }
        public Guid ApplicationId { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public string CertificateThumbprint { get; set; }
    }
}

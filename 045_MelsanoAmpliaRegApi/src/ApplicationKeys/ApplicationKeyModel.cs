/*
 * Describes an application key by id, owning application id, description and expiry, with no key
 * string.
 */
using System;

namespace Melsano.AmpliaReg.Api.ApplicationKeys
{
    public class ApplicationKeyModel
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public string Description { get; set; }

        public DateTimeOffset ExpiresOn { get; set; }
    }
}

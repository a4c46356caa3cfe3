/*
 * Describes an application key by its own Guid, the owning application's Guid, a description and a
 * DateTimeOffset expiry. The key string itself is not part of this model;
 * CreateApplicationKeyResponse carries it separately in Key.
 */
using System;

namespace Melsano.BStamper.Api.ApplicationKeys
{
    public class ApplicationKeyModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}

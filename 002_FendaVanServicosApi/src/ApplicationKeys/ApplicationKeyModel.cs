/*
 * Describes an application key by its id, owning application id, description and expiry time with
 * offset.
 */
using System;

namespace FendaVan.Servicos.Api.ApplicationKeys
{
    public class ApplicationKeyModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}

/*
 * Paginated search options choosing whether contacts and external users are included, plus an
 * optional organization id marked SwaggerExclude.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.Organizations.Contacts
{
    public class AdvancedSearchParameters : PaginatedSearchParams
    {
        public bool IncludeContacts { get; set; }
        public bool IncludeExternalUsers { get; set; }
        [SwaggerExclude]
        public Guid? OrganizationId { get; set; }
    }

}

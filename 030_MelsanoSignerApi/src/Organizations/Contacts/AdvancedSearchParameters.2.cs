/*
 * Extends paginated search with flags for including contacts and external users, and an optional
 * organization id marked SwaggerExclude.
 */
using System;
using Melsano.Signer.Api.Attributes;
using Melsano.Spa.Api;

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

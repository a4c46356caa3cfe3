/*
 * Names the organization to delete, the delete action, and an optional destination organization
 * id.
 */
using System;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationDeleteRequest
	{
		public Guid OrganizationId { get; set; }
		public DeleteAction DeleteAction { get; set; }
		public Guid? DestinationOrganizationId { get; set; }
	}
}

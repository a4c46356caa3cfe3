/*
 * Names an organization by id with a DeleteAction and an optional destination organization id.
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

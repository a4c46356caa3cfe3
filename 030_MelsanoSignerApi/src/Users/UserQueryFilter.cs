/*
 * User search filter by name, email, identifier and selected organization; every field is
 * optional.
 */
using System;

namespace Melsano.Signer.Api.Users
{
    public class UserQueryFilter
    {
        public string Name { get; set; }

        public string EmailAddress { get; set; }

        public string Identifier { get; set; }

        public Guid? OrganizationSelectedId { get; set; }
    }
}

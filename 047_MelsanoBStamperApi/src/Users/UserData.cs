/*
 * Describes user input. Name, EmailAddress and Subject are non-nullable strings with no validation
 * attributes, and the Roles and RootRoles lists are optional.
 */
using Melsano.BStamper.Api.Invites;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Users
{
    public class UserData
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Subject { get; set; }
        public IEnumerable<Roles>? Roles { get; set; }
        public IEnumerable<RootRoles>? RootRoles { get; set; }
    }
}

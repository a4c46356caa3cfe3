/*
 * Input for a user: name, email, subject identifier, subscription Roles and RootRoles, with no
 * validation attributes.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Users
{
    public class UserData
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Subject { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}

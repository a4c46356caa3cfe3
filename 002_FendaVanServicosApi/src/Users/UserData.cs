/*
 * User input: name, email, subject, Cpf, and two role collections, one of Roles and one of
 * RootRoles values.
 */
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Users
{
    public class UserData
    {
        public string Name { get; set; }

        public string EmailAddress { get; set; }

        public string Subject { get; set; }

        public string Cpf { get; set; }

        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}

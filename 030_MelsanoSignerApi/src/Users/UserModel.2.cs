/*
 * Layered user contracts: a basic name, identifier and email, extended with an optional identifier
 * type and a list of identifier models.
 */
using System.Collections.Generic;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public interface IUserBasicInformation
    {
        string Name { get; set; }

        string Identifier { get; set; }

        string Email { get; set; }
    }

    public interface IUserWithIdentifiers : IUserBasicInformation
    {
        IdentifierTypes? IdentifierType { get; set; }

        List<UserIdentifierModel> Identifiers { get; set; }
    }
}

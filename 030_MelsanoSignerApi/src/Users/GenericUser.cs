/*
 * Defines a user's name, identifier and email, extended by a nullable identifier type and a list
 * of identifiers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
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

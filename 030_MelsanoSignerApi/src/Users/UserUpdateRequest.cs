/*
 * User update with name, identifier, an optional identifier type and an email checked by the Email
 * attribute; no field is required.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class UserUpdateRequest : IUserBasicInformation
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        [Email]
        public string Email { get; set; }
    }
}

/*
 * Carries one required identifier, checked by the Cpf attribute, for a Datavalid query.
 */
using Melsano.DataAnnotations;
using Melsano.Signer.Api.Certificates;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class CheckDatavalidModel
    {
        [Required]
        [Cpf]
        public string Identifier { get; set; }
    }

}

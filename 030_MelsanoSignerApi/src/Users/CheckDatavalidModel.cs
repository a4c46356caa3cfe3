/*
 * Request naming one identifier, which is required and checked by the Cpf attribute.
 */
using Melsano.DataAnnotations;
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

/*
 * Searches by a single CPF, which is required and carries the Cpf attribute.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UserSearchRequest
    {
        [Required]
        [Cpf]
        public string Cpf { get; set; }
    }
}

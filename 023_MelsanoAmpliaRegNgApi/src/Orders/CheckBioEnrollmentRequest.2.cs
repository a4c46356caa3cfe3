/*
 * Request carrying one Cpf string that must be non-empty and pass the Cpf attribute check.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class CheckBioEnrollmentRequest
    {
        [Required]
        [Cpf]
        public string Cpf { get; set; }
    }
}

/*
 * Carries the claim code a user presents; the field is required.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Invites
{
    public class ClaimAccessRequest
    {
        [Required]
        public string ClaimCode { get; set; }
    }
}

/*
 * Asks for an invite to an email address with the roles to grant; both fields are required.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Invites
{
    public class CreateInviteRequest
    {
        [Required]
        public string EmailAddress { get; set; }

        [Required]
        public InviteRoles InviteRoles { get; set; }
    }
}

/*
 * Holds only the required role set for an invite.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Invites
{
    public class InviteData
    {
        [Required]
        public InviteRoles InviteRoles { get; set; }
    }
}

/*
 * Both the invite email address and its InviteRoles are marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class CreateInviteRequest
    {
        [Required]
        public string EmailAddress { get; set; }

        [Required]
        public InviteRoles InviteRoles { get; set; }
    }
}

/*
 * Required InviteRoles payload used for updating an invite's roles.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class InviteData
    {
        [Required]
        public InviteRoles InviteRoles { get; set; }
    }
}

/*
 * Describes an invite to create: the target email address and optional InviteRoles, both nullable.
 */
namespace Melsano.BStamper.Api.Invites
{
    public class CreateInviteRequest
    {
        public string? EmailAddress { get; set; }
        public InviteRoles? InviteRoles { get; set; }
    }
}

/*
 * Returns the created invite and its claim code. When EmailSent is false, SendFailReason can give
 * the cause.
 */
namespace Melsano.BStamper.Api.Invites
{
    public class CreateInviteResponse
    {
        public InviteModel? Invite { get; set; }
        public string? ClaimCode { get; set; }
        public bool EmailSent { get; set; }
        public InviteSendFailResons? SendFailReason { get; set; }
    }
}

/*
 * Returns the created invite and its claim code; EmailSent reports delivery, and SendFailReason
 * stays nullable.
 */
namespace Melsano.AmpliaReg.Api.Invites
{
    public class CreateInviteResponse
    {
        public InviteModel Invite { get; set; }
        public string ClaimCode { get; set; }

        public bool EmailSent { get; set; }

        public InviteSendFailResons? SendFailReason { get; set; }
    }
}

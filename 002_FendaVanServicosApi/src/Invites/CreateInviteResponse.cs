namespace FendaVan.Servicos.Api.Invites
{
    /// <summary>
    /// Result of a create invite request
    /// </summary>
    public class CreateInviteResponse
    {
        /// <summary>
        /// Details about the created invite
        /// </summary>
        public InviteModel Invite { get; set; }


        /// <summary>
        /// One time claim code required to use the invite
        /// </summary>
        /// <remarks>code is hashed before being stored on the database. So the server will never be able to recover this code later.</remarks>
        public string ClaimCode { get; set; }


        /// <summary>
        /// Did the email with the claim code was send.
        /// </summary>
        public bool EmailSent { get; set; }


        /// <summary>
        /// Why we failed to send the email.
        /// </summary>
        public InviteSendFailResons? SendFailReason { get; set; }
    }
}

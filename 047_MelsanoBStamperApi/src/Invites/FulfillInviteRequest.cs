using System;

namespace Melsano.BStamper.Api.Invites
{
    /// <summary>
    /// Request sent by the Melsano User Portal after the PKI claim/invite process has been completed
    /// </summary>
    public class FulfillInviteRequest
    {
        /// <summary>
        /// The information that Melsano's User table uses to identify a user. This information was set
        /// when the user's information was sent to Melsano to create the claim/invite.
        /// </summary>
        public Guid UserId { get; set; }
        /// <summary>
        /// Tells the receiver whether to remove the invite after fulfilling it.
        /// </summary>
        public bool DeleteInvite { get; set; }
    }
}

using System;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Adds the public-area ticket and an optional user id to the base bio session request.
    /// </summary>
    public class PublicElectronicSignatureStartBioSessionRequest : ElectronicSignatureStartBioSessionRequest
    {
        /// <summary>
        /// User id. Required for setups using shared ticket with multiple users.
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// The user authentication ticket
        /// </summary>
        public string Ticket { get; set; }
    }
}

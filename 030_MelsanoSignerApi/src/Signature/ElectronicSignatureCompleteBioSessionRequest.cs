/*
 * Carries the authentication id and ticket used to complete a biometric session.
 */
using System;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureCompleteBioSessionRequest
    {
        public Guid AuthenticationId { get; set; }
        public string CompleteTicket { get; set; }
    }
}

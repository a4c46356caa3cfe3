/*
 * Purposes that keep separate data-protection uses apart; every member has an explicit number, so
 * the values stay fixed even if members are reordered.
 */
using System;

namespace Microsoft.AspNetCore.DataProtection
{
    public enum DataProtectionPurposes
    {
        SignatureSessionReturnUrl = 0,
        CallbackArgument = 1,
        SignatureState = 2,
        BlobToken = 3,
        SignatureSessionState = 4,
        WebhookSecret = 5,
        TrustServiceSession = 6,
        AuthenticationState = 7,
        RemoteToken = 8,
        /// <summary>
        /// Number 9 stays taken by this obsolete member, and the next member continues at 10.
        /// </summary>
        [Obsolete]
        FaceTecApiSession = 9,

        BioApiSession= 10,
        BioSessionCompleteTicket = 11,
        BioDataStorage = 12,
        FortFaceTokenProvider = 13,
        BioSessionConnectionTicket = 14,
        BioSensitiveDataTicket = 15,
        EncryptedStreamKeyProtection = 16,
    }
}

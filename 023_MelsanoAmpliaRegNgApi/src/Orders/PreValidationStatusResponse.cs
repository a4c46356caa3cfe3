/*
 * Pre-validation status snapshot: order number, steps, email verification and OTP flags, photo and
 * document capture, biometric collection type, liveness settings, remaining attempt counts, face
 * match and an external video-conference URL.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PreValidationStatusResponse
    {
        public string OrderNumber { get; set; }
        public List<PreValidationSteps> Steps { get; set; }
        public bool HolderEmailAddressVerified { get; set; }
        public bool HolderEmailValidationOtpSent { get; set; }
        public bool HolderPhotoCaptured { get; set; }
        public BiometricCollectionTypes BiometricCollectionType { get; set; }
        public bool LivenessRequired { get; set; }
        public int LivenessAttemptsRemaining { get; set; }
        public bool HolderDocumentCaptured { get; set; }
        public int DocumentAttemptsRemaining { get; set; }
        /// <summary>
        /// Nullable, so the face-match outcome can be true, false or unset.
        /// </summary>
        public bool? DocumentFaceMatched { get; set; }
        public string ExternalVideoConferenceUrl { get; set; }
    }
}

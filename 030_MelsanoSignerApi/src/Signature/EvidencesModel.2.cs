using Melsano.Signer.Api.Applications;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Signature {
    /// <summary>
    /// Evidence recorded for a signature: IP, authentication types and the details of each method
    /// used.
    /// </summary>
    public class EvidencesModel {
        public string IpAddress { get; set; }
        public List<AuthenticationTypes> AuthenticationTypes { get; set; }

        /// <summary>
        /// If is the same as AuthenticatedEmail, the recipient has confirmed the email on registration
        /// </summary>
        public string AccountVerifiedEmail { get; set; }

        /// <summary>
        /// Holds the email address registered app which was used to authenticate the recipient
        /// </summary>
        public string AuthenticatedEmail { get; set; }

        /// <summary>
        /// Holds the last 4 digits of the phone used to authenticate the recipient
        /// </summary>
        public string AuthenticatedPhoneNumberLastDigits { get; set; }
        /// <summary>
        /// Holds the name of the registered app used to authenticate the recipient
        /// </summary>
        public ApplicationDisplayModel AuthenticatedApplication { get; set; }

        /// <summary>
        /// Holds data about authenticated selfie
        /// </summary>
        public SelfieModel AuthenticatedSelfie { get; set; }

        /// <summary>
        /// Holds data about authenticated pix payment
        /// </summary>
        public PixAuthenticationModel AuthenticatedPix { get; set; }

        /// <summary>
        /// Holds data about authenticated liveness check
        /// </summary>
        public LivenessAuthenticationModel LivenessData { get; set; }
        /// <summary>
        /// Timestamp is a DateTimeOffset, so the offset is kept.
        /// </summary>
        public GeolocationModel Geolocation { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// EvidencesSha256 holds a SHA-256 digest as a string.
        /// </summary>
        public string EvidencesSha256 { get; set; }

        /// <summary>
        /// Holds full phone number
        /// </summary>
        public string AuthenticatedPhoneNumber { get; set; }

        /// <summary>
        /// Original Binary that was signed
        /// </summary>
        public byte[] File { get; set; }

        /// <summary>
        /// Ticket that maps to the binary that was signed
        /// </summary>
        public string FileTicket { get; set; }
    }
}

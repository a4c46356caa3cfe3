using Melsano.Signer.Api.Applications;
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Evidence gathered for one signature. AuthenticationTypes lists the methods used. Each detail
    /// object (AuthenticatedSelfie, AuthenticatedPix, AuthenticatedApplication, LivenessData)
    /// belongs to one method, so those for methods not listed can be null.
    /// AuthenticatedPhoneNumberLastDigits keeps four digits, e.g. 1234 for a number ending in 1234,
    /// beside the full AuthenticatedPhoneNumber. Timestamp is a DateTimeOffset, so the offset is
    /// kept with the value. File holds the evidence file bytes, and FileTicket holds a ticket to
    /// fetch it.
    /// </summary>
    public class EvidencesModel
    {
        /// <summary>
        /// The IP Address of the signer. 
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// The User agent of the signer browser
        /// </summary>
        /// <example>Safari</example>
        public string UserAgent { get; set; }
        /// <summary>
        /// All Authentication Types used by the signer to authenticate through Melsano
        /// </summary>
        /// <remarks>
        /// <para>Email - An e-mail with an verification code has been sent to the signer email</para>
        /// <para>SMS - A SMS with an verification code has been sent to the signer phone number</para>
        /// <para>WhatsApp - A Whatsapp message with a verification code has been sent to the signer phone number</para>
        /// <para>OTP - It means that the signer used an Google Authenticator or Microsoft Authenticator registered in his Melsano Account</para>
        /// <para>VerifiedEmail - The signer account has an Google account authentication method or Verified Email</para>
        /// <para>Selfie - An selfie has been used to identify the signer</para>
        /// <para>API - The transaction has been made using and API</para>
        /// <para>SigningApp - The signer used a Signing App to authenticate. SigningApp model is used to identify the app</para>
        /// <para>TrustServiceProvider - The signer used loginid.br to digitaly sign</para>
        /// </remarks>
        /// <example>["Email""]</example>
        public List<AuthenticationTypes> AuthenticationTypes { get; set; }
        /// <summary>
        /// Signer e-mail related to user verified email account
        /// </summary>
        public string AccountVerifiedEmail { get; set; }
        /// <summary>
        /// Authenticated Email
        /// </summary>
        public string AuthenticatedEmail { get; set; }
        /// <summary>
        /// Last 4 Digits of Authenticated Phone Number
        /// </summary>
        /// <example>1234</example>
        public string AuthenticatedPhoneNumberLastDigits { get; set; }
        /// <summary>
        /// The gallery app used to complete the authentication
        /// </summary>
        public ApplicationDisplayModel AuthenticatedApplication { get; set; }
        /// <summary>
        /// Selfie evidences that have been returned by Selfie service
        /// </summary>
        public SelfieModel AuthenticatedSelfie { get; set; }

        /// <summary>
        /// Pix evidences that have been returned by Pix service
        /// </summary>
        public PixAuthenticationModel AuthenticatedPix { get; set; }

        /// <summary>
        /// Liveness Authentication Data
        /// </summary>
        public LivenessAuthenticationModel LivenessData { get; set; }

        /// <summary>
        /// The Geolocation of the signer
        /// </summary>
        public GeolocationModel Geolocation { get; set; }
        /// <summary>
        /// The time (in UTC) the digital signature has been placed
        /// </summary>
        /// <example>12-24-2023 12:24:00UTC</example>
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// Totalizer Hash of Melsano Evidences
        /// </summary>
        public string EvidencesSha256 { get; set; }
        
        /// <summary>
        /// Consent data for electronic signature
        /// </summary>
        public EvidenceConsentModel Consent { get; set; }

        /// <summary>
        /// Phone number of the signer
        /// </summary>
        public string AuthenticatedPhoneNumber { get; set; }

        /// <summary>
        /// The evidences file content.
        /// </summary>
        public byte[] File { get; set; }

        /// <summary>
        /// Ticket for fetching the evidences file.
        /// </summary>
        public string FileTicket { get; set; }
    }

    /// <summary>
    /// Consent recorded in the evidences: which terms version was shown, when it was accepted, and
    /// the SHA-256 of those terms. Version is a string here, whereas terms-of-use VersionId values
    /// elsewhere are ints, so do not assume one converts to the other.
    /// </summary>
    public class EvidenceConsentModel
    {
        /// <summary>
        /// Version of the consent terms presented to the user for digital signature
        /// </summary>
        public string Version { get; set; }
        
        /// <summary>
        /// Timestamp when the user explicitly consented to use the digital signature
        /// </summary>
        public DateTimeOffset AcceptedAt { get; set; }
        
        /// <summary>
        /// SHA-256 hash of the complete consent terms presented to the user
        /// </summary>
        public string TermsSha256 { get; set; }
    }
}

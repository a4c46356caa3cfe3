using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Selfie validation result. Probability and Similarity are nullable and may be absent.
    /// </summary>
    public class DatavalidSelfieValidationResponse
    {
        public bool Available { get; set; }
        public Probability? Probability { get; set; }

        public float? Similarity { get; set; }
        public string PgccHashId { get; set; }
        public string PgccExternalReferenceId { get; set; }
        public string PgccProviderType { get; set; }
        public BiometricConsentEvidenceModel BiometricConsent { get; set; }
    }

    /// <summary>
    /// RequestedAt is nullable so that Required can reject a missing value, which a non-nullable
    /// DateTimeOffset would always pass. TextHash must be exactly 64 lowercase hex characters, so
    /// uppercase hex fails.
    /// </summary>
    public class BiometricConsentRegistrationRequest
    {
        public Guid? FlowActionId { get; set; }
        public string Ticket { get; set; }

        /// <summary>
        /// Timestamp in ISO format returned by the frontend when the consent was displayed. Value must come from new Date().toISOString() (UTC). Required when using biometric consent.
        /// </summary>
        [Required]
        public DateTimeOffset? RequestedAt { get; set; }
        /// <summary>
        /// SHA-256 hash (64 hex) of the displayed consent text. Required when using biometric consent.
        /// </summary>
        [Required]
        [RegularExpression("^[0-9a-f]{64}$")]
        public string TextHash { get; set; }
        public Guid AuthenticationId { get; set; }
    }

    /// <summary>
    /// Recorded consent: when it was requested, answered and when it expires, plus the hash of the
    /// text shown.
    /// </summary>
    public class BiometricConsentEvidenceModel
    {
        public string Id { get; set; }

        public DateTimeOffset RequestedAt { get; set; }
        public DateTimeOffset AnsweredAt { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
        public string TextHash { get; set; }
    }
}

/*
 * Defines the data for a certificate notification, the summary of one, and the coded enums for its
 * status and action. Name is marked with a Required data annotation, while Description and
 * ExpirationDate may stay null. The summary adds the notification and certificate Guids, a status,
 * a creation date, and an action Guid whose kind ActionType gives. Each enum member carries a
 * short Code attribute in addition to its number.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.CertificateNotifications
{
    /// <summary>
    /// A notification shown to the holder of a certificate; a pending signature is one kind.
    /// </summary>
    public class CertificateNotificationData
    {
        [Required]
        public LocalizedString Name { get; set; }

        public LocalizedString Description { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }
    }
}

namespace Melsano.Psc.Api.CertificateNotifications
{
    public class CertificateNotificationSummary
    {
        public System.Guid Id { get; set; }
        public System.Guid CertificateId { get; set; }
        public LocalizedString Name { get; set; }
        public LocalizedString Details { get; set; }
        public CertificateNotificationStatus Status { get; set; }
        public System.DateTimeOffset CreationDate { get; set; }
        public System.Guid ActionId { get; set; }
        public CertificateNotificationActionTypes ActionType { get; set; }
        public System.DateTimeOffset? ExpirationDate { get; set; }
    }
}

namespace Melsano.Psc.Api
{
    public enum CertificateNotificationStatus
    {
        /// <summary>
        /// Numbering starts at 1, so an unset status, which is 0, matches no member.
        /// </summary>
        [Melsano.DataAnnotations.Code("SNT")] Sent = 1,
        [Melsano.DataAnnotations.Code("SIG")] Signed = 2,
        [Melsano.DataAnnotations.Code("CLS")] Closed = 3,
        [Melsano.DataAnnotations.Code("DSC")] Discarded = 4,
        [Melsano.DataAnnotations.Code("EXP")] Expired = 5,
        [Melsano.DataAnnotations.Code("EWA")] ExpiredWithoutAction = 6,
    }

    public enum CertificateNotificationActionTypes
    {
        /// <summary>
        /// None is 0, so an ActionType that is never set reads as None.
        /// </summary>
        [Melsano.DataAnnotations.Code("NONE")] None = 0,
        [Melsano.DataAnnotations.Code("PSIG")] PendingSignature = 1,
    }
}

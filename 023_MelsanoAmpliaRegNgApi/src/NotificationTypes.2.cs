/*
 * Notification kinds, each tagged with a two-character Code; no values are assigned, so they run
 * from 0 for IssueCertificate to 9 for VideoIdentificationLink.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum NotificationTypes
    {
        /// <summary>
        /// Because IssueCertificate is 0 it is also the default value, so an unset field reads as
        /// this member.
        /// </summary>
        [Melsano.DataAnnotations.Code("IC")]
        IssueCertificate,
        [Melsano.DataAnnotations.Code("AC")]
        ApprovedCertificate,
        [Melsano.DataAnnotations.Code("CI")]
        CertificateIssued,
        [Melsano.DataAnnotations.Code("CR")]
        CertificateRevoked,
        [Melsano.DataAnnotations.Code("VI")]
        VideoConferenceInvite,
        [Melsano.DataAnnotations.Code("RA")]
        CertificateRenewalAlert,
        [Melsano.DataAnnotations.Code("AI")]
        AgentCertificateIssuance,
        [Melsano.DataAnnotations.Code("K2")]
        EarlyIssueKey2,
        [Melsano.DataAnnotations.Code("OP")]
        OrderPendency,
        [Melsano.DataAnnotations.Code("VD")]
        VideoIdentificationLink
    }
}

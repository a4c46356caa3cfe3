/*
 * Holds one managed certificate as a read-only snapshot built from the API model, exposing its
 * identity, subject, certificate, key and lock states.
 */
using System;
using System.Collections.Generic;
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Client.CertificateManagement
{
    /// <summary>
    /// A certificate whose key is kept by Amplia, as returned by the certificate management API.
    /// </summary>
    public class ManagedCertificate
    {
        public Guid Id { get; }
        public string OrderNumber { get; }
        public string CertificateType { get; }
        public string SubjectIdentifier { get; }
        public string SubjectDisplayName { get; }
        public DateTimeOffset DateCreated { get; }
        public Guid SubscriptionId { get; }
        public string SmsAuthenticationNumber { get; }
        public CertificateInformation Certificate { get; }
        public byte[] CertificateContent { get; }
        public AuthenticationLockState PinLockState { get; }
        public AuthenticationLockState PukLockState { get; }
        public AuthenticationLockState SmsLockState { get; }
        public List<ManagedCertificateMetadata> Metadata { get; }
        public string CertificateDownloadUrl { get; }
        public Guid KeyId { get; }
        public string KeyName { get; }
        public bool IsKeyDeleted { get; }

        /// <summary>
        /// Copies every field of the model once. Nested certificate and lock state models are
        /// wrapped in their client types only when present, so Certificate, PinLockState,
        /// PukLockState and SmsLockState may each be null.
        /// </summary>
        internal ManagedCertificate(ManagedCertificateModel model)
        {
            Id = model.Id;
            OrderNumber = model.OrderNumber;
            CertificateType = model.CertificateType;
            SubjectIdentifier = model.SubjectIdentifier;
            SubjectDisplayName = model.SubjectDisplayName;
            DateCreated = model.DateCreated;
            SubscriptionId = model.SubscriptionId;
            SmsAuthenticationNumber = model.SmsAuthenticationNumber;
            Certificate = model.Certificate != null ? new CertificateInformation(model.Certificate) : null;
            // CertificateContent and Metadata are the same array and list instances as the
            // model's, not copies, so changes to them show through both objects.
            CertificateContent = model.CertificateContent;
            PinLockState = model.PinLockState != null ? new AuthenticationLockState(model.PinLockState) : null;
            PukLockState = model.PukLockState != null ? new AuthenticationLockState(model.PukLockState) : null;
            // Each of the three lock states is checked on its own, so a certificate may report a
            // PIN lock state while its SMS lock state is null.
            SmsLockState = model.SmsLockState != null ? new AuthenticationLockState(model.SmsLockState) : null;
            Metadata = model.Metadata;
            CertificateDownloadUrl = model.CertificateDownloadUrl;
            KeyId = model.KeyId;
            KeyName = model.KeyName;
            IsKeyDeleted = model.IsKeyDeleted;
        }
    }
}

using System;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Fields shared by every key view.
    /// </summary>
    public class KeySummary
    {
        /// <summary>
        /// Id and owning subscription, both set by the service.
        /// </summary>
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// The name of this Key to be stored on the server.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// When set, KeyModel also carries a Csr.
        /// </summary>
        public Guid? AssociatedCAId { get; set; }
        /// <summary>
        /// When true, operations must supply a Pin or a Puk.
        /// </summary>
        public bool IsPinProtected { get; set; }
    }

    /// <summary>
    /// A key that is waiting for purge confirmation.
    /// </summary>
    public class KeyPurgeConfirmationSummary : KeySummary
    {
        /// <summary>
        /// When and why the key was deleted; the other fields depend on the reason.
        /// </summary>
        public DateTimeOffset DeletionDate { get; set; }
        public KeyDeletionReasons DeletionReason { get; set; }

        /// <summary>
        /// If <see cref="DeletionReason"/> == <see cref="KeyDeletionReasons.KeyRotation"/>, then this field identifies the
        /// name of the partition that triggered the rotation. If null, invalid or specifies any other reason for deletion,
        /// this field is null.
        /// </summary>
        public string PartitionName { get; set; }

        /// <summary>
        /// If <see cref="DeletionReason"/> == <see cref="KeyDeletionReasons.KeyRotation"/>, then this field identifies the
        /// key store assigned to the partition that triggered the rotation. If null, invalid or specifies any other reason for deletion,
        /// this field is null.
        /// </summary>
        public string PartitionKeyStore { get; set; }

        /// <summary>
        /// <para>
        /// If <see cref="DeletionReason"/> == <see cref="KeyDeletionReasons.RetiredAfterCertificateManagement"/>,
        /// this field identifies the order number associated to the managed certificate that was retired along with this key.
        /// If null, invalid or specifies any other reason for deletion, this field is null.
        /// </para>
        /// </summary>
        public string ManagedCertificateOrderNumber { get; set; }
    }
}

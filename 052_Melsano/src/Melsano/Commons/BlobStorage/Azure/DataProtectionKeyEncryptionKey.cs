/*
 * Adapts ASP.NET Core Data Protection to the Azure SDK key-encryption-key interface, so blob
 * content keys are wrapped by a data protector. Wrapping calls Protect and unwrapping calls
 * Unprotect on one purpose-bound protector. The algorithm argument and the cancellation token are
 * ignored. The async methods run the synchronous ones and return completed tasks. A wrapped key
 * unprotects only with the same purpose and data protection key ring.
 */
namespace Melsano.Commons.BlobStorage.Azure
{
    using Microsoft.AspNetCore.DataProtection;
    using global::Azure.Core.Cryptography;
    using System;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// This class provides a mechanism for encrypting/unencrypting keys for encrypted
    /// keys in Azure Blob storage.
    /// </summary>
    internal class DataProtectionKeyEncryptionKey : IKeyEncryptionKey
    {
        /// <summary>
        /// The purpose isolates this protector, so changing it makes keys wrapped earlier fail to
        /// unprotect.
        /// </summary>
        private const string DataProtectionPurpose = "BlobKeyEncryption";
        /// <summary>
        /// Lazy defers CreateProtector until the first wrap or unwrap, and its default thread-safe
        /// mode gives all calls one shared protector.
        /// </summary>
        private readonly Lazy<IDataProtector> dataProtector;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataProtectionKeyEncryptionKey"/> class.
        /// </summary>
        /// <param name="dataProtectionProvider">
        /// The data protection provider.
        /// </param>
        public DataProtectionKeyEncryptionKey(IDataProtectionProvider dataProtectionProvider)
        {
            this.dataProtector = new Lazy<IDataProtector>(() =>
                dataProtectionProvider.CreateProtector(DataProtectionPurpose));
        }

        /// <inheritdoc />
        public string KeyId => "DataProtectionKeyEncryptionKey";

        /// <inheritdoc />
        public byte[] UnwrapKey(
            string algorithm,
            ReadOnlyMemory<byte> encryptedKey,
            CancellationToken cancellationToken = default) 
            => this.dataProtector.Value.Unprotect(encryptedKey.ToArray());

        /// <inheritdoc />
        public Task<byte[]> UnwrapKeyAsync(
            string algorithm,
            ReadOnlyMemory<byte> encryptedKey,
            CancellationToken cancellationToken = default)
            => Task.FromResult(this.UnwrapKey(algorithm, encryptedKey, cancellationToken));

        /// <inheritdoc />
        public byte[] WrapKey(
            string algorithm,
            ReadOnlyMemory<byte> key,
            CancellationToken cancellationToken = default) 
            => this.dataProtector.Value.Protect(key.ToArray());

        /// <inheritdoc />
        public Task<byte[]> WrapKeyAsync(
            string algorithm,
            ReadOnlyMemory<byte> key,
            CancellationToken cancellationToken = default)
            => Task.FromResult(this.WrapKey(algorithm, key, cancellationToken));
    }
}

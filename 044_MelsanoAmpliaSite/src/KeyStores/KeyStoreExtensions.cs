using Melsano.Abstractions;
using Melsano.Amplia.Site.Entities;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.KeyStores;

public static class KeyStoreExtensions
{
    /// <summary>
    /// Signs an arbitrary hash value using the specified hash algorithm.
    /// It will be encoded into a DigestInfo structure before signing.
    /// </summary>
    public static async Task<byte[]> SignHashAsync(this IKeyStore keyStore, KeyStoreParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken = default)
    {
        // Always connects to the root, and the CSP is disposed when this method returns.
        using var csp = await keyStore.ConnectRootAsync();
        var signature = await csp.SignHashAsync(keyParams, hash, hashAlgorithm, null, cancellationToken);

        return signature;
    }


    /// <summary>
    /// Connects to the key store root or partition, automatically setting the PIN on the returned CSP when connecting to the root.
    /// Whenever this method returns, the PIN will alredy be set on the CSP (or setting the PIN isn't required).
    /// </summary>
    /// <param name="legacyPin">The PIN to use when signing with legacy keys generated on the root of a key store.</param>
    /// <returns>The CSP ready to sign</returns>
    /// <exception cref="InvalidOperationException">The partition is PIN-protected but a PIN was not given</exception>
    public static Task<IKeyStoreCsp> ConnectRootOrPartitionAsync(this IKeyStore keyStore, KeyStorePartition partition, string pin, out string legacyPin)
    {
        if (partition.IsRoot)
        {
            // The root partition is a special case. It is not subject to PIN attempts, and it supports legacy keys.

            legacyPin = pin;
            return keyStore.ConnectRootAsync();
        }

        // A null or empty PIN for a non-root partition is rejected before any connection is
        // attempted.
        if (string.IsNullOrEmpty(pin))
        {
            throw new InvalidOperationException($"The partition {partition.Name} of key store {partition.KeyStore} is PIN-protected but a PIN was not given");
        }

        // The PIN is consumed by the partition connection, so no legacy PIN applies.
        legacyPin = null;
        return keyStore.ConnectPartitionPinAsync(partition, pin, false, false);
    }

    public static async Task<DateTimeOffset> GetDateOrDefaultAsync(this IKeyStore keyStore, ITimeProvider timeProvider)
    {
        // Falls back to the local clock when the key store cannot report its own date.
        if (keyStore.SupportsGetDate)
        {
            return await keyStore.GetDateAsync();
        }
        return timeProvider.Now;
    }
}

using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;

namespace Melsano.Spa.Engine.Authentication;

public interface IApiKeyHasher
{
    string HashKey(byte[] key);
    PasswordVerificationResult VerifyHashedKey(string hashedKey, byte[] providedKey);
}

/// <summary>
/// Hashed key with the following format (all bytes).
/// 1: format flags (the most significant bit (bit 7) should be set, to avoid conflicts with a potential ASP.NET Identity v2 hashes)
/// 2: hash algorithm ID
/// n: hashed data
/// </summary>
public class ApiKeyHasher : IApiKeyHasher
{
    /// <summary>
    /// 0b1000_0001 sets bit 7 and marks version 1. Verification rejects any other first byte, so
    /// changing this value invalidates every stored hash.
    /// </summary>
    private const byte FormatV1 = 0b1000_0001;

    private const HashAlgIds DefaultHashAlgId = HashAlgIds.Sha256;

    public string HashKey(byte[] key)
    {
        byte[] hash;
        // This always hashes with SHA-256 and records ID 2. That matches DefaultHashAlgId, so keys
        // written here verify as Success, not SuccessRehashNeeded.
        using (HashAlgorithm hashAlg = getHashAlgorithm(HashAlgIds.Sha256))
        {
            hash = hashAlg.ComputeHash(key);
        }
        // SHA-256 gives 32 bytes, so the buffer is 34 bytes. That encodes to 48 Base64 characters.
        var buff = new byte[2 + hash.Length];
        var i = 0;
        // 1 byte: format flags
        buff[i++] = FormatV1;
        // 1 byte: hash algorithm ID
        buff[i++] = (byte)HashAlgIds.Sha256;
        // n bytes: hash
        Buffer.BlockCopy(hash, 0, buff, i, hash.Length);

        return Convert.ToBase64String(buff);
    }

    public PasswordVerificationResult VerifyHashedKey(string hashedKey, byte[] providedKey)
    {
        // Malformed Base64 throws FormatException here instead of returning Failed.
        byte[] decoded = Convert.FromBase64String(hashedKey);

        // ensure we have at least 3 bytes of data (1 for format flags, 1 for hash algorithm ID, and at least 1 for the hash)
        if (decoded.Length < 3)
        {
            return PasswordVerificationResult.Failed;
        }

        var offset = 0;

        if (decoded[offset++] != FormatV1)
        {
            return PasswordVerificationResult.Failed;
        }

        // An unknown algorithm byte makes getHashAlgorithm throw NotSupportedException, not return
        // Failed.
        var hashAlgId = (HashAlgIds)decoded[offset++];

        var hash = new byte[decoded.Length - offset];
        Buffer.BlockCopy(decoded, offset, hash, 0, hash.Length);

        byte[] computedHashedKey;
        using (HashAlgorithm hashAlg = getHashAlgorithm(hashAlgId))
        {
            computedHashedKey = hashAlg.ComputeHash(providedKey);
        }

        // compare provided hash with stored hash (use constant time comparison to prevent timing attacks)
        if (!byteArraysEqual(computedHashedKey, hash))
        {
            return PasswordVerificationResult.Failed;
        }

        // Keys hashed with SHA-1, SHA-384 or SHA-512 still verify, but they tell the caller to
        // store a new hash.
        if (hashAlgId != DefaultHashAlgId)
        {
            return PasswordVerificationResult.SuccessRehashNeeded;
        }

        return PasswordVerificationResult.Success;
    }

    /// <summary>
    /// Inlining and optimization are disabled so the JIT cannot turn the loop into an early exit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private static bool byteArraysEqual(byte[]? a, byte[]? b)
    {
        if (a == null && b == null)
        {
            return true;
        }
        if (a == null || b == null || a.Length != b.Length)
        {
            return false;
        }
        var areSame = true;
        for (var i = 0; i < a.Length; i++)
        {
            // The loop has no early exit, so every byte is compared and the time depends only on
            // the length.
            areSame &= a[i] == b[i];
        }
        return areSame;
    }

    private static HashAlgorithm getHashAlgorithm(HashAlgIds algId)
    {
        switch (algId)
        {
            case HashAlgIds.Sha1:
                return SHA1.Create();
            case HashAlgIds.Sha256:
                return SHA256.Create();
            case HashAlgIds.Sha384:
                return SHA384.Create();
            case HashAlgIds.Sha512:
                return SHA512.Create();
            default:
                throw new NotSupportedException($"Unsupported hash algorithm ID: {(int)algId} ({algId})");
        }
    }

    /// <summary>
    /// These IDs are written into stored hashes, so renumbering them breaks existing keys.
    /// </summary>
    private enum HashAlgIds
    {
        Sha1 = 1,
        Sha256 = 2,
        Sha384 = 3,
        Sha512 = 4,
    }
}

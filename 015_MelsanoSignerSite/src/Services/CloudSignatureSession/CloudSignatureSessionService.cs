using System.Security.Cryptography;
using System.Text.Json;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.CloudSignatureSession;

/// <summary>
/// Keeps a cloud (CSC/Cloudhub) signature session for reuse: the session data is stored as a blob
/// encrypted (AES-GCM) under a random key that only the client receives, with a row that lets the
/// cleanup job delete the blob once the session has expired.
/// </summary>
public class CloudSignatureSessionService
{
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly CloudSignatureSessionBlobRepository repository;
    private readonly IBlobStorage<BlobStorageFolders> blobStorage;

    public CloudSignatureSessionService(CloudSignatureSessionBlobRepository repository, IBlobStorage<BlobStorageFolders> blobStorage)
    {
        this.repository = repository;
        this.blobStorage = blobStorage;
    }

    public async Task<CloudSignatureSessionHandle> OpenSessionAsync(Guid subscriptionId, Guid userId, string provider, string accessToken, int durationMinutes, bool viaCloudhub)
    {
        var now = DateTime.UtcNow;
        var data = new CloudSignatureSessionData
        {
            UserId = userId,
            Provider = provider,
            AccessToken = accessToken,
            ViaCloudhub = viaCloudhub,
            OpenedAtUtc = now,
            ExpiresAtUtc = now.AddMinutes(durationMinutes),
        };

        var id = Guid.NewGuid();
        var key = RandomNumberGenerator.GetBytes(KeySize);
        await blobStorage.PutAsync(BlobStorageFolders.CloudSignatureSessions, id.ToString(), encrypt(data, key));
        await repository.AddAsync(new CloudSignatureSessionBlob
        {
            Id = id,
            SubscriptionId = subscriptionId,
            ExpiresAt = new DateTimeOffset(data.ExpiresAtUtc, TimeSpan.Zero),
        });

        return new CloudSignatureSessionHandle
        {
            SessionId = id.ToString(),
            Key = Convert.ToBase64String(key),
            ExpiresAtUtc = data.ExpiresAtUtc,
        };
    }

    /// <summary>
    /// NotFound when the id, the key or the stored session does not fit (unknown or deleted
    /// session, wrong key, another user or provider); Expired when the session ended, by its own
    /// end or by the organization's current duration counted from its opening.
    /// </summary>
    public async Task<CloudSignatureSessionReuse> TryReuseSessionAsync(Guid userId, string provider, string sessionId, byte[] key, int durationMinutes)
    {
        if (key is not { Length: KeySize } || !Guid.TryParse(sessionId, out var id))
        {
            return CloudSignatureSessionReuse.NotFound();
        }

        var content = await blobStorage.GetIfExistsAsync(BlobStorageFolders.CloudSignatureSessions, id.ToString());
        if (content is null || content.Length < NonceSize + TagSize)
        {
            return CloudSignatureSessionReuse.NotFound();
        }

        CloudSignatureSessionData data;
        try
        {
            data = decrypt(content, key);
        }
        catch (CryptographicException)
        {
            return CloudSignatureSessionReuse.NotFound();
        }

        if (data is null || data.UserId != userId || data.Provider != provider)
        {
            return CloudSignatureSessionReuse.NotFound();
        }

        var now = DateTime.UtcNow;
        if (now >= data.ExpiresAtUtc || now >= data.OpenedAtUtc.AddMinutes(durationMinutes))
        {
            return CloudSignatureSessionReuse.Expired();
        }

        return CloudSignatureSessionReuse.Reused(data);
    }

    private static byte[] encrypt(CloudSignatureSessionData data, byte[] key)
    {
        var plain = JsonSerializer.SerializeToUtf8Bytes(data);
        var result = new byte[NonceSize + TagSize + plain.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plain, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
        return result;
    }

    private static CloudSignatureSessionData decrypt(byte[] content, byte[] key)
    {
        var plain = new byte[content.Length - NonceSize - TagSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(content.AsSpan(0, NonceSize), content.AsSpan(NonceSize + TagSize), content.AsSpan(NonceSize, TagSize), plain);
        return JsonSerializer.Deserialize<CloudSignatureSessionData>(plain);
    }
}

namespace Melsano.TelreTo.Site.Services.Bio;

using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// <para>
/// Stores bio data in a way that its persistence does not survive server outage.
/// </para>
/// <para>
/// It encrypts the data before storing it and only decrypts it when it's requested.
/// </para>
/// </summary>
public class BioDataStorage
{
    /// <summary>
    /// Storage where encrypted data is actually stored.
    /// </summary>
    private BlobStorage blobStorage;

    /// <summary>
    /// When this service is instantiated, specify JSON settings to convert enums
    /// to strings when serializing.
    /// </summary>
    private readonly JsonSerializerSettings jsonSerializerSettings;

    /// <summary>
    /// An encryption and decryption utility made available by .NET. The private key
    /// can only exist in a single server. If it restarts, all data encrypted with the
    /// previous key becomes inaccessible.
    /// </summary>
    private readonly Lazy<IDataProtector> dataProtector;

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="blobStorage"></param>
    /// <param name="dataProtectionProvider"></param>
    public BioDataStorage(BlobStorage blobStorage, IDataProtectionProvider dataProtectionProvider)
    {
        // Blob names and folders pass straight through, so any blob layout rules come from the
        // underlying storage.
        this.blobStorage = blobStorage;
        // Enums are written as names rather than numbers, and no indentation is added, keeping the
        // stored JSON compact.
        this.jsonSerializerSettings = new JsonSerializerSettings
        {
            Converters = new StringEnumConverter[] { new StringEnumConverter() },
            Formatting = Newtonsoft.Json.Formatting.None
        };
        // The protector is created on first use, not in the constructor. The purpose string
        // isolates these payloads: a protector with another purpose cannot unprotect them.
        this.dataProtector = new Lazy<IDataProtector>(() =>
        {
            return dataProtectionProvider.CreateProtector(DataProtectionPurposes.BioDataStorage);
        });
    }

    /// <summary>
    /// Puts the specified bytes in a blob with the specified ID, after encrypting it.
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <param name="content"></param>
    /// <returns></returns>
    public async Task PutAsync(BlobStorageFolders folder, string blobName, byte[] content)
    {
        await blobStorage.PutAsync(folder, blobName, encryptContent(content));
    }

    /// <summary>
    /// Puts the specified bytes in a blob with the specified ID, after encrypting it.
    /// It returns information about the uploaded data, like its digest.
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <param name="content"></param>
    /// <returns></returns>
    public async Task<DataBlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content)
    {
        // The length and digest come back from blob storage for the encrypted bytes as uploaded,
        // not for the plaintext. The cast to int assumes a blob under 2 GB.
        var blobInfo = await blobStorage.PutAndComputeDigestAsync(folder, blobName, encryptContent(content), Constants.BioSessionDataBlobHashAlgorithm);
        return new DataBlobInfo((int)blobInfo.Length, blobInfo.Checksum);
    }

    /// <summary>
    /// Encrypts the specified content and returns an encrypted version.
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    private byte[] encryptContent(byte[] content)
    {
        // Protect produces new ciphertext on each call, so the same input yields different blobs
        // and different digests.
        return dataProtector.Value.Protect(content);
    }

    /// <summary>
    /// Gets the bytes in the blob with the specified ID, after decrypting it.
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <returns></returns>
    public async Task<byte[]> GetAsync(BlobStorageFolders folder, string blobName)
    {
        // Unprotect throws if the key is gone or the payload has been altered; this code does not
        // catch it.
        var dataProtector = this.dataProtector.Value;
        var encryptedContent = await blobStorage.GetAsync(folder, blobName);

        return dataProtector.Unprotect(encryptedContent);
    }

    /// <summary>
    /// Puts a JSON-serialized version of the specified object in the blob with the specified ID, after encrypting it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public Task PutAsJsonAsync<T>(BlobStorageFolders folder, string blobName, T value)
    {
        // The same settings are used here and in GetAsJsonAsync, so enum names written here must
        // match the enum members when read back.
        return PutAsync(folder, blobName, System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, jsonSerializerSettings)));
    }

    /// <summary>
    /// Puts a JSON-serialized version of the specified object in the blob with the specified ID, after encrypting it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="folder"></param>
    /// <param name="blobId"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public Task PutAsJsonAsync<T>(BlobStorageFolders folder, Guid blobId, T value)
    {
        return PutAsJsonAsync(folder, blobId.ToString(), value);
    }

    /// <summary>
    /// Gets a JSON-serialized object then desirializes it in the blob with the specified ID, after decrypting it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <returns></returns>
    public async Task<T?> GetAsJsonAsync<T>(BlobStorageFolders folder, string blobName)
    {
        var encoding = System.Text.Encoding.UTF8;
        var json = encoding.GetString(await GetAsync(folder, blobName));
        // Deserialization does not use the enum-string settings, but Newtonsoft still reads enum
        // names by default. A JSON "null" payload yields the default value.
        return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// Gets a JSON-serialized object then desirializes it in the blob with the specified ID, after decrypting it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="folder"></param>
    /// <param name="blobId"></param>
    /// <returns></returns>
    public Task<T?> GetAsJsonAsync<T>(BlobStorageFolders folder, Guid blobId)
    {
        return GetAsJsonAsync<T>(folder, blobId.ToString());
    }

    /// <summary>
    /// Deletes the blob with the specified ID.
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="blobName"></param>
    /// <returns></returns>
    public Task DeleteAsync(BlobStorageFolders folder, string blobName)
    {
        return blobStorage.DeleteAsync(folder, blobName);
    }
}

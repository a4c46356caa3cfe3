/*
 * Issues and checks opaque tokens that describe a stored blob. BlobTokenData holds the folder,
 * name, MIME type, length, an optional expiry and an optional upload ticket, serialized as JSON
 * with one-letter keys. The provider sets the expiry, protects the JSON with the blob-token
 * protector from the data protection provider, and reverses this when validating. EnsureValidToken
 * adds the expiry check on top of TryValidate.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services;

public class BlobTokenData {
    [JsonProperty("f")]
    public BlobStorageFolders Folder { get; set; }
    [JsonProperty("n")]
    public string Name { get; set; }
    [JsonProperty("t")]
    public string MimeType { get; set; }
    [JsonProperty("l")]
    public long Length { get; set; }
    [JsonIgnore]
    public DateTimeOffset? ExpiresOn { get; set; }
    [JsonProperty("e")]
    public long? ExpiresOnUtcTicks { get => ExpiresOn?.UtcTicks; set => ExpiresOn = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    [JsonProperty("u")]
    public string? UploadTicket { get; set; }

    public string Serialize() {
        return JsonConvert.SerializeObject(this);
    }

    public static BlobTokenData Deserialize(string s) {
        return JsonConvert.DeserializeObject<BlobTokenData>(s);
    }
}

public class BlobTokenProvider {
    private readonly IDataProtectionProvider dataProtectionProvider;
    private readonly ILogger<BlobTokenProvider> logger;
    private readonly IOptions<AppGeneralConfig> appConfig;

    public BlobTokenProvider(IDataProtectionProvider dataProtectionProvider, ILogger<BlobTokenProvider> logger, IOptions<AppGeneralConfig> appConfig) {
        this.dataProtectionProvider = dataProtectionProvider;
        this.logger = logger;
        this.appConfig = appConfig;
    }
    
    /// <summary>
    /// Issues a token for the given blob
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="name">The name of the blob within the folder.</param>
    /// <param name="mimeType">The mime type of the blob.</param>
    /// <param name="length">The length of the blob.</param>
    public string Issue(BlobStorageFolders folder, string name, string mimeType, long length, bool persistent = false) {
        return Issue(new BlobTokenData {
            Folder = folder, 
            Name = name,
            MimeType = mimeType,
            Length = length
        }, persistent);
    }

    public string Issue(BlobTokenData tokenData, bool persistent = false) {
        // This overwrites any expiry already set on the passed data. A non-persistent token issued
        // at 10:00 with a 30-minute validity expires at 10:30; a persistent token gets no expiry.
        tokenData.ExpiresOn = persistent ? null : DateTimeOffset.Now + appConfig.Value.BlobTokenValidity;
        return dataProtectionProvider.CreateBlobTokenProtector().Protect(tokenData.Serialize());
    }

    public bool TryValidate(string token, out BlobTokenData? tokenData) {
        try {
            // Any failure, whether Unprotect rejects the token or the JSON does not parse, is
            // logged at information level and reported as false. Expiry is not checked here.
            tokenData = BlobTokenData.Deserialize(dataProtectionProvider.CreateBlobTokenProtector().Unprotect(token));
            return true;
        } catch (Exception ex) {
            logger.LogInformation(EventIds.BadBlobToken, ex, "Received invalid blob token");
            tokenData = null;
            return false;
        }
    }

    /// <summary>
    /// Ensures that the token is valid, throwing an ApiException if it isn't.
    /// </summary>
    /// <param name="token">The blob token.</param>
    /// <param name="tokenData">Token data.</param>
    public void EnsureValidToken(string token, out BlobTokenData tokenData) {
        if (!TryValidate(token, out tokenData)) {
            throw new ApiException(ErrorCodesV2.BadBlobToken, "Bad blob token");
        }

        // A token without an expiry is accepted. The comparison is inclusive, so a token is
        // already rejected at its exact expiry instant.
        if (tokenData.ExpiresOn.HasValue) {
            if (DateTimeOffset.Now >= tokenData.ExpiresOn.Value) {
                throw new ApiException(ErrorCodesV2.BlobTokenExpired, "Blob token has expired");
            }
        }
    }
}

using Melsano.FaceTec.Client;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using IFaceTecHttpClient = Melsano.TelreTo.Site.Classes.FaceTec.IFaceTecHttpClient;

namespace Melsano.TelreTo.Site.Services.FaceTec;

/// <summary>
/// Manages FaceTec encryption key lifecycle by interfacing with the FaceTec HTTP API.
/// <para/>
/// Responsibilities:
/// <list type="bullet">
///   <item>Resolves the current encryption key on startup</item>
///   <item>Provides the current encryption key ID for face map storage and a cached map
///          of all known endpoint-to-key mappings</item>
///   <item>Ensures a valid encryption key record exists for the FaceTec public key the app connects to</item>
/// </list>
/// <para/>
/// On the first request for an endpoint the manager:
/// <list type="number">
///   <item>Calls FaceTec's <c>ExportFaceMapPublicKey</c> endpoint to fetch the server's public key</item>
///   <item>Computes the public key thumbprint and checks <see cref="knownKeys"/>; if not found it gets or creates
///          the <see cref="FaceTecEncryptionKey"/> record and caches the result</item>
/// </list>
/// </summary>
public class FaceTecEncryptionKeyManager
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptions<FaceTecOptions> _options;
    private readonly ILogger<FaceTecEncryptionKeyManager> _logger;

    private const string PemBeginMarker = "-----BEGIN PUBLIC KEY-----";
    private const string PemEndMarker = "-----END PUBLIC KEY-----";

    /// <summary>
    /// Maps public key thumbprints to their corresponding database key IDs.
    /// Updated whenever a key record is looked up or created.
    /// </summary>
    private readonly ConcurrentDictionary<string, Guid> knownKeys;

    /// <summary>
    /// Maps FaceTec endpoints to their corresponding database key IDs. Populated when <see cref="GetCurrentEncryptionKeyIdAsync"/>
    /// is called with a different endpoint than what's currently cached.
    /// </summary>
    private readonly ConcurrentDictionary<string, Guid> expectedKeys;

    public FaceTecEncryptionKeyManager(
        IServiceProvider serviceProvider,
        IOptions<FaceTecOptions> faceTecOptions,
        ILogger<FaceTecEncryptionKeyManager> logger)
    {
        _serviceProvider = serviceProvider;
        _options = faceTecOptions;
        _logger = logger;
        knownKeys = new();
        expectedKeys = new();
    }

    /// <summary>
    /// Resolves the encryption key for the configured endpoint, logging any error.
    /// Does nothing when FaceTec is not enabled.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (!_options.Value.IsEnabled())
        {
            _logger.LogInformation("FaceTec is not enabled; skipping encryption key initialization");
            return;
        }

        using var scope = _serviceProvider.CreateScope();

        try
        {
            // Passing null resolves the HTTP client from a new scope and uses the endpoint from
            // the options.
            await GetCurrentEncryptionKeyIdAsync(null);
        }
        catch (Exception ex)
        {
            // A failure is only logged, so startup continues and a later
            // GetCurrentEncryptionKeyIdAsync call tries again.
            _logger.LogError(ex, "Error while initializing encryption key manager");
        }

    }

    /// <summary>
    /// Returns the DB ID of the encryption key record that corresponds to the
    /// public key the web app should use to encrypt new face maps.
    ///
    /// Flow:
    /// <list type="number">
    ///   <item>If the endpoint is already cached, returns the cached DB ID</item>
    ///   <item>Requests the current public key from FaceTec's API</item>
    ///   <item>Gets or creates the matching record, caches it for the endpoint and returns its ID</item>
    /// </list>
    /// </summary>
    public async Task<Guid> GetCurrentEncryptionKeyIdAsync(IFaceTecHttpClient? httpClient = null)
    {
        var endpoint = httpClient?.GetEndpoint() ?? _options.Value.Endpoint;
        // Once an endpoint is cached its ID is returned for the lifetime of this instance, so the
        // server's public key is never fetched again for that endpoint.
        if(expectedKeys.TryGetValue(endpoint, out var existingKey))
        {
            return existingKey;
        }

        using var scope = _serviceProvider.CreateScope();

        
        if(httpClient is null)
        {
            httpClient = scope.ServiceProvider.GetRequiredService<IFaceTecHttpClient>();
        }

        // Export the server's current face map public key via the FaceTec API
        var exportResult = await httpClient.ExportFaceMapPublicKeyAsync(default);
        var publicKeyBytes = exportResult.FaceMapPublicKey;

        // The entry is written only after the lookup succeeds, so an exception leaves the endpoint
        // uncached and the next call retries.
        expectedKeys[endpoint] = await getOrCreateEncryptionKeyAsync(scope, publicKeyBytes);
        return expectedKeys[endpoint];
    }

    private async Task<Guid> getOrCreateEncryptionKeyAsync(IServiceScope scope, byte[] publicKeyBytes)
    {
        // Keying by thumbprint lets endpoints that share one public key reuse a single ID without
        // another database call.
        var publicKeyThumbprint = Util.ComputeThumbprint(publicKeyBytes);
        if (knownKeys.TryGetValue(publicKeyThumbprint, out var existingKeyId))
        {
            return existingKeyId;
        }

        var repository = scope.ServiceProvider.GetRequiredService<FaceTecRepository>();
        // The repository and the context come from the same scope, so this SaveChangesAsync
        // persists whatever the repository added.
        var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();

        var newKey = await repository.GetOrCreateEncryptionKeyAsync(publicKeyBytes, publicKeyThumbprint);
        // Saving before caching ensures a newly created record is stored before its ID is handed
        // out.
        await dbContext.SaveChangesAsync();

        knownKeys[publicKeyThumbprint] = newKey.Id;
        return newKey.Id;
    }

    /// <summary>
    /// Formats raw SubjectPublicKeyInfo DER bytes into a PEM block:
    /// <c>-----BEGIN PUBLIC KEY-----\n{lines}\n-----END PUBLIC KEY-----</c>
    /// </summary>
    public static string? FormatPemKey(byte[]? keyBytes)
    {
        // Null or empty input yields null rather than a block with only the markers.
        if (keyBytes == null || keyBytes.Length == 0)
        {
            return null;
        }

        // Encode as PEM: -----BEGIN PUBLIC KEY-----\n<chunked base64>\n-----END PUBLIC KEY-----
        var base64 = Convert.ToBase64String(keyBytes, Base64FormattingOptions.InsertLineBreaks);
        return $"{PemBeginMarker}{Environment.NewLine}{base64}{Environment.NewLine}{PemEndMarker}";
    }
}

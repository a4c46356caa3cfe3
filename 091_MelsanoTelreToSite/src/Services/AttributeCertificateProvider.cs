/*
 * Finds an attribute certificate for a signer certificate in Amplia, according to the configured
 * inclusion mode. The public method builds a cache key from the certificate's SHA-256 thumbprint
 * and a hash of the metadata the integration service deems relevant. On a cache miss it runs the
 * private search, which lists Amplia certificates by the integration's query parameter, fetches
 * attribute certificates newest first, and returns the first one the integration calls suitable.
 * Results are cached for the configured duration, null included. A missing result throws when
 * inclusion is Required and is only logged otherwise.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Client;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using Certificate = Melsano.Amplia.Client.Certificate;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Provides attribute certificates from Amplia, with in-memory caching of the results (see <see cref="IMemoryCache"/>).
/// </summary>
public class AttributeCertificateProvider {
    private readonly Microsoft.Extensions.Logging.ILogger<AttributeCertificateProvider> logger;
    private readonly IAttributeCertificateIntegrationService attributeCertificateIntegrationService;
    private readonly IAmpliaService ampliaService;
    private readonly IMemoryCache memoryCache;
    private readonly IOptions<AppGeneralConfig> appConfig;

    /// <summary>
    /// Initializes a new instance of the <see cref="AttributeCertificateProvider"/> class.
    /// </summary>
    /// <param name="attributeCertificateIntegrationService">The <see cref="IAttributeCertificateIntegrationService"/> implementation.</param>
    /// <param name="ampliaService">Gateway for Amplia endpoints.</param>
    /// <param name="memoryCache">The memory cache.</param>
    public AttributeCertificateProvider(
        Microsoft.Extensions.Logging.ILogger<AttributeCertificateProvider> logger,
        IAttributeCertificateIntegrationService attributeCertificateIntegrationService,
        IAmpliaService ampliaService,
        IMemoryCache memoryCache,
        IOptions<AppGeneralConfig> appConfig) {
        this.logger = logger;
        this.attributeCertificateIntegrationService = attributeCertificateIntegrationService;
        this.ampliaService = ampliaService;
        this.memoryCache = memoryCache;
        this.appConfig = appConfig;
    }

    
    public async Task<AttributeCertificate?> GetAttributeCertificateAsync(PKCertificate certificate, NameValueCollection metadata) {
        // Disabled mode returns before any cache lookup or Amplia call.
        if (appConfig.Value.AttributeCertificateInclusion == AttributeCertificateInclusionOptions.Disabled) {
            logger.LogDebug("Attribute certificate inclusion is disabled");
            return null;
        }
        
        var certThumb = EngineUtil.ConvertToHexString(certificate.ThumbprintSHA256);
        var relevantMetadata = attributeCertificateIntegrationService.GetSuitabilityRelevantMetadata(metadata);
        // Only the relevant subset feeds the key, so metadata that differs only in irrelevant
        // entries shares one cache entry. If the integration returns an empty collection, the key
        // effectively depends on the thumbprint alone.
        var relevantMetadataJson = JsonConvert.SerializeObject(relevantMetadata.ToDictionary());
        var metaDigest = DigestAlgorithm.SHA256.ComputeHash(Encoding.UTF8.GetBytes(relevantMetadataJson));
        var metaHash = EngineUtil.ConvertToHexString(metaDigest);
        var cacheKey = $"AttributeCertificateProvider:{certThumb}:{metaHash}";

        logger.LogTrace("Cache key: '{CacheKey}'", cacheKey);
        
        var result = await memoryCache.GetOrCreateAsync(cacheKey, async entry => {
            var sw = Stopwatch.StartNew();
            // Errors are ignored only when inclusion is not Required. In Required mode a query
            // failure propagates out of GetOrCreateAsync and nothing is cached for that key.
            var ampliaCert = await getAttributeCertificateAsync(certificate, metadata, ignoreErrors: appConfig.Value.AttributeCertificateInclusion != AttributeCertificateInclusionOptions.Required);
            logger.LogDebug("Attribute certificate search matching '{CertificateSubject}' ({CertificateThumbprint}) with metadata '{RelevantMetadata}' performed in {Duration} ms yielded {AmpliaCertificateId}",
                certificate.SubjectDisplayName, certThumb, relevantMetadataJson, sw.ElapsedMilliseconds, ampliaCert != null ? ampliaCert.Id.ToString() : "(null)");
            // Expiration is set on every miss, including a null result, so a failed lookup for the
            // same key is not repeated until the entry expires.
            entry.SetAbsoluteExpiration(appConfig.Value.AttributeCertificateCacheDuration);
            if (ampliaCert is null) {
                return null;
            }
            // Only the content bytes from Amplia are decoded and cached, not the Amplia record
            // itself.
            return AttributeCertificate.Decode(ampliaCert.Content);
        });

        // Null here means either that no suitable certificate was found or, in non-Required modes,
        // that a query error was ignored and logged.
        if (result is null) {
            if (appConfig.Value.AttributeCertificateInclusion == AttributeCertificateInclusionOptions.Required) {
                throw new NoSuitableAttributeCertificateAvailableException(certificate, relevantMetadataJson);
            } else {
                // Recommended mode logs a warning; any other non-Required mode that reaches this
                // point logs an error.
                logger.Log(appConfig.Value.AttributeCertificateInclusion == AttributeCertificateInclusionOptions.Recommended ? LogLevel.Warning : LogLevel.Error,
                    EventIds.AttributeCertificateNotFound,
                    "No suitable attribute certificate is available for '{CertificateSubject}' ({CertificateThumbprint}) with metadata '{RelevantMetadata}'",
                    certificate.SubjectDisplayName, certThumb, relevantMetadataJson
                );
            }
        }

        return result;
    }

    /// <summary>
    /// Only the items from a single list call are considered. They are filtered to attribute
    /// certificates and ordered by issue date, newest first, so the most recently issued suitable
    /// certificate wins.
    /// </summary>
    private async Task<Certificate?> getAttributeCertificateAsync(PKCertificate certificate, NameValueCollection metadata, bool ignoreErrors = false) {
        var queryParam = attributeCertificateIntegrationService.GetQueryParameter(certificate);
        try {
            var sw = Stopwatch.StartNew();
            var list = await ampliaService.ListCertificatesAsync(new PaginatedSearchParams { Q = queryParam }, true);
            var candidates = list.Items
                .Where(c => c.Kind == CertificateKinds.AttributeCertificate)
                .OrderByDescending(c => c.DateIssued)
                .ToList();
            logger.LogDebug("Queried Amplia with Q='{QueryParam}' in {Duration} ms, received {CertificatesCount} certificates (total {CertificatesTotalCount}), with {AttributeCertificatesCount} being attribute certificates",
                queryParam, sw.ElapsedMilliseconds, list.Items.Count(), list.TotalCount, candidates.Count);


            foreach (var item in candidates) {
                sw = Stopwatch.StartNew();
                // Each candidate costs one more Amplia call, and the calls run one at a time until
                // a suitable certificate is found.
                var ampliaCert = await ampliaService.GetCertificateAsync(item.Id, true);
                var elapsed = sw.Elapsed;

                var suitable = attributeCertificateIntegrationService.IsSuitable(ampliaCert, metadata);
                logger.LogDebug("Fetched attribute certificate {AmpliaCertificateId} from Amplia in {Duration} ms, suitable: {CertificateSuitable}",
                    ampliaCert.Id,
                    elapsed.TotalMilliseconds,
                    suitable
                );

                if (suitable) {
                    return ampliaCert;
                }
            }
        } catch (Exception ex) when (ignoreErrors) {
            logger.LogError(EventIds.AttributeCertificateQueryError, ex, "Ignored error while querying Amplia for attribute certificate with Q='{QueryParam}'", queryParam);
        }
        // Reached when the list has no attribute certificates, none is suitable, or an error was
        // ignored.
        return null;
    }
}

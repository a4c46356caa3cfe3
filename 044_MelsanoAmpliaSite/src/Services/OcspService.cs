/*
 * Answers OCSP requests for one CA, looked up by repository name. The request passes through a
 * series of checks: OCSP must be enabled, the CA must exist and be active, the request must decode
 * and carry at least one CertID, and every CertID must match the CA's issuer hashes. A failed
 * check returns a response carrying only an error status. Single-certificate requests are answered
 * from a static cache while the entry is fresh. Otherwise the response is built from the CA's
 * issuer certificate and key, with good, revoked or unknown entries taken from the certificate
 * repository. Issuer hashes and responses are held in static dictionaries shared by every
 * instance, while the issuer certificate is kept per instance.
 */
using Melsano.Pki;
using System.Collections.Concurrent;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Amplia.Site.Services;

public class OcspService {
    private readonly ILogger<OcspService> logger;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ICAServiceFactory caServiceFactory;
    /// <summary>
    /// Keyed by "CA name:serial number"; entries are never removed, only overwritten or ignored
    /// once expired.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CacheEntry> _ocspResponsesCache = new ConcurrentDictionary<string, CacheEntry>();
    /// <summary>
    /// Keyed by "CA name:digest OID", so each hash algorithm a client uses gets its own entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, IssuerHash> _issuerHashesCache = new ConcurrentDictionary<string, IssuerHash>();
    private readonly ITimeProvider timeProvider;

    public OcspService(ILogger<OcspService> logger, IOptions<AmpliaConfig> ampliaConfig, EntitiesRepository entitiesRepository,
        ICAServiceFactory caServiceFactory, ITimeProvider timeProvider) {
        this.logger = logger;
        this.ampliaConfig = ampliaConfig;
        this.entitiesRepository = entitiesRepository;
        this.caServiceFactory = caServiceFactory;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Digests of the issuer's encoded subject name and public key under one algorithm, compared
    /// against the CertID hashes.
    /// </summary>
    private class IssuerHash {
        public byte[] NameHash {
            get;
            set;
        } = default!;
        public byte[] KeyHash {
            get;
            set;
        } = default!;
    }

    /// <summary>
    /// Filled on first use by getIssuerAsync and reused for later calls on the same instance.
    /// </summary>
    private PKCertificateWithKey? issuer;

    /// <summary>
    /// Returns encoded OCSP response bytes; rejection paths set only a response status and carry no
    /// certificate entries.
    /// </summary>
    public async Task<byte[]> CreateOcspResponseAsync(string caName, byte[] request) {
        // Normalized first so the repository lookup and both cache keys use the same form of the
        // name.
        caName = Util.NormalizeCARepositoryName(caName);
        var ocspResponseGen = new OcspResponseGenerator();

        // A null config, or OcspEnabled false or null, yields Unauthorized.
        if (ampliaConfig?.Value?.OcspEnabled != true) {
            logger.LogDebug("OCSP is disabled");
            ocspResponseGen.SetResponseStatus(OcspStatus.Unauthorized);
            return ocspResponseGen.Generate();
        }

        // Find CA
        var caNullable = await entitiesRepository.GetCAByNameAsync(caName);
        // An unknown CA is reported as InvalidRequest, while an inactive one further down gets
        // TryLater.
        if (caNullable == null) {
            logger.LogWarning("CA not found for OCSP request: " + caName);
            ocspResponseGen.SetResponseStatus(OcspStatus.InvalidRequest);
            return ocspResponseGen.Generate();
        }
        var ca = caNullable!;

        if (!ca.IsActive) {
            logger.LogWarning("CA is not active for OCSP response: " + ca.Name);
            ocspResponseGen.SetResponseStatus(OcspStatus.TryLater);
            return ocspResponseGen.Generate();
        }

        List<CertificateId> certificateIds;
        try {
            // Any decoding failure becomes MalformedRequest rather than an error propagating to
            // the caller.
            var requestInfo = OcspRequestEncoding.Decode(request);
            certificateIds = requestInfo.CertificateIds;
        }
        catch (Exception ex) {
            logger.LogInformation(ex, "Error decoding OCSP request on " + ca.Name);
            ocspResponseGen.SetResponseStatus(OcspStatus.MalformedRequest);
            return ocspResponseGen.Generate();
        }

        if (!certificateIds.Any()) {
            logger.LogInformation("OCSP request has no CertID");
            ocspResponseGen.SetResponseStatus(OcspStatus.InvalidRequest);
            return ocspResponseGen.Generate();
        }

        // One mismatching CertID rejects the whole request.
        var issuerMatches = await checkIssuerMatchAsync(ca, certificateIds);
        if (!issuerMatches) {
            logger.LogInformation("OCSP request issuer mismatch");
            ocspResponseGen.SetResponseStatus(OcspStatus.InvalidRequest);
            return ocspResponseGen.Generate();
        }

        // Only requests with a single CertID are cached, so multi-certificate responses are always
        // rebuilt.
        bool isSingleRequest = certificateIds.Count == 1;
        byte[]? cachedOcspResponse;
        if (isSingleRequest) {
            if (tryGetOcspResponseCache(ca, certificateIds.First(), out cachedOcspResponse)) {
                return cachedOcspResponse!;
            }
        }

        // The issuer certificate and key are needed only after a cache miss.
        var issuer = await getIssuerAsync(ca);

        // Example: with now 12:00, an offset of −5 min and a validity of 1 h, thisUpdate is 11:55
        // and nextUpdate is 12:55.
        DateTimeOffset startValidity = timeProvider.Now + ampliaConfig.Value.OcspIssueDateOffset;
        var endValidity = startValidity + ca.CrlIssueValidity;

        ocspResponseGen.SetIssuer(issuer);
        ocspResponseGen.SetSignatureAlgorithm(CryptoUtil.GetSignatureAlgorithm(issuer.Certificate, ca.DigestAlgorithm));
        ocspResponseGen.SetThisUpdate(startValidity);
        ocspResponseGen.SetNextUpdate(endValidity);
        // Each serial number is matched as a string within this CA's certificates, one query per
        // CertID.
        foreach (var certId in certificateIds) {
            var serialNumberString = certId.SerialNumber.ToString();
            var ampliaCertNullable = await entitiesRepository.Certificates
                .FirstOrDefaultAsync(c => c.CAId == ca.Id && c.SerialNumber == serialNumberString);
            if (ampliaCertNullable == null) {
                logger.LogInformation("Certificate not found for OCSP request. CA: " + ca.Name + "; SN: " + serialNumberString);
                // A serial that is not found becomes an unknown entry rather than an error.
                ocspResponseGen.AddUnknownStatusResponseEntry(certId);
            }
            else {
                var ampliaCert = ampliaCertNullable!;

                // A revoked entry carries the revocation date, and the reason is always
                // Unspecified.
                if (ampliaCert.IsCurrentlyRevoked(timeProvider, out DateTimeOffset revocationDate)) {
                    ocspResponseGen.AddRevokedStatusResponseEntry(certId, revocationDate, RevocationReasons.Unspecified);
                }
                else {
                    ocspResponseGen.AddGoodStatusResponseEntry(certId);
                }
            }
        }

        cachedOcspResponse = ocspResponseGen.Generate();

        // create cache
        if (isSingleRequest) {
            // The cache expires at 90% of CrlIssueValiditySeconds after thisUpdate: for 3600 s
            // that is 3240 s later.
            cacheOcspResponse(ca, certificateIds.First(), cachedOcspResponse, startValidity + TimeSpan.FromSeconds(ca.CrlIssueValiditySeconds * 0.9));
        }

        return cachedOcspResponse;
    }

    /// <summary>
    /// For each CertID, uses that CertID's own hash algorithm, so issuer hashes are computed or
    /// fetched per algorithm.
    /// </summary>
    private async Task<bool> checkIssuerMatchAsync(CA ca, List<CertificateId> certificateIds) {
        foreach (var certId in certificateIds) {
            IssuerHash? issuerHash;
            var digestAlgorithm = certId.IssuerKeyHash.Algorithm;
            var cacheKey = encodeIssuerCacheKey(ca, digestAlgorithm);

            if (!_issuerHashesCache.TryGetValue(cacheKey, out issuerHash)) {
                var cert = await getIssuerAsync(ca);

                // The name hash is taken over the encoded subject name and the key hash over the
                // encoded public key, which are the values OCSP CertIDs carry.
                var nameHash = digestAlgorithm.ComputeHash(cert.Certificate.SubjectName.EncodedValue);
                var keyHash = digestAlgorithm.ComputeHash(cert.Certificate.SubjectPublicKey.GetEncodedValue());
                issuerHash = new IssuerHash { KeyHash = keyHash, NameHash = nameHash };

                // Concurrent misses may both compute; the last write wins, and either result is
                // equivalent.
                _issuerHashesCache.AddOrUpdate(cacheKey, issuerHash,
                    (k, v) => issuerHash
                    );
            }

            // Either the key hash or the name hash matching is enough to accept the CertID.
            if (!(certId.IssuerKeyHash.Value.SequenceEqual(issuerHash.KeyHash) || certId.IssuerNameHash.Value.SequenceEqual(issuerHash.NameHash))) {
                return false;
            }
        }

        return true;
    }

    private bool tryGetOcspResponseCache(CA ca, CertificateId certificateId, out byte[]? ocspResponse) {
        ocspResponse = null;
        var cacheKey = encodeOcspCacheKey(ca, certificateId);
        if (_ocspResponsesCache.TryGetValue(cacheKey, out CacheEntry? cache)) {
            // An expired entry counts as a miss but stays in the dictionary until a new response
            // overwrites it.
            if (timeProvider.Now < cache.ExpiresOn) {
                ocspResponse = cache.Value;
                return true;
            }
        }

        return false;
    }

    private void cacheOcspResponse(CA ca, CertificateId certificateId, byte[] ocspResponse, DateTimeOffset expiresOn) {
        var cacheKey = encodeOcspCacheKey(ca, certificateId);
        var cache = new CacheEntry {
            ExpiresOn = expiresOn,
            Value = ocspResponse
        };

        // Replaces any existing entry for the key, expired or not.
        _ocspResponsesCache.AddOrUpdate(cacheKey, cache,
            (k, v) => cache
            );
    }

    private string encodeIssuerCacheKey(CA ca, DigestAlgorithm digestAlgorithm) {
        return ca.Name + ":" + digestAlgorithm.Oid;
    }

    private string encodeOcspCacheKey(CA ca, CertificateId certificateId) {
        return $"{ca.Name}:{certificateId.SerialNumber}";
    }

    private async Task<PKCertificateWithKey> getIssuerAsync(CA ca) {
        // ??= loads the issuer from the CA service only when the field is still null.
        this.issuer ??= await caServiceFactory.GetService(ca).GetCertificateWithKeyAsync();
        return this.issuer;
    }
}

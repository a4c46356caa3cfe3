/*
 * Looks up timestamp tiers and providers, checks that a caller may use a tier, and issues RFC 3161
 * timestamps through the requester built for that tier. It also serves stored TSP messages,
 * provider responses, tokens and TSA certificates as downloadable files, and lists provider calls
 * and tier requests with date-based paging. Lookups by identifier first try to parse a GUID and
 * otherwise look up by name, and each lookup helper throws an ApiException rather than returning
 * null. Any path that hands out a requester or store validates tier access first, and the injected
 * request context supplies the caller's subscription for those checks and for
 * subscription-filtered listings.
 */
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EventIds = Melsano.TelreTo.Site.Classes.EventIds;

namespace Melsano.TelreTo.Site.Services
{
    public class TimestampService
    {
        private TimestampManager timestampManager;

        private TimestampRequesterProvider timestampRequesterProvider;

        private EntitiesRepository entitiesRepository;

        private BlobStorage blobStorage;

        private ModelConverter modelConverter;

        /// <summary>
        /// Supplies the current request's subscription, which both the restricted-tier check and
        /// the subscription-filtered request listing read.
        /// </summary>
        private RequestContext requestContext;

        private ILogger<TimestampService> logger;

        public TimestampService(TimestampManager timestampManager, TimestampRequesterProvider timestampRequesterProvider, EntitiesRepository entitiesRepository, BlobStorage blobStorage, ModelConverter mc, RequestContext requestContext, ILogger<TimestampService> logger)
        {
            this.timestampManager = timestampManager;
            this.timestampRequesterProvider = timestampRequesterProvider;
            this.entitiesRepository = entitiesRepository;
            this.blobStorage = blobStorage;
            modelConverter = mc;
            this.requestContext = requestContext;
            this.logger = logger;
        }

        /// <summary>
        /// Null or empty falls back to the default tier; any other value goes through the
        /// GUID-or-name lookup, which throws when nothing matches.
        /// </summary>
        public TimestampTier GetTierByIdentifierOrDefault(string identifier)
        {
            if ((string.IsNullOrEmpty(identifier)))
            {
                return GetDefaultTier();
            }
            else
            {
                return GetTierByIdentifier(identifier);
            }

        }

        /// <summary>
        /// A string that parses as a GUID is only ever looked up by id and never by name. For
        /// example, "3f2504e0-4f89-11d3-9a0c-0305e82c3301" goes to GetTier, while "basic" goes to
        /// GetTierByName.
        /// </summary>
        public TimestampTier GetTierByIdentifier(string identifier)
        {
            Guid result;
            if ((Guid.TryParse(identifier, out result)))
            {
                return GetTier(result);
            }
            else
            {
                return GetTierByName(identifier);
            }

        }

        public TimestampTier GetDefaultTier()
        {
            return timestampManager.GetTier(StandardTimestampTiers.Default);
        }

        /// <summary>
        /// Turns a null result from the manager into an ApiException with the TimestampTierNotFound
        /// code, so callers never receive null.
        /// </summary>
        public TimestampTier GetTier(Guid id)
        {
            TimestampTier tier = timestampManager.GetTier(id);
            if ((tier == null))
            {
                throw new ApiException(ErrorCodesV2.TimestampTierNotFound, $"Timestamp tier not found: {id}");
            }

            return tier;
        }

        public TimestampTier GetTierByName(string name)
        {
            return timestampManager.GetTierByName(name) ?? throw new ApiException(ErrorCodesV2.TimestampTierNotFound, "Timestamp tier not found: '" + name + "'");
        }

        /// <summary>
        /// The checks run in a fixed order. A disabled tier is reported as disabled even when it is
        /// also restricted, and an enabled unrestricted tier passes without the subscription being
        /// loaded. The tier argument must not be null, because its Id is read first.
        /// </summary>
        public async System.Threading.Tasks.Task ValidateTimestampTierAccessAsync(TimestampTier tier)
        {
            if ((!(timestampManager.IsTierEnabled(tier.Id))))
            {
                throw new ApiException(ErrorCodesV2.TimestampTierDisabled, $"Timestamp tier {tier.Name} ({tier.Id}) is disabled");
            }

            if ((!(tier.Restricted)))
            {
                return;
            }

            // The subscription is only fetched when the request names a normal one. Without one,
            // any restricted tier falls through to the TimestampTierRestricted exception.
            if (requestContext.HasNormalSubscriptionSpecified())
            {
                Subscription sub = await requestContext.GetSubscriptionAsync();
                if ((canAccessRestrictedTier(sub, tier)))
                {
                    return;
                }
            }

            throw new ApiException(ErrorCodesV2.TimestampTierRestricted, $"Timestamp tier {tier.Name} ({tier.Id}) has restricted access.");
        }

        /// <summary>
        /// Access is matched on the tier's Name, not its Id, so renaming a tier changes which
        /// subscriptions can reach it.
        /// </summary>
        private bool canAccessRestrictedTier(Subscription sub, TimestampTier tier)
        {
            return sub.RestrictedTimestampTiersAllowed.Contains(tier.Name);
        }

        /// <summary>
        /// A null subscription is allowed and yields only the enabled unrestricted tiers. Unlike
        /// the validation method, this one does not consult the request context, so the caller
        /// decides which subscription counts.
        /// </summary>
        public List<TimestampTier> ListAccessibleTiers(Subscription sub)
        {
            return timestampManager.ListEnabledTiers().FindAll(t => (!(t.Restricted) || (sub != null && canAccessRestrictedTier(sub, t))));
        }

        /// <summary>
        /// Uses the same GUID-first, then name, rule as the tier lookup, and throws
        /// TimestampProviderNotFound when neither matches.
        /// </summary>
        public TimestampProvider GetProviderByIdentifier(string identifier)
        {
            Guid result;
            if ((Guid.TryParse(identifier, out result)))
            {
                return GetProvider(result);
            }
            else
            {
                return GetProviderByName(identifier);
            }

        }

        public TimestampProvider GetProvider(Guid id)
        {
            TimestampProvider provider = timestampManager.GetProvider(id);
            if ((provider == null))
            {
                throw new ApiException(ErrorCodesV2.TimestampProviderNotFound, $"Timestamp provider not found: {id}");
            }

            return provider;
        }

        public TimestampProvider GetProviderByName(string name)
        {
            return timestampManager.GetProviderByName(name) ?? throw new ApiException(ErrorCodesV2.TimestampProviderNotFound, "Timestamp provider not found: '" + name + "'");
        }

        /// <summary>
        /// The id is a composite that TryParseId splits into a Guid and a byte index. An unparsable
        /// id and a parsed id with no stored call both produce the same not-found error code.
        /// </summary>
        public async System.Threading.Tasks.Task<TimestampProviderCall> GetRequiredProviderCallAsync(string id)
        {
            if ((TimestampProviderCall.TryParseId(id, out Guid tierId, out byte index)))
            {
                TimestampProviderCall providerCall = await entitiesRepository.GetTimestampProviderCallAsync(tierId, index);
                return providerCall ?? throw new ApiException(ErrorCodesV2.TimestampProviderRequestNotFound, "Timestamp provider request not found: " + id);
            }
            else
            {
                throw new ApiException(ErrorCodesV2.TimestampProviderRequestNotFound, "Timestamp provider request not found: " + id);
            }

        }

        public async System.Threading.Tasks.Task<TimestampRequest> GetRequiredTimestampRequestAsync(Guid id)
        {
            TimestampRequest tierRequest = await entitiesRepository.GetTimestampRequestByIdAsync(id);
            return tierRequest ?? throw new ApiException(ErrorCodesV2.TimestampRequestNotFound, $"Timestamp tier request not found: {id}");
        }

        /// <summary>
        /// Because this overload is not async, a missing tier makes GetTier throw directly to the
        /// caller instead of returning a faulted task.
        /// </summary>
        public Task<IAdvancedTimestampRequester> GetTimestampRequesterAsync(Guid tierId)
        {
            return GetTimestampRequesterAsync(GetTier(tierId));
        }

        /// <summary>
        /// Validation comes before the provider lookup, so a disabled or restricted tier never
        /// yields a requester.
        /// </summary>
        public async Task<IAdvancedTimestampRequester> GetTimestampRequesterAsync(TimestampTier tier)
        {
            await ValidateTimestampTierAccessAsync(tier);

            return timestampRequesterProvider.Get(tier);
        }

        public Task<IAdvancedTimestampRequesterStore> GetTimestampRequesterStoreAsync(Guid tierId)
        {
            return GetTimestampRequesterStoreAsync(GetTier(tierId));
        }

        /// <summary>
        /// Same access check as the requester overload, but returns the requester together with its
        /// store.
        /// </summary>
        public async Task<IAdvancedTimestampRequesterStore> GetTimestampRequesterStoreAsync(TimestampTier tier)
        {
            await ValidateTimestampTierAccessAsync(tier);

            return timestampRequesterProvider.GetWithStore(tier);
        }

        /// <summary>
        /// When throwExceptions is false, each failure becomes an encoded RFC 3161 rejection with
        /// no token, so a TSP client always gets a protocol response. When it is true, the
        /// exception filters are false and every exception propagates. On any failure the save step
        /// below is skipped. The more specific catch clauses come before the general one so that
        /// each maps to its own failure info.
        /// </summary>
        public async Task<TimestampResult> IssueTimestampAsync(string identifier, TimestampParameters parameters, bool throwExceptions = false)
        {
            try
            {
                TimestampTier tier = GetTierByIdentifierOrDefault(identifier);
                IAdvancedTimestampRequester timestampRequester = await GetTimestampRequesterAsync(tier);
                // Passing null as the forced provider leaves the choice of provider to the
                // requester.
                var result = await timestampRequester.GetTimestampAsync(parameters, null);

                // Save the provider calls
                await entitiesRepository.SaveChangesAsync();

                return result;
            }
            catch (ApiException ex) when (!throwExceptions)
            {
                logger.LogWarning(EventIds.BadTspRequest, ex, "An API exception was caught while processing a TSP request");

                // Covers lookup and access errors such as an unknown, disabled or restricted tier,
                // which are reported as BadRequest. The exception message becomes the status text
                // sent to the client.
                var tspResponse = Rfc3161Encoding.EncodeResponse(null, Rfc3161StatusCodes.Rejection, ex.Message, Rfc3161FailureInfos.BadRequest);

                return new TimestampResult(null, tspResponse);
            }
            catch (TimestampException ex) when (!throwExceptions)
            {
                logger.LogError(EventIds.TspRequestUnfulfilled, ex, "A TSP request could not be fulfilled");

                // Failures raised as TimestampException are reported as TimeNotAvailable rather
                // than as a bad request.
                var tspResponse = Rfc3161Encoding.EncodeResponse(null, Rfc3161StatusCodes.Rejection, ex.Message, Rfc3161FailureInfos.TimeNotAvailable);

                return new TimestampResult(null, tspResponse);
            }
            catch (Exception ex) when (!throwExceptions)
            {
                logger.LogError(EventIds.TspError, ex, "An error occurred while processing a TSP request");

                // Any other exception is reported as SystemFailure, and its message is still
                // placed in the response.
                var tspResponse = Rfc3161Encoding.EncodeResponse(null, Rfc3161StatusCodes.Rejection, ex.Message, Rfc3161FailureInfos.SystemFailure);

                return new TimestampResult(null, tspResponse);
            }
        }

        /// <summary>
        /// Tests a provider by routing a test request through the default tier while forcing that
        /// provider. The tier is loaded from the repository rather than the manager, and the
        /// default tier's access rules still apply.
        /// </summary>
        public async System.Threading.Tasks.Task TestProviderAsync(TimestampProvider provider)
        {
            TimestampTier tier = await entitiesRepository.GetRequiredTimestampTierByIdAsync(StandardTimestampTiers.Default);

            await issueTestTimestampAsync(tier, forceProvider: provider);
        }

        public async System.Threading.Tasks.Task TestTierAsync(TimestampTier tier)
        {
            await issueTestTimestampAsync(tier);
        }

        /// <summary>
        /// A fresh random GUID hashed with SHA-256 gives a new 32-byte digest for each test. The
        /// returned timestamp is discarded, so success simply means nothing was thrown. Unlike
        /// IssueTimestampAsync, no SaveChangesAsync follows the call.
        /// </summary>
        private async System.Threading.Tasks.Task issueTestTimestampAsync(TimestampTier tier, TimestampProvider forceProvider = null)
        {
            var hashAlgorithm = DigestAlgorithm.SHA256;
            byte[] hash = hashAlgorithm.ComputeHash(Guid.NewGuid().ToByteArray());
            var digest = new DigestAlgorithmAndValue(hashAlgorithm, hash);

            IAdvancedTimestampRequester timestampRequester = await GetTimestampRequesterAsync(tier);
            await timestampRequester.GetTimestampAsync(new TimestampParameters(digest, null), forceProvider);
        }

        /// <summary>
        /// Reads the blob named by the call id. The open stream is returned without being disposed
        /// here, so the caller must dispose it.
        /// </summary>
        public async System.Threading.Tasks.Task<(Stream Stream, string FileName, string MIMEType)> GetRawResponseAsync(TimestampProviderCall call)
        {
            Stream stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.TimestampProviderResponses, call.Id)
                ?? throw new ApiException(ErrorCodesV2.TimestampProviderRawResponseUnavailable, "Raw response unavailable for provider request: " + call.Id);

            return (stream, $"{call.Id}.bin", "application/octet-stream");
        }

        /// <summary>
        /// Reads the same response blob as GetTimestampResponseFileAsync, but decodes it and
        /// returns only the token's encoded value as a .tst file rather than the whole TSR.
        /// </summary>
        public async System.Threading.Tasks.Task<(byte[] TsrValue, string FileName, string MIMEType)> GetTimestampFileAsync(TimestampRequest request)
        {
            byte[] tspResponse = await blobStorage.GetIfExistsAsync(BlobStorageFolders.TspMessages, request.ResponseBlobName)
                ?? throw new ApiException(ErrorCodesV2.TimestampRequestFileUnavailable, $"Timestamp unavailable for provider request: {request.Id}");

            var timestamp = Rfc3161Encoding.DecodeResponse(tspResponse);

            return (timestamp.EncodedValue, $"{request.Id}.tst", "application/vnd.etsi.timestamp-token");
        }

        /// <summary>
        /// Looks up the stored request by RequestBlobName, while the response methods use
        /// ResponseBlobName, although all three live in the TspMessages folder.
        /// </summary>
        public async System.Threading.Tasks.Task<(Stream Stream, string FileName, string MIMEType)> GetTimestampRequestFileAsync(TimestampRequest request)
        {
            Stream stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.TspMessages, request.RequestBlobName)
                ?? throw new ApiException(ErrorCodesV2.TimestampRequestFileUnavailable, $"Timestamp request unavailable for provider request: {request.Id}");

            return (stream, $"{request.Id}.tsq", "application/timestamp-query");
        }

        public async System.Threading.Tasks.Task<(Stream Stream, string FileName, string MIMEType)> GetTimestampResponseFileAsync(TimestampRequest request)
        {
            Stream stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.TspMessages, request.ResponseBlobName)
                ?? throw new ApiException(ErrorCodesV2.TimestampRequestFileUnavailable, $"Timestamp response unavailable for provider request: {request.Id}");

            return (stream, $"{request.Id}.tsr", "application/timestamp-reply");
        }

        /// <summary>
        /// Decodes the stored response and returns the signing certificate of the first signer
        /// only.
        /// </summary>
        public async System.Threading.Tasks.Task<(byte[] TimestampBytes, string FileName, string MIMEType)> GetTsaCertificateAsync(TimestampRequest request)
        {
            byte[] tspResponse = await blobStorage.GetIfExistsAsync(BlobStorageFolders.TspMessages, request.ResponseBlobName)
                ?? throw new ApiException(ErrorCodesV2.TimestampRequestFileUnavailable, $"Tsa certificate unavailable for tier request: {request.Id}");

            CadesTimestamp timestamp = Rfc3161Encoding.DecodeResponse(tspResponse);

            PKCertificate tsaCertificate = timestamp.Signers.FirstOrDefault().SigningCertificate;

            return (tsaCertificate.EncodedValue, $"{request.Id}.cer", "application/pkix-cert");
        }

        /// <summary>
        /// Scopes the query to one provider. The start date is inclusive and the end date is
        /// exclusive, and both are converted to UTC before comparing with DateUtc; for example, a
        /// start of 10:00+02:00 compares as 08:00 UTC.
        /// </summary>
        public async Task<PaginatedSearchResponse<TimestampProviderCallSummary>> ListPaginatedProviderCallsAsync(Guid id, TimestampProviderCallSearchParams searchParams)
        {
            IQueryable<TimestampProviderCall> providerCallsQuery = entitiesRepository.TimestampProviderCalls.Where(pr => pr.ProviderId == id);

            if (searchParams.StartDate != null)
            {
                providerCallsQuery = providerCallsQuery.Where(pr => pr.DateUtc >= searchParams.StartDate.Value.UtcDateTime);
            }
            if (searchParams.EndDate != null)
            {
                providerCallsQuery = providerCallsQuery.Where(pr => pr.DateUtc < searchParams.EndDate.Value.UtcDateTime);
            }

            PaginatedSearchByDateParams paginatedSearchParams = new PaginatedSearchByDateParams
            {
                Cursor = searchParams.Cursor,
                StartDate = searchParams.StartDate,
                EndDate = searchParams.EndDate,
                Limit = searchParams.Limit,
                Offset = searchParams.Offset,
                Order = searchParams.Order,
                Q = searchParams.Q
            };
            // Hands the filtered query to the shared paging helper with DateUtc as the key
            // selector, ModelConverter for the summary, Date as the third selector, and a copy of
            // the search parameters.
            var paginatedSearchResult = await providerCallsQuery.ToDtoPaginatedSearchResponseByDateAsync(d => d.DateUtc, pr => modelConverter.ToSummary(pr), pr => pr.Date, paginatedSearchParams);

            return paginatedSearchResult;
        }

        /// <summary>
        /// Unlike the provider-call listing, no date filters are applied to the query here; the
        /// dates only travel inside the paging parameters.
        /// </summary>
        public async Task<PaginatedSearchResponse<TimestampRequestSummary>> ListPaginatedRequestsAsync(Guid id, TimestampTierSearchParams searchParams)
        {
            var query = entitiesRepository.TimestampRequests.Where(tr => tr.TierId == id);

            var result = await selectPaginatedRequestsAsync(searchParams, query);

            return result;
        }

        /// <summary>
        /// When the request names no subscription, the query stays unfiltered and covers the
        /// requests of every subscription.
        /// </summary>
        public async Task<PaginatedSearchResponse<TimestampRequestSummary>> ListPaginatedRequestsBySelectedSubscriptionAsync(TimestampTierSearchParams searchParams)
        {
            IQueryable<TimestampRequest> query = entitiesRepository.TimestampRequests;

            // Restrict results to selected subscription
            var reqSubSpecifier = requestContext.RequestSubscription;
            if (reqSubSpecifier.HasValue)
            {
                query = query.Where(tr => tr.SubscriptionId == requestContext.RequestSubscription.Value.DbSubscriptionId);
            }

            var result = await selectPaginatedRequestsAsync(searchParams, query);

            return result;
        }

        /// <summary>
        /// Copies the tier search parameters into the generic date-paging parameters and pages by
        /// DateUtc, using the same helper as the provider-call listing.
        /// </summary>
        private async Task<PaginatedSearchResponse<TimestampRequestSummary>> selectPaginatedRequestsAsync(TimestampTierSearchParams searchParams, IQueryable<TimestampRequest> query)
        {
            PaginatedSearchByDateParams paginatedSearchParams = new PaginatedSearchByDateParams
            {
                Cursor = searchParams.Cursor,
                StartDate = searchParams.StartDate,
                EndDate = searchParams.EndDate,
                Limit = searchParams.Limit,
                Offset = searchParams.Offset,
                Order = searchParams.Order,
                Q = searchParams.Q
            };
            var paginatedSearchResult = await query.ToDtoPaginatedSearchResponseByDateAsync(d => d.DateUtc, ts => modelConverter.ToSummary(ts), ts => ts.Date, paginatedSearchParams);

            return paginatedSearchResult;
        }
    }
}

/*
 * Exposes timestamp data over HTTP through two controllers that keep only injected services and
 * pass each call to TimestampService, TimestampManager and ModelConverter.
 * TimestampRequestsController lists and fetches timestamp requests under the list-all permission.
 * TimestampTierController lists tiers, fetches and tests one, pages through a tier's requests, and
 * returns the stored files of a single request. Each request-level action loads the entity through
 * GetRequiredTimestampRequestAsync before converting it or reading a file. The four file actions
 * also carry AuthorizeByAccessTicket.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransactionTypesV2 = Melsano.TelreTo.Api.TransactionTypesV2;

namespace Melsano.TelreTo.Site.Controllers {


    /// <summary>
    /// The class-level permission covers both actions. Get asks the converter for download tickets,
    /// which GetRequest in TimestampTierController does not.
    /// </summary>
    [Route("api/timestamp-requests")]
    [ApiController]
    [RequirePermission(Permissions.Permission_Timestamps_ListAll)]
    public class TimestampRequestsController : ControllerBase {
        private readonly TimestampService timestampService;
        private readonly ModelConverter mc;

        public TimestampRequestsController(TimestampService timestampService, ModelConverter mc) {
            this.timestampService = timestampService;
            this.mc = mc;
        }

        [HttpGet]
        public async Task<PaginatedSearchResponse<TimestampRequestSummary>> List([FromQuery] TimestampTierSearchParams searchParams) {
            // Paging and filter values are bound from the query string into
            // TimestampTierSearchParams.
            return await timestampService.ListPaginatedRequestsBySelectedSubscriptionAsync(searchParams);
        }

        [HttpGet("{id}")]
        public async Task<TimestampRequestModel> Get(Guid id) {
            var timestampRequest = await timestampService.GetRequiredTimestampRequestAsync(id);
            // Passing setDownloadTickets: true here is the only difference from
            // TimestampTierController.GetRequest, which passes false for the same entity.
            return mc.ToModel(timestampRequest, setDownloadTickets: true);
        }
    }

    /// <summary>
    /// Every action needs the list-tiers permission. Test also needs the test permission and is
    /// counted as an interactive-validation transaction.
    /// </summary>
    [Route("api/timestamp-tiers")]
    [ApiController]
    [RequirePermission(Permissions.Permission_Timestamps_ListTiers)]
    public class TimestampTierController : ControllerBase {
        readonly ModelConverter mc;
        readonly RequestContext requestContext;
        readonly TimestampService timestampService;
        readonly TimestampManager timestampManager;

        public TimestampTierController(
            ModelConverter mc,
            RequestContext requestContext,
            TimestampService timestampService,
            TimestampManager timestampManager
        ) {
            this.mc = mc;
            this.requestContext = requestContext;
            this.timestampService = timestampService;
            this.timestampManager = timestampManager;
        }

        [HttpGet]
        public List<TimestampTierSummary> List() {
            // No subscription is passed here, unlike ListEnabledTiers, so the result does not
            // depend on the caller's subscription.
            return timestampManager.ListAllTiers()
                .Select(t => mc.ToSummary(t))
                .ToList();
        }

        [HttpGet("enabled")]
        public async Task<List<TimestampTierSummary>> ListEnabledTiers() {
            // A subscription is loaded only when a normal one is specified. Otherwise null is
            // handed to ListAccessibleTiers, and the service decides what a missing subscription
            // allows.
            var subscription = requestContext.HasNormalSubscriptionSpecified()
                ? await requestContext.GetSubscriptionAsync()
                : null;

            // ConvertAll requires the service to return a List, which is mapped in place without a
            // LINQ pass.
            var enabledTiers = timestampService.ListAccessibleTiers(subscription)
                .ConvertAll(mc.ToSummary);

            return enabledTiers;
        }

        [HttpGet("restricted")]
        public List<TelreTo.Api.Timestamp.TimestampTierSummary> ListRestrictedTiers() {
            return timestampManager.ListRestrictedTiers()
                .Select(t => mc.ToSummary(t))
                .ToList();
        }

        [HttpGet("{id}")]
        public TimestampTierModel GetTier(Guid id) {
            var tier = timestampService.GetTier(id);
            return mc.ToModel(tier);
        }

        [TransactionLimiting(TransactionTypesV2.InteractiveValidation)]
        [RequirePermission(Permissions.Permission_Timestamps_TestTimestamps)]
        [HttpPost("{id}/test")]
        public async Task Test(Guid id) {
            // The tier is resolved from the id first, so TestTierAsync receives the entity. The
            // action returns no body.
            var tier = timestampService.GetTier(id);
            await timestampService.TestTierAsync(tier);
        }

        [HttpGet("{id}/requests")]
        public async Task<PaginatedSearchResponse<TimestampRequestSummary>> ListTiersRequests(Guid id, [FromQuery] TimestampTierSearchParams searchParams) {
            // Returns requests of the tier named in the route, paged by the query-string
            // parameters.
            return await timestampService.ListPaginatedRequestsAsync(id, searchParams);
        }

        [HttpGet("requests/{id}")]
        public async Task<TimestampRequestModel> GetRequest(Guid id) {
            
            // The same lookup as TimestampRequestsController.Get, but the model is built without
            // download tickets.
            var timestampRequest = await timestampService.GetRequiredTimestampRequestAsync(id);
            return mc.ToModel(timestampRequest, setDownloadTickets: false);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("requests/{id}/timestamp")]
        public async Task<IActionResult> GetTimestampFile(Guid id) {
            // Each file action first loads the request entity, then asks the service for one
            // stored artifact as content, file name and content type. File() returns it with that
            // name as the download name.
            var ts = await timestampService.GetRequiredTimestampRequestAsync(id);
            var (stream, fileName, contentType) = await timestampService.GetTimestampFileAsync(ts);
            return File(stream, contentType, fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("requests/{id}/timestamp-request")]
        public async Task<IActionResult> GetTimestampRequestFile(Guid id) {
            var ts = await timestampService.GetRequiredTimestampRequestAsync(id);
            var (stream, fileName, contentType) = await timestampService.GetTimestampRequestFileAsync(ts);
            return File(stream, contentType, fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("requests/{id}/timestamp-response")]
        public async Task<IActionResult> GetTimestampResponseFile(Guid id) {
            var ts = await timestampService.GetRequiredTimestampRequestAsync(id);
            var (stream, fileName, contentType) = await timestampService.GetTimestampResponseFileAsync(ts);
            return File(stream, contentType, fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("requests/{id}/tsa-certificate")]
        public async Task<IActionResult> GetTsaCertificateFile(Guid id) {
            var ts = await timestampService.GetRequiredTimestampRequestAsync(id);
            // The TSA certificate comes back as bytes rather than a stream, so the byte-array
            // overload of File is used.
            var (bytes, fileName, contentType) = await timestampService.GetTsaCertificateAsync(ts);
            return File(bytes, contentType, fileName);
        }
    }
}

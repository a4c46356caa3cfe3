/*
 * Exposes HTTP endpoints for biometric enrollment batches: creating a batch, reading one, listing
 * them, searching a batch's entries, reading subscription settings, and queuing and downloading a
 * CSV report. Endpoints addressed by a batch id first load the batch through the service, then
 * check the caller's permission against that loaded batch, and only then read or act on it.
 * Listing and entry search come straight from the repository. The report takes two calls in order:
 * POST queues generation, and GET returns the file once the batch carries a report blob id.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers {
    [RequireBioSessionsEnabled]
    [Route("api/bio/enrollments/batches")]
    [ApiController]
    public class BioEnrollmentBatchesController : ControllerBase {

        IAuthorizationService _authorizationService;
        BioEnrollmentBatchService _service;
        BioEnrollmentBatchesRepository _repository;
        ModelConverter _mc;
        RequestContext _requestContext;

        public BioEnrollmentBatchesController(
            IAuthorizationService authorizationService,
            BioEnrollmentBatchService service,
            BioEnrollmentBatchesRepository repository,
            ModelConverter mc,
            RequestContext requestContext
        ) {
            _authorizationService = authorizationService;
            _service = service;
            _repository = repository;
            _mc = mc;
            _requestContext = requestContext;
        }

        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioEnrollmentsCreate)]
        [HttpPost]
        public Task<CreateBioEnrollmentBatchResponse> Create(CreateBioEnrollmentBatchRequest request) {
            return _service.CreateAsync(request);
        }

        [HttpGet("{id}")]
        public async Task<BioEnrollmentBatchModel> GetById(System.Guid id) {
            // The permission check needs the loaded batch as its resource, so unlike Create and
            // List it cannot be a static attribute, and the lookup must come first.
            var batch = await _service.GetRequiredByIdAsync(id);
            await _authorizationService.RequirePermissionAsync(User, batch, Permissions.BioEnrollmentsSearch);

            // The entry count is fetched in a separate call and passed to the converter along with
            // the batch.
            return _mc.ToModel(batch, await _service.GetEntriesCountAsync(batch.Id));
        }

        [RequirePermission(Permissions.BioEnrollmentsSearch)]
        [HttpGet]
        public Task<PaginatedSearchResponse<BioEnrollmentBatchSummary>> List([FromQuery] BioEnrollmentBatchSearchParams searchParams) {
            // A request without a subscription passes null as the subscription id to the
            // repository.
            return _repository.ListAsync(_requestContext.RequestSubscription?.DbSubscriptionId, searchParams);
        }

        [HttpGet("{batchId}/entries")]
        public async Task<PaginatedSearchResponse<BioEnrollmentBatchEntryModel>> SearchEntries(System.Guid batchId, [FromQuery] BioEnrollmentBatchEntrySearchParams searchParams) {
            var batch = await _service.GetRequiredByIdAsync(batchId);
            await _authorizationService.RequirePermissionAsync(User, batch, Permissions.BioEnrollmentsSearch);

            // Entries are searched by the route id, which is the same id the batch was loaded and
            // authorized with above.
            return await _repository.SearchEntriesAsync(batchId, searchParams);
        }

        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioEnrollmentsSearch)]
        [HttpGet("settings")]
        public async Task<EnrollmentBatchesSettingsModel> GetSettings() {
            var subscription = await _requestContext.GetSubscriptionAsync();
            // A subscription with no allowed formats yields an empty set rather than null in the
            // response.
            return new EnrollmentBatchesSettingsModel() {
                AllowedBioSubjectIdentifierFormats = subscription.AllowedBioSubjectIdentifierFormats ?? new HashSet<Classes.BioSubjectIdentifierFormats>()
            };
        }

        [HttpPost("{batchId}/report")]
        public async Task<IActionResult> GenerateCsv(System.Guid batchId) {
            var batch = await _service.GetRequiredByIdAsync(batchId);

            await _authorizationService.RequirePermissionAsync(User, batch, Permissions.BioEnrollmentsSearch);

            // This only queues the work, so the response returns before the report exists, and
            // clients fetch it later through GetCsv.
            await _service.EnqueueCsvReportGenerationAsync(batch);

            return Ok();
        }

        [HttpGet("{batchId}/report")]
        public async Task<IActionResult> GetCsv(System.Guid batchId) {
            var batch = await _service.GetRequiredByIdAsync(batchId);

            await _authorizationService.RequirePermissionAsync(User, batch, Permissions.BioEnrollmentsSearch);

            // Without a blob id on the batch, no report can be served yet, so a 404 with a message
            // is returned.
            if (!batch.CsvReportBlobId.HasValue) {
                return NotFound($"Batch {batchId} does not have a report generated.");
            }

            var stream = await _service.OpenCsvReportStreamAsync(batch.CsvReportBlobId.Value);
            // The download is named after the blob id, not the batch id.
            return File(stream, "text/csv", $"{batch.CsvReportBlobId}.csv");
        }
    }
}

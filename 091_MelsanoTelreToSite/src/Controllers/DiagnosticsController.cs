/*
 * Starts and reports a background document integrity check. The POST resets the stored state and
 * queues the job. The GET endpoints read that state and the CSV error report the job leaves
 * behind.
 */
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Diagnostic;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers
{
    [RequirePermission(Permissions.Diagnostics)]
    [ApiController]
    [Route("api/diagnostics")]
    public class DiagnosticsController : ControllerBase
    {
        private DocumentIntegrityCheckService documentIntegrityCheckService;
        private ModelConverter mc;
        public DiagnosticsController(DocumentIntegrityCheckService documentIntegrityCheckService, ModelConverter mc)
        {
            this.documentIntegrityCheckService = documentIntegrityCheckService;
            this.mc = mc;
        }

        [HttpPost("document-integrity-check")]
        public async Task<IActionResult> StartDocumentIntegrityCheck()
        {
            // The state is reset before the job is queued, so the job never starts while the
            // previous run's state is still in place.
            await this.documentIntegrityCheckService.ResetStateAsync();
            Jobs.DocumentIntegrityCheckJob.Enqueue();
            return Ok();
        }
        
        [HttpGet("document-integrity-check")]
        public async Task<DocumentIntegrityCheckModel> GetDocumentIntegrityCheckState()
        {
            // GetOrCreate lets the state be read even before any check has been started.
            var state = await this.documentIntegrityCheckService.GetOrCreateStateAsync();
            return this.mc.ToModel(state);
        }

        [HttpGet("document-integrity-check/errors")]
        public async Task<FileResult> GetDocumentIntegrityCheckErrors()
        {
            var stream = await this.documentIntegrityCheckService.OpenErrorReportStreamAsync();
            // The error report is streamed as a CSV download under a fixed file name.
            return this.File(stream, "text/csv", "document-integrity-errors.csv");
        }
    }
}

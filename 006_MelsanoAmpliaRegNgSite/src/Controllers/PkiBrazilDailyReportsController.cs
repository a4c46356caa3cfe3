/*
 * Serves the HTTP endpoints for PKI Brazil daily reports: creating a report, regenerating an
 * existing one, finding a certification authority's report for a day, and downloading a report's
 * file by id or by date. Each action hands the work to PkiBrazilDailyReportService, and
 * ModelConverter turns the results returned as JSON into API models. Create and the date-based
 * actions declare their permission by attribute; regenerate checks the permission against the
 * report it loaded. Both download routes go through getFileAsync.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.DailyReport;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    [Route("api/pki-brazil-daily-reports")]
    [ApiController]
    public class PkiBrazilDailyReportsController : ControllerBase
    {
        private readonly PkiBrazilDailyReportService dailyReportService;
        private readonly ModelConverter mc;
        private readonly IAuthorizationService authorizationService;
        private readonly RequestContext requestContext;

        public PkiBrazilDailyReportsController(PkiBrazilDailyReportService dailyReportService, ModelConverter mc, IAuthorizationService authorizationService, RequestContext requestContext)
        {
            this.dailyReportService = dailyReportService;
            this.mc = mc;
            this.authorizationService = authorizationService;
            this.requestContext = requestContext;
        }

        /// <summary>
        /// The permission is declared on the action, not checked against a report, because the
        /// report does not exist until the service creates it.
        /// </summary>
        [RequirePermission(Permissions.GeneratePkiBrazilReport)]
        [HttpPost]
        public async Task<PkiBrazilDailyReportModel> Create(PkiBrazilDailyReportCreateRequest request)
        {
            var report = await dailyReportService.CreateAsync(request);
            return mc.ToModel(report);
        }

        [HttpPost("{id}/regenerate")]
        public async Task Regenerate(Guid id)
        {
            // The report is loaded first so that the next step can check the permission against
            // this particular report. Regeneration is awaited only after that check has completed.
            var report = await dailyReportService.GetRequiredAsync(id);

            await authorizationService.RequirePermissionAsync(User, report, Permissions.GeneratePkiBrazilReport);

            await dailyReportService.RegenerateAsync(report);
        }

        [HttpGet("search/{date}")]
        [RequirePermission(Permissions.GetPkiBrazilReport)]
        public async Task<PkiBrazilDailyReportModel?> Search(DateTime date)
        {
            // The search is limited to the certification authority taken from the request, not one
            // named by the caller.
            var ca = await requestContext.GetCertificationAuthorityFromRequestAsync();
            // date.Date drops the time of day, so a request for 15:30 on some day searches that
            // day at midnight.
            var report = await dailyReportService.SearchAsync(ca, date.Date);

            // When no report exists for that day, the action returns null instead of a model, so
            // callers must handle an empty result.
            if (report == null)
            {
                return null;
            }

            return mc.ToModel(report);
        }

        /// <summary>
        /// Access here is governed by the access-ticket attribute instead of a permission attribute
        /// or a check against the report.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/file")]
        public async Task<IActionResult> GetFile(Guid id)
        {
            var report = await dailyReportService.GetRequiredAsync(id);
            return await getFileAsync(report);
        }

        [HttpGet("{date}/export")]
        [RequirePermission(Permissions.GetPkiBrazilReport)]
        public async Task<IActionResult> GetFileByDate(DateTime date)
        {
            var ca = await requestContext.GetCertificationAuthorityFromRequestAsync();
            // The date is passed to the service exactly as bound from the route, with no
            // truncation.
            var report = await dailyReportService.GetRequiredAsync(ca, date);

            return await getFileAsync(report);
        }

        private async Task<IActionResult> getFileAsync(Entities.PkiBrazilDailyReport report)
        {
            // The service returns the file bytes, the name and the content type. The tuple order
            // differs from File's parameters (content, type, download name), so the names are
            // matched by hand on the next line.
            var (zip, filename, contentType) = await dailyReportService.GetFileAsync(report);

            return File(zip, contentType, filename);
        }
    }
}

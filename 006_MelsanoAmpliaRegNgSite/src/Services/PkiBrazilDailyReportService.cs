/*
 * Creates and serves daily reports per certification authority, only for the IcpBrasil flavour.
 * Creation and regeneration both mark the record Pending, add an audit event and save, and only
 * then enqueue the processing job with the report id. Lookups include the CertificationAuthority
 * navigation, which GetFileAsync needs to build the download name. The file is read from the
 * DailyReports blob folder by BlobId, and a report without a BlobId is rejected.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Hangfire;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.DailyReport;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using RT.Comb;
using Melsano.Audit.Api;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Entities = Melsano.AmpliaRegNg.Site.Entities;
using ApiFlavours = Melsano.AmpliaRegNg.Api.Flavours;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;

namespace Melsano.AmpliaRegNg.Site.Services;

public class PkiBrazilDailyReportService
{

    private readonly RequestContext requestContext;
    private readonly ICombProvider combProvider;
    private readonly AppDbContext dbContext;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ITimeProvider timeProvider;
    private readonly IJobScheduler jobScheduler;
    private readonly IOptions<AppGeneralConfig> appConfig;
    private readonly IBlobStorage blobStorage;
    private readonly FileNamesProvider fileNames;

    public PkiBrazilDailyReportService(
        RequestContext requestContext,
        ICombProvider combProvider,
        AppDbContext dbContext,
        EntitiesRepository entitiesRepository,
        ITimeProvider timeProvider,
        IJobScheduler jobScheduler,
        IOptions<AppGeneralConfig> appConfig,
        IBlobStorage blobStorage,
        FileNamesProvider fileNames)
    {
        this.requestContext = requestContext;
        this.combProvider = combProvider;
        this.dbContext = dbContext;
        this.entitiesRepository = entitiesRepository;
        this.timeProvider = timeProvider;
        this.jobScheduler = jobScheduler;
        this.appConfig = appConfig;
        this.blobStorage = blobStorage;
        this.fileNames = fileNames;
    }

    public async Task<PkiBrazilDailyReport> CreateAsync(PkiBrazilDailyReportCreateRequest request)
    {
        // The CA is resolved from the request context; only the date is taken from the request
        // body.
        var certificationAuthority = await requestContext.GetCertificationAuthorityFromRequestAsync();
        return await CreateAsync(request.Date, certificationAuthority);
    }

    public async Task<PkiBrazilDailyReport> CreateAsync(DateTime date, CertificationAuthority certificationAuthority)
    {
        // Other flavours get NotImplementedException rather than an ApiException.
        if (appConfig.Value.Flavour != ApiFlavours.IcpBrasil)
            throw new NotImplementedException($"Available only on flavour {ApiFlavours.IcpBrasil}");

        // Only past days are accepted, because today is midnight and any date at or after it is
        // rejected. For example, yesterday at 23:00 is earlier than today at 00:00, so it passes
        // and is stored as yesterday once Date is truncated.
        var today = timeProvider.Now.Date;
        if (date >= today)
            throw new ApiException(
                ErrorCodes.InvalidDates,
                $"Date cannot be longer than {today}");


        var report = new PkiBrazilDailyReport
        {
            Id = combProvider.Create(),
            CertificationAuthorityId = certificationAuthority.Id,
            Date = date.Date,
            Pending = true
        };
        dbContext.Add(report);
        entitiesRepository.AddEvent(
            requestContext.Agent,
            EventTypes.DailyReportIcpCreate,
            report);
        await dbContext.SaveChangesAsync();

        enqueueReport(report);

        return report;
    }

    public async Task RegenerateAsync(PkiBrazilDailyReport report)
    {
        // Regeneration reuses the same record and id. BlobId is not cleared here.
        report.Pending = true;

        entitiesRepository.AddEvent(
            requestContext.Agent,
            EventTypes.DailyReportIcpRegenerate,
            report);
        await dbContext.SaveChangesAsync();

        enqueueReport(report);
    }

    private void enqueueReport(PkiBrazilDailyReport report)
    {
        // The job gets only the report id and loads the report itself, which is why both callers
        // save before calling this.
        jobScheduler.Enqueue<IPkiBrazilDailyReportProcessJob>(j => j.RunAsync(report.Id, JobCancellationToken.Null));
    }

    public async Task<PkiBrazilDailyReport> GetRequiredAsync(Guid id)
    {
        // Throws DailyReportNotFound instead of returning null; the CA is included for
        // GetFileAsync.
        var dailyReport = await dbContext
                .PkiBrazilDailyReports
                .Include(r => r.CertificationAuthority)
                .FirstOrDefaultAsync(dr => dr.Id == id)
            ?? throw new ApiException(
                ErrorCodes.DailyReportNotFound,
                $"Unable to find daily report {id}");
        return dailyReport;
    }

    public async Task<PkiBrazilDailyReport> GetRequiredAsync(CertificationAuthority certificationAuthority, DateTime date)
    {
        var report = await SearchAsync(certificationAuthority, date)
            ?? throw new ApiException(
                 ErrorCodes.DailyReportNotFound,
                 $"Unable to find daily report for CA {certificationAuthority.Id} - {date}");
        return report;
    }

    public async Task<PkiBrazilDailyReport?> SearchAsync(CertificationAuthority certificationAuthority, DateTime date)
    {
        // Dates are compared exactly. Reports created through CreateAsync store midnight, so a
        // date with a time part will not match them.
        var report = await dbContext.PkiBrazilDailyReports
            .Include(r => r.CertificationAuthority)
            .FirstOrDefaultAsync(dr => dr.Date == date && dr.CertificationAuthorityId == certificationAuthority.Id);
        return report;
    }

    public async Task<(Stream Stream, string FileName, string ContentType)> GetFileAsync(PkiBrazilDailyReport report)
    {
        // Without a BlobId there is no file to read, so this fails with DailyReportNotGenerated.
        if (!report.BlobId.HasValue)
            throw new ApiException(
                 ErrorCodes.DailyReportNotGenerated,
                 $"The daily report {report.Id} was not generated");

        var stream = await blobStorage.OpenReadAsync(
            BlobStorageFolders.DailyReports.ToString(),
            report.BlobId.Value.ToString());
        // ".zip" is appended to the DailyReport pattern, which is formatted with the yyyyMMdd date
        // as argument 0 and the CA name as argument 1, with spaces turned into hyphens ("Minha AC"
        // becomes "Minha-AC").
        return (
            Stream: stream,
            FileName: string.Format(fileNames.Value.DailyReport + ".zip",
                report.Date.ToString("yyyyMMdd"),
                report.CertificationAuthority.Name.Replace(" ", "-")),
            ContentType: "application/zip");
    }
}

/*
 * Creates, through PkiBrazilDailyReportService, the previous day's daily report for one
 * certification authority. RunAsync fixes the date and passes it, as text, to the base RunAsync
 * together with the work delegate. runAsync then loads the authority and calls CreateAsync. No
 * archive is built here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class PkiBrazilDailyReportSyncJob : BaseJob, IPkiBrazilDailyReportSyncJob
{
    private readonly PkiBrazilDailyReportService pkiBrazilDailyReportService;
    private readonly ITimeProvider timeProvider;
    private readonly CertificationAuthorityRepository certificationAuthorityRepository;

    public PkiBrazilDailyReportSyncJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, PkiBrazilDailyReportService pkiBrazilDailyReportService, ITimeProvider timeProvider, CertificationAuthorityRepository certificationAuthorityRepository)
        : base(loggerFactory, executionLocator)
    {
        this.pkiBrazilDailyReportService = pkiBrazilDailyReportService;
        this.timeProvider = timeProvider;
        this.certificationAuthorityRepository = certificationAuthorityRepository;
    }

    public Task RunAsync(Guid certificationAuthorityId, IJobCancellationToken jct)
    {
        // The date is the calendar date of timeProvider.Now at the moment RunAsync is called,
        // minus one day. A run at 01:00 therefore targets the previous day, and the time of day is
        // dropped.
        var date = timeProvider.Now.Date.AddDays(-1);
        return RunAsync(date.ToString(), jct, ct => runAsync(date, certificationAuthorityId, ct));
    }

    private async Task runAsync(DateTime date, Guid certificationAuthorityId, CancellationToken ct)
    {
        // The authority is loaded by id and passed, with the date, to CreateAsync.
        var certificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(certificationAuthorityId);
        await pkiBrazilDailyReportService.CreateAsync(date, certificationAuthority);
    }
}

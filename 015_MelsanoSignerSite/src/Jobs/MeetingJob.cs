/*
 * Hangfire-invoked job that updates a meeting's status through MeetingService, handing the work to
 * the base class's RunAsync with a label built from the meeting id and iteration.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// MeetingJob
/// </summary>
public class MeetingJob : BaseJob, IMeetingJob
{
    private readonly MeetingService meetingService;

    /// <summary>
    /// MeetingJob
    /// </summary>
    public MeetingJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        MeetingService meetingService)
        : base(loggerFactory, executionLocator)
    {
        this.meetingService = meetingService;
    }

    /// <summary>
    /// RunUpdateMeetingAsync
    /// </summary>
    public async Task RunUpdateMeetingAsync(Guid id, int? iteration, IJobCancellationToken jct)
    {
        await RunAsync($"Meeting id: {id} Iteration: {iteration}", jct, ct => updateAsync(id, iteration, ct), true);
    }

    #region Méthodes Privées
    private async Task updateAsync(Guid id, int? iteration, CancellationToken ct)
    {
        // A null iteration is treated as the first, so a call without one updates with iteration
        // 1, while iteration 3 passes through as 3.
        await meetingService.UpdateStatusAsync(id, iteration ?? 1);
    }
    #endregion
}

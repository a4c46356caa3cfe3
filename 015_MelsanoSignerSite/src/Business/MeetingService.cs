/*
 * Handles video-conference meetings attached to documents: it creates them through the Zoom
 * service, polls their recording status with background jobs, and serves the finished recording
 * from blob storage. Both creation paths store a meeting row and an event, save, and then schedule
 * IMeetingJob.RunUpdateMeetingAsync. UpdateStatusAsync reschedules that job with growing delays
 * and an increasing iteration number. Polling stops once the recording is completed and copied to
 * storage, the meeting is gone or deleted, or the iteration limit is passed. Deletion is a soft
 * flag, and downloads read the stored blob by its storage id.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

public class MeetingService(
    MeetingRepository meetingRepository,
    ZoomService zoomService,
    AppDbContext dbContext,
    BlobStorage blobStorage,
    IOptions<ZoomConfig> zoomConfig,
    ExceptionBuilder exceptionBuilder,
    ModelConverter mc,
    BusinessService business,
    TransactionService transactionService,
    IAccessTicketProvider accessTicketProvider,
    IdentifierHandlerProvider identifierHandlerProvider,
    IJobScheduler jobScheduler,
    SignerDateFormatter dateFormatter)
{
    private readonly ExceptionBuilder exception = exceptionBuilder;

    /// <summary>
    /// Shared guard for both creation paths, so a blocked subscription stops creation before any
    /// Zoom call is made.
    /// </summary>
    private void checkCanCreateMeeting(Document document)
    {
        var subscription = document.Subscription;
        if (subscription.IsBlocked)
            throw exception.Api(ErrorCodes.SubscriptionIsBlocked122);
    }

    public async Task<ZoomCreateMeetingResponse> CreateAsync(Document document)
    {
        checkCanCreateMeeting(document);
        ZoomCreateMeetingResponse response = await zoomService.GetMeetingAsync(document);
        var meeting = await meetingRepository.CreateAsync(document.Id, response.Id);
        business.AddEvent(EventTypes.MeetingCreated71, document, $"Meeting id {meeting.Id}");
        await dbContext.SaveChangesAsync();

        // The first check waits twice the configured requeue interval. With 5 minutes it runs
        // after 10, and it passes a null iteration.
        var scheduleIn = TimeSpan.FromMinutes(zoomConfig.Value.MeetingStatusRequeueTimeMinutes * 2);
        // Scheduled only after SaveChangesAsync, so the meeting row exists when the job looks it
        // up.
        jobScheduler.Schedule<IMeetingJob>((j) => j.RunUpdateMeetingAsync(meeting.Id, null, JobCancellationToken.Null), scheduleIn);

        return response;
    }

    public async Task<MeetingModel> CreateExistingAsync(Document document, string externalMeetingId)
    {
        checkCanCreateMeeting(document);

        var recordings = await zoomService.GetMeetingRecordingsAsync(externalMeetingId);
        // Only meetings that already have a video recording can be attached. A null response or
        // one without video is rejected with error 226.
        if (recordings == null || !recordings.HasVideoRecording)
            throw exception.Api(ErrorCodes.VideoConferenceIsNotAvailable226);
        var meeting = await meetingRepository.CreateAsync(document.Id, externalMeetingId, recordings.StartTime);
        business.AddEvent(EventTypes.MeetingCreated71, document, $"Meeting id {meeting.Id}");
        await dbContext.SaveChangesAsync();

        // Enqueued to run at once, because the recording already exists at the provider.
        jobScheduler.Enqueue<IMeetingJob>((j) => j.RunUpdateMeetingAsync(meeting.Id, null, JobCancellationToken.Null));

        return mc.ToModel(meeting);

    }

    private int getIterationTimeoutInMinutes(int iteration)
    {
        // The delay doubles with each iteration from the configured base and is capped at 320
        // minutes. With a base of 5, iteration 1 gives 5, iteration 3 gives 20, and iteration 7 or
        // later gives 320. Iteration 0 gives 0.5, which truncates to 0.
        return Math.Min((int)Math.Pow(2, iteration - 1) * zoomConfig.Value.MeetingStatusRequeueTimeMinutes, 320);
    }

    private bool scheduleUpdateIfHasValidIteration(Guid id, int iteration)
    {
        // Iterations up to 10 schedule the next one, and anything above ends polling. Both callers
        // ignore the returned flag.
        if (iteration <= 10)
        {
            var scheduleIn = TimeSpan.FromMinutes(getIterationTimeoutInMinutes(iteration));
            jobScheduler.Schedule<IMeetingJob>((j) => j.RunUpdateMeetingAsync(id, iteration + 1, JobCancellationToken.Null), scheduleIn);
            return true;
        }
        return false;
    }

    public async Task UpdateStatusAsync(Guid id, int iteration)
    {
        var meeting = await meetingRepository.SelectByIdAsync(id, true, false);
        // Nothing to do for a missing or soft-deleted meeting, or for one whose recording is
        // already stored.
        if (meeting == null || meeting.IsDeleted || (meeting.HasRecording && !String.IsNullOrEmpty(meeting.RecordingStorageId))) return;

        var recordingResponse = await zoomService.GetMeetingRecordingsAsync(meeting.ExternalMeetingId);
        var recording = recordingResponse?.PreferredRecording;

        if (recording == null)
        {
            //Expired and has no recording
            if (meeting.IsExpired)
            {
                // An expired meeting that never produced a recording is removed from the database
                // rather than flagged as deleted.
                dbContext.Entry(meeting).State = EntityState.Deleted;
                await dbContext.SaveChangesAsync();
            }
            else scheduleUpdateIfHasValidIteration(id, iteration);
            return;
        }

        if (!meeting.HasRecording)
        {
            // Flagged as soon as Zoom reports any recording, even one still processing.
            meeting.HasRecording = true;
            await dbContext.SaveChangesAsync();
        }

        if (!recording.IsCompleted)
        {
            scheduleUpdateIfHasValidIteration(id, iteration);
            return;
        }
        // The storage id is saved only after PutAsync returns. If the upload throws, the database
        // keeps an empty id, and a later run downloads the recording again.
        if (String.IsNullOrEmpty(meeting.RecordingStorageId))
        {
            var zoomStream = await zoomService.DownloadRecordingAsync(recording);
            meeting.RecordingStorageId = Guid.NewGuid().ToString();
            meeting.RecordingMimeType = "video/mp4";
            await blobStorage.PutAsync(BlobStorageFolders.VideoConferences, meeting.RecordingStorageId, zoomStream);
            await dbContext.SaveChangesAsync();
        }
    }

    public async Task<List<MeetingModel>> ListByDocumentIdAsync(Guid id)
    {
        var meetings = await meetingRepository.SelectByDocumentIdAsync(id);
        return meetings.ConvertAll(m =>
        {
            return mc.ToModel(m);
        });
    }

    public async Task DeleteAsync(Guid id)
    {
        var meeting = await meetingRepository.SelectByIdAsync(id, false, true);
        // A soft delete; later status updates return early for this meeting.
        meeting.IsDeleted = true;

        business.AddEvent(EventTypes.MeetingDeleted72, meeting.Document, $"Meeting id {meeting.Id}");

        await dbContext.SaveChangesAsync();
    }

    public async Task<string> GenerateDownloadTicketAsync(Guid id)
    {
        // The loaded meeting is discarded; the lookup only runs before the link is issued.
        await meetingRepository.SelectByIdAsync(id, false, true);

        return accessTicketProvider.GetDownloadLink($"/api/documents/meetings/{id}/recording");
    }

    public async Task<(Stream stream, string fileName, string mimeType)> DownloadAsync(Guid id)
    {
        var meeting = await meetingRepository.SelectByIdAsync(id, false, true);

        if (String.IsNullOrEmpty(meeting.RecordingStorageId))
            throw exception.Api(ErrorCodes.VideoConferenceIsNotAvailable226);

        // The name is the document name plus the meeting date formatted as
        // year-month-day-hourminute, with .mp4 appended.
        string fileName = meeting.Document.Name + "-" + dateFormatter.FormatDate(meeting.Date, "yyyy-MM-dd-HHmm", false);
        fileName = fileName + ".mp4";

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferences, meeting.RecordingStorageId);

        return (stream, fileName, meeting.RecordingMimeType);
    }

}

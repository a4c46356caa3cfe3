/*
 * Runs the life of a video identification session from the video upload to the final verdict.
 * HandleVideoFileAsync either judges a quality-check clip at once, or encrypts the final
 * recording, flags the session and enqueues the processing job. ProcessVideoIdentificationAsync
 * then decrypts the recording, makes it MP4, stores it encrypted again, samples frames through
 * analyzeFramesAsync and records averages and a failure reason before calling FinishSessionAsync.
 * Failure is always assigned with ??=, so the first reason recorded is the one kept. Status,
 * playback, models and the PDF report read back the session fields and the "-frames" JSON blob
 * that processing wrote.
 */
using Melsano.Abstractions;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BioVideoIdentificationSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioVideoIdentificationSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

/// <summary>
/// Session service for video identifications: a FaceTec 3D liveness, a FaceTec ID scan matched to
/// the face, then a recorded video. The recording is kept encrypted in the VideoIdentifications
/// folder; a background job (ProcessVideoIdentificationJob) makes it playable (MP4), samples its
/// frames and checks each one for 2D liveness and for a match against the liveness face, then
/// finishes the session.
/// </summary>
public class BioVideoIdentificationService(
    ILogger<BioVideoIdentificationService> logger,
    IOptions<BioConfig> bioConfig,
    ICombProvider combProvider,
    ITimeProvider timeProvider,
    AppDbContext dbContext,
    BlobStorage blobStorage,
    BioDataStorage bioDataStorage,
    EncryptedStreamService encryptedStreamService,
    TempFileProvider tempFileProvider,
    IAccessTicketProvider accessTicketProvider,
    BioSessionsRepository bioSessionsRepository,
    BioLivenessService bioLivenessService,
    BioIdentificationDocumentCaptureService bioIdcpService,
    BioFaceMatchingService bioFaceMatchingService,
    FaceTecService faceTecService,
    FaceTecRepository faceTecRepository,
    ScopedModelConverter scopedModelConverter,
    DocumentGenerator documentGenerator,
    PdfService pdfService)
    : SpecializedBioSessionServiceBase<VideoIdentificationSession, BioVideoIdentificationSessionModel>
{
    /// <summary>
    /// Every processed recording is stored as MP4, either converted or already MP4, so this content
    /// type is recorded unconditionally.
    /// </summary>
    private const string Mp4ContentType = "video/mp4";

    /// <summary>
    /// The settings are read through IOptions on each access, not cached in a field.
    /// </summary>
    private VideoIdentificationSessionSettings settings => bioConfig.Value.VideoIdentification;

    /// <summary>
    /// A video may be sent only while the session is open, after the liveness and the ID scan
    /// were completed, and (for the final recording) only once.
    /// </summary>
    public void EnsureCanUploadVideo(VideoIdentificationSession session)
    {
        // Checks run in this order: an ended session is refused before the ID scan and recording
        // flags are looked at.
        if (session.IsEnded)
        {
            throw new ApiException(ErrorCodesV2.BadState, $"The video identification session has already ended: {session.Id}");
        }
        if (!session.IdScanComplete)
        {
            throw new ApiException(ErrorCodesV2.BadState, $"The video identification session has no completed ID scan: {session.Id}");
        }
        // Only the final-recording path sets RecordedVideo. Quality-check uploads can therefore be
        // repeated, but after a final recording every upload, quality checks included, is refused.
        if (session.RecordedVideo)
        {
            throw new ApiException(ErrorCodesV2.BadState, $"The video identification session already has a recorded video: {session.Id}");
        }
    }

    /// <summary>
    /// Takes an uploaded video: a quality-check video is checked at once (audio, 2D liveness and
    /// match of its frames) and kept as a session data blob when it passes; the final recording is
    /// stored encrypted and handed to the processing job.
    /// </summary>
    public async Task HandleVideoFileAsync(VideoIdentificationSession session, FileModel model, bool isQualityCheck)
    {
        // The guard runs on both paths, so quality checks are also refused on an ended session.
        EnsureCanUploadVideo(session);
        if (isQualityCheck)
        {
            await checkVideoQualityAsync(session, model);
        }
        else
        {
            // A new comb id names the raw encrypted blob. The upload is streamed through
            // encryption and never stored in the VideoIdentifications folder in plain form.
            var rawId = combProvider.Create();
            await using (var upload = await blobStorage.OpenReadAsync(BlobStorageFolders.Uploads, model.Id))
            {
                await storeEncryptedAsync(rawId, upload);
            }
            // These fields are saved before the job is enqueued, so the job finds
            // RecordedVideoRawId set when it loads the session.
            session.RecordedVideoRawId = rawId;
            session.RecordedVideoRawContentType = model.ContentType;
            session.RecordedVideo = true;
            await dbContext.SaveChangesAsync();
            ProcessVideoIdentificationJob.Enqueue(session.Id);
        }
        // The upload is deleted only after the branch completes. If a quality check throws, for
        // example on the size limit, the exception escapes first and the upload stays.
        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, model.Id);
    }

    private async Task checkVideoQualityAsync(VideoIdentificationSession session, FileModel model)
    {
        // The whole upload is loaded into memory before its size is compared with the limit.
        var content = await blobStorage.GetAsync(BlobStorageFolders.Uploads, model.Id);
        // For example, with a limit of 10,000,000 bytes a 12 MB clip is refused with MaxFile, and
        // the session is not changed.
        if (content.LongLength > settings.QualityCheckVideoSizeLimit)
        {
            throw new ApiException(ErrorCodesV2.MaxFile, $"The quality check video exceeds {settings.QualityCheckVideoSizeLimit} bytes");
        }

        // VideoProcessor works on a temp file reference, so the bytes are copied into one. They
        // are flushed so the file is complete on disk before it is probed. The file is disposed
        // when the method ends.
        using var video = tempFileProvider.Create();
        await video.Stream.WriteAsync(content);
        await video.Stream.FlushAsync();

        var info = await VideoProcessor.GetVideoInfoAsync(video);
        // A null failure means the clip passed every check.
        VideoIdentificationQualityCheckFailures? failure = null;
        if (!info.HasAudio)
        {
            failure = VideoIdentificationQualityCheckFailures.MissingAudioTrack;
        }
        else
        {
            var face = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(session, true);
            // A quality check samples only FramesMinValidCount frames, the same number that full
            // processing requires to be valid, so the check is quicker than processing.
            var frames = await analyzeFramesAsync(session, video, info.Duration, settings.FramesMinValidCount, face, CancellationToken.None);
            // One passing frame is enough. A frame whose Liveness2dPass is null counts as not
            // passing, so with liveness enabled and no frame passing the check fails.
            if (session.FramesCheckLiveness2d && !frames.Any(f => f.Liveness2dPass == true))
            {
                failure = VideoIdentificationQualityCheckFailures.Liveness2dFailed;
            }
            else if (!frames.Any(f => f.MatchLevel >= session.FramesExpectedMatchLevel))
            {
                // A null MatchLevel never satisfies >=, so frames that were not matched never
                // count. When no face could be loaded, every frame is null and this failure is
                // chosen.
                failure = VideoIdentificationQualityCheckFailures.FaceMatch2dFailed;
            }
        }

        // The value is assigned even when it is null, which clears the failure left by an earlier
        // attempt.
        session.QualityCheckFailure = failure;
        if (failure == null)
        {
            // Only a passing clip is kept as a session data blob. A failing clip is only deleted
            // from Uploads by the caller.
            var blob = await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.VideoIdentificationQualityCheckVideo, content, model.ContentType);
            session.QualityCheckVideoId = blob.Id;
            session.QualityCheckVideo = blob;
        }
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Run by ProcessVideoIdentificationJob: makes the recording playable, analyzes its frames
    /// against the session thresholds and finishes the session.
    /// </summary>
    public async Task ProcessVideoIdentificationAsync(VideoIdentificationSession session, CancellationToken ct)
    {
        // A job run for an already processed session does nothing, so the job can safely be run
        // again.
        if (session.VideoProcessed)
        {
            return;
        }
        if (session.IsEnded)
        {
            // Ended (aborted or timed out) before the job ran: nothing left to judge.
            session.Failure ??= VideoIdentificationFailures.SessionEndedBeforeVideoProcessingComplete;
            // The default reason is saved without calling FinishSessionAsync, because an ended
            // session needs no verdict.
            await dbContext.SaveChangesAsync(ct);
            return;
        }
        if (session.RecordedVideoRawId == null)
        {
            throw new ApiException(ErrorCodesV2.VideoIdentificationNotRecorded, $"The video identification session has no recorded video: {session.Id}");
        }

        // The encrypted blob is read fully into memory by bufferAsync, decrypted, then written to
        // a temp file for VideoProcessor.
        using var raw = tempFileProvider.Create();
        await using (var encrypted = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentifications, session.RecordedVideoRawId.Value))
        await using (var plain = await encryptedStreamService.ReadFromEncryptedStreamAsync(await bufferAsync(encrypted, ct)))
        {
            await plain.CopyToAsync(raw.Stream, ct);
        }
        // The data is flushed before probing so VideoProcessor reads the complete file.
        await raw.Stream.FlushAsync(ct);

        VideoInfo info;
        // A video that cannot be read becomes Unknown with zero duration, so it is recorded as
        // BadVideo instead of failing the job. Cancellation is not caught and still propagates.
        try
        {
            info = await VideoProcessor.GetVideoInfoAsync(raw, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Recorded video of session {BioSessionId} could not be read", session.Id);
            info = new VideoInfo(RecordedVideoFormats.Unknown, TimeSpan.Zero, false);
        }

        // An unknown format or a non-positive duration is judged before audio; either one alone is
        // enough for BadVideo.
        if (info.Format == RecordedVideoFormats.Unknown || info.Duration <= TimeSpan.Zero)
        {
            session.Failure ??= VideoIdentificationFailures.BadVideo;
        }
        else if (!info.HasAudio)
        {
            session.Failure ??= VideoIdentificationFailures.VideoHasNoAudio;
        }
        else
        {
            // Browsers record WebM; it is kept as raw and converted so one player shows them all.
            using var mp4 = info.Format == RecordedVideoFormats.Mp4 ? null : tempFileProvider.Create();
            if (mp4 != null)
            {
                // The conversion runs only for formats other than MP4; an MP4 recording is used as
                // it is.
                await VideoProcessor.ConvertToMp4Async(raw, mp4);
            }
            var playable = mp4 ?? raw;
            // The stream sits at its end after being written, so it is rewound before it is
            // encrypted and stored.
            playable.Rewind();
            // The playable copy gets its own blob id. The raw blob stays under RecordedVideoRawId.
            var videoId = combProvider.Create();
            var (digest, length) = await storeEncryptedAsync(videoId, playable.Stream);
            session.RecordedVideoId = videoId;
            session.RecordedVideoContentType = Mp4ContentType;
            session.RecordedVideoDigest = digest;
            session.RecordedVideoLength = (int)length;
            session.RecordedVideoDurationMillis = (long)info.Duration.TotalMilliseconds;
            // The version rises each time a processed recording is stored, so clients can tell
            // that the video has changed.
            session.RecordedVideoVersion++;

            var face = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(session, true);
            // Full processing samples FramesToProcessCount frames, while the quality check samples
            // FramesMinValidCount.
            var frames = await analyzeFramesAsync(session, playable, info.Duration, settings.FramesToProcessCount, face, ct);
            // Only frames that received a match level count as valid. With no face loaded none
            // qualify, and the count check below yields BadVideo whenever FramesMinValidCount is
            // at least 1.
            var valid = frames.Where(f => f.MatchLevel != null).ToList();
            session.FramesAnalyzedCount = frames.Count;
            if (valid.Count > 0)
            {
                // Example with an expected level of 70 and frames at 90 and 35: min(90,70)/70 =
                // 1.0 and 35/70 = 0.5, so the normalized average is 0.75. Math.Max(1, ...) avoids
                // dividing by zero when the expected level is 0.
                session.FramesAverageMatchLevel = valid.Average(f => f.MatchLevel!.Value);
                // A frame at or above the expected level counts in full; below it, in proportion.
                session.FramesAverageNormalizedMatchLevel = valid.Average(f => Math.Min(f.MatchLevel!.Value, session.FramesExpectedMatchLevel) / (double)Math.Max(1, session.FramesExpectedMatchLevel));
            }
            if (session.FramesCheckLiveness2d && valid.Count > 0)
            {
                // The liveness average covers valid frames only. For example, 6 passes among 8
                // valid frames gives 0.75.
                session.FramesAverageLiveness = valid.Average(f => f.Liveness2dPass == true ? 1.0 : 0.0);
            }

            // Checks run in order: too few valid frames, then liveness, then match. Only the first
            // failure that applies is recorded, and only if no reason was set before.
            if (valid.Count < settings.FramesMinValidCount)
            {
                session.Failure ??= VideoIdentificationFailures.BadVideo;
            }
            else if (session.FramesCheckLiveness2d && session.FramesAverageLiveness < session.FramesAverageLivenessThreshold)
            {
                session.Failure ??= VideoIdentificationFailures.VideoBelowLivenessThreshold;
            }
            else if (session.FramesAverageNormalizedMatchLevel < session.FramesAverageNormalizedMatchLevelThreshold)
            {
                session.Failure ??= VideoIdentificationFailures.VideoBelowMatchThreshold;
            }

            // The report is stored under "{Id}-frames" and read back by
            // loadRecordedVideoReportDataAsync. Frame images are kept only with
            // StoreProcessedVideoFrames; otherwise only the pass flag and match level of each
            // frame are kept.
            await bioDataStorage.PutAsJsonAsync(BlobStorageFolders.VideoIdentifications, getFramesBlobName(session), new RecordedVideoReportData
            {
                Sha256 = digest,
                Duration = info.Duration,
                FramesAnalyzedCount = session.FramesAnalyzedCount,
                FramesAverageMatchLevel = session.FramesAverageMatchLevel,
                FramesAverageNormalizedMatchLevel = session.FramesAverageNormalizedMatchLevel,
                FramesAverageLiveness = session.FramesAverageLiveness,
                FramesExpectedMatchLevel = session.FramesExpectedMatchLevel,
                FramesAverageLivenessThreshold = session.FramesAverageLivenessThreshold,
                FramesAverageNormalizedMatchLevelThreshold = session.FramesAverageNormalizedMatchLevelThreshold,
                Frames = settings.StoreProcessedVideoFrames ? frames : frames.ConvertAll(f => new ProcessedFrameReportData { Liveness2dPass = f.Liveness2dPass, MatchLevel = f.MatchLevel }),
            });
        }

        // The processing date is set on every path that reaches here, failed or not, before the
        // session is finished and saved.
        session.DateVideoProcessed = timeProvider.Now;
        await FinishSessionAsync(session, saveChanges: true);
    }

    /// <summary>
    /// Returns one entry per sampled frame. The result is empty when count or duration is not
    /// positive, so no extraction runs for an empty or unreadable video.
    /// </summary>
    private async Task<List<ProcessedFrameReportData>> analyzeFramesAsync(VideoIdentificationSession session, TempFileReference video, TimeSpan duration, int count, LoadedFaceReference? face, CancellationToken ct)
    {
        var frames = new List<ProcessedFrameReportData>();
        if (count <= 0 || duration <= TimeSpan.Zero)
        {
            return frames;
        }
        // Frames are sampled evenly over the whole video, one every duration / count seconds.
        await VideoProcessor.ExtractFramesFromVideoAsync(video, duration.TotalSeconds / count, async (frame, fct) =>
        {
            // The image stays on the entry so that StoreProcessedVideoFrames can keep it in the
            // report.
            var result = new ProcessedFrameReportData { Image = frame };
            if (session.FramesCheckLiveness2d)
            {
                // When 2D liveness is disabled, Liveness2dPass stays null on every frame.
                result.Liveness2dPass = await faceTecService.CheckLiveness2dAsync(frame, fct);
            }
            if (face != null)
            {
                var match = await bioFaceMatchingService.MatchAsync(face, new LoadedFaceReference { Image = frame }, session.FramesExpectedMatchLevel, settings.UseLowQualityFaceMatch);
                // A match that was not processed leaves MatchLevel null, which excludes the frame
                // from the valid frames.
                result.MatchLevel = match.WasProcessed ? match.MatchLevel : null;
            }
            // Entries are appended in the order the callback is invoked.
            frames.Add(result);
        }, count, ct);
        return frames;
    }

    /// <summary>
    /// Returns the digest and length reported by the encrypting copy. The whole encrypted content
    /// is held in memory before it is written to the VideoIdentifications folder.
    /// </summary>
    private async Task<(string Digest, long Length)> storeEncryptedAsync(Guid blobId, Stream source)
    {
        // The encrypting copy closes its destination, so the stored bytes are taken from the
        // closed memory stream.
        var encrypted = new MemoryStream();
        var result = await encryptedStreamService.CopyToEncryptedStreamAsync(source, encrypted);
        await blobStorage.PutAsync(BlobStorageFolders.VideoIdentifications, blobId, encrypted.ToArray());
        return result;
    }

    /// <summary>
    /// The buffer is rewound so the next reader starts at the first byte.
    /// </summary>
    private static async Task<MemoryStream> bufferAsync(Stream stream, CancellationToken ct = default)
    {
        var ms = new MemoryStream();
        await stream.CopyToAsync(ms, ct);
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    private static string getFramesBlobName(VideoIdentificationSession session) => $"{session.Id}-frames";

    /// <summary>
    /// Returns null until the video is processed and the playable copy exists, so callers read the
    /// frames report only once processing has stored it.
    /// </summary>
    private Task<RecordedVideoReportData?> loadRecordedVideoReportDataAsync(VideoIdentificationSession session)
        => session.VideoProcessed && session.RecordedVideoId != null
            ? bioDataStorage.GetAsJsonAsync<RecordedVideoReportData>(BlobStorageFolders.VideoIdentifications, getFramesBlobName(session))
            : Task.FromResult<RecordedVideoReportData?>(null);

    /// <summary>
    /// The face, the document and the video must all be there (and the video judged) for a
    /// success; a video not processed yet leaves the session open for the processing job.
    /// </summary>
    protected override async Task FinishSessionAsync(VideoIdentificationSession session, bool saveChanges = true)
    {
        // An open session is judged in order: liveness face, then document and its face match,
        // then recording. With no failure, only a processed video leads to success, and the result
        // blob holds the face and the document.
        if (!session.IsEnded)
        {
            var face = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(session, true);
            var document = await bioIdcpService.LoadCapturedDocumentFromSessionAsync(session);
            if (face?.Image == null)
            {
                session.Failure ??= VideoIdentificationFailures.FaceLivenessFailed;
            }
            else if (document == null || session.DocumentFaceMatchFailed)
            {
                session.Failure ??= VideoIdentificationFailures.DocumentCaptureFailed;
            }
            else if (!session.RecordedVideo)
            {
                session.Failure ??= VideoIdentificationFailures.VideoCaptureFailed;
            }

            if (session.Failure != null)
            {
                bioSessionsRepository.SetSessionFailed(session);
            }
            else if (session.VideoProcessed)
            {
                bioSessionsRepository.SetSessionSucceeded(session);
                await bioSessionsRepository.StoreSessionResultBlobAsync(session, face, document);
            }
        }
        else if (session.Failed)
        {
            // An ended session is only given a default reason, and only when it failed without
            // one.
            session.Failure ??= VideoIdentificationFailures.SessionAborted;
        }

        // Passing false lets a caller save this change together with its own changes.
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Failure is reported only for failed sessions, defaulting to SessionAborted. Duration comes
    /// from the frames report, so it is null until processing has stored it.
    /// </summary>
    public async Task<VideoIdentificationSessionStatusModel> GetVideoIdentificationSessionStatusAsync(VideoIdentificationSession session)
    {
        var video = await loadRecordedVideoReportDataAsync(session);
        return new VideoIdentificationSessionStatusModel
        {
            SessionId = session.Id,
            Success = session.SuccessIfEnded,
            ResultDataAvailable = session.HasResultBlob,
            Failure = session.Failed ? session.Failure ?? VideoIdentificationFailures.SessionAborted : null,
            FaceLivenessStatus = await bioLivenessService.GetFaceLivenessSessionStatusInfoAsync(session),
            IdCaptureStatus = await faceTecService.GetFaceTecIdScanSessionStatusAsync(session),
            IdCaptureFields = await faceTecService.GetIdScannedFieldsAsync(session),
            RecordingStatus = !session.RecordedVideo ? null : new VideoIdentificationRecordingInfo
            {
                Sha256 = session.RecordedVideoDigest,
                Duration = video?.Duration,
                FramesAnalyzedCount = session.FramesAnalyzedCount,
                FramesAverageMatchLevel = session.FramesAverageMatchLevel,
                FramesAverageNormalizedMatchLevel = session.FramesAverageNormalizedMatchLevel,
            },
        };
    }

    /// <summary>
    /// The playback link carries an access ticket valid for VideoPlaybackUrlExpiration.
    /// </summary>
    public Task<VideoIdentificationPlaybackModel> GetPlaybackAsync(VideoIdentificationSession session)
    {
        // The ticket is issued for this exact path. The URL becomes the path followed by
        // "?access_ticket=" and the escaped ticket.
        ensurePlayable(session);
        var path = $"/api/bio/video-identifications/{session.Id}/playback-stream";
        var ticket = accessTicketProvider.Issue(path, null, settings.VideoPlaybackUrlExpiration);
        return Task.FromResult(new VideoIdentificationPlaybackModel
        {
            Url = path + QueryString.Create("access_ticket", ticket).ToUriComponent(),
        });
    }

    /// <summary>
    /// The encrypted blob is buffered before the method returns, so disposing the blob stream does
    /// not affect the decrypted stream, which the caller must dispose.
    /// </summary>
    public async Task<Stream> GetPlaybackStreamAsync(VideoIdentificationSession session)
    {
        ensurePlayable(session);
        await using var encrypted = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentifications, session.RecordedVideoId!.Value);
        return await encryptedStreamService.ReadFromEncryptedStreamAsync(await bufferAsync(encrypted));
    }

    /// <summary>
    /// Two cases give separate errors: no video ever recorded, and a recording that has not been
    /// processed yet.
    /// </summary>
    private static void ensurePlayable(VideoIdentificationSession session)
    {
        if (!session.RecordedVideo)
        {
            throw new ApiException(ErrorCodesV2.VideoIdentificationNotRecorded, $"No video was recorded on session {session.Id}");
        }
        if (session.RecordedVideoId == null)
        {
            throw new ApiException(ErrorCodesV2.VideoIdentificationRecordingNotAvailable, $"The recording of session {session.Id} is not processed yet");
        }
    }

    protected override async Task<BioVideoIdentificationSessionModel> ToModelAsync(VideoIdentificationSession session)
        => await scopedModelConverter.ToModelAsync<BioVideoIdentificationSessionModel>(session, m => initializeModel(session, m));

    /// <summary>
    /// The ID capture summary is loaded first because the converter callback is synchronous and
    /// cannot await.
    /// </summary>
    public async Task<BioVideoIdentificationSessionClientAppModel> ToClientAppModelAsync(VideoIdentificationSession session)
    {
        var summary = await getIdCaptureSummaryAsync(session);
        return await scopedModelConverter.ToModelAsync<BioVideoIdentificationSessionClientAppModel>(session, m =>
        {
            initializeModel(session, m);
            m.FramesCheckLiveness2d = session.FramesCheckLiveness2d;
            m.FramesExpectedMatchLevel = session.FramesExpectedMatchLevel;
            m.FramesAverageLivenessThreshold = session.FramesAverageLivenessThreshold;
            m.FramesAverageNormalizedMatchLevelThreshold = session.FramesAverageNormalizedMatchLevelThreshold;
            m.FramesAnalyzedCount = session.FramesAnalyzedCount;
            m.FramesAverageMatchLevel = session.FramesAverageMatchLevel;
            m.FramesAverageNormalizedMatchLevel = session.FramesAverageNormalizedMatchLevel;
            m.FramesAverageLiveness = session.FramesAverageLiveness;
            m.IdCaptureSummary = summary;
        });
    }

    /// <summary>
    /// Shared by the dashboard model and the client app model so both show the same liveness,
    /// document and recording fields.
    /// </summary>
    private void initializeModel(VideoIdentificationSession session, BioVideoIdentificationSessionModel model)
    {
        bioLivenessService.InitializeLivenessSessionModel(session, model);
        bioIdcpService.InitializeIdentificationDocumentCaptureSessionModel(session, model);
        model.Failure = session.Failure;
        model.RecordedVideo = session.RecordedVideo;
        // The stored milliseconds become a TimeSpan, and the value stays null while the video is
        // unprocessed.
        model.RecordedVideoDuration = session.RecordedVideoDurationMillis.HasValue ? TimeSpan.FromMilliseconds(session.RecordedVideoDurationMillis.Value) : null;
        model.RecordedVideoContentType = session.RecordedVideoContentType;
        model.RecordedVideoVersion = session.RecordedVideoVersion;
        model.RecordedVideoDigest = session.RecordedVideoDigest;
        model.RecordedVideoLength = session.RecordedVideoLength;
    }

    /// <summary>
    /// Failed attempts are included when looking up the last ID scan session, so rejected scans
    /// still show their attempts.
    /// </summary>
    private async Task<BioIdentificationDocumentCaptureSummaryModel> getIdCaptureSummaryAsync(VideoIdentificationSession session)
    {
        var idScanSession = await faceTecRepository.GetLastFaceTecIdScanSessionAsync(session, onlySuccessfull: false);
        var attempts = new List<FaceTecAttempt>();
        if (idScanSession != null)
        {
            await faceTecRepository.LoadAllAttemptsAsync(idScanSession);
            attempts = idScanSession.Attempts;
        }
        // The last attempt that carries a decision supplies the rejection reasons.
        var lastDecision = attempts.LastOrDefault(a => a.IdScanDecision != null)?.IdScanDecision;
        // Verdict: NotAttempted without an ID scan session, Rejected while the scan is incomplete,
        // then AcceptedWithWaivedCriteria or Accepted. Rejection reasons are listed only for an
        // incomplete scan whose last decision has validations.
        return new BioIdentificationDocumentCaptureSummaryModel
        {
            ExpectedIdCaptureDocumentType = session.ExpectedIdCaptureParams?.DocumentType,
            ExpectedIdCaptureDocumentNumber = session.ExpectedIdCaptureParams?.IdNumber,
            AllowIdCaptureValidationSkips = session.AllowIdCaptureValidationSkips,
            MatchFaceToDocumentMinLevel = session.MatchFaceToDocumentMinLevel,
            MatchFaceToDocumentMatchedLevel = session.MatchFaceToDocumentMatchedLevel,
            IdScanComplete = session.IdScanComplete,
            Verdict = idScanSession == null ? IdentificationDocumentCaptureVerdicts.NotAttempted
                : !session.IdScanComplete ? IdentificationDocumentCaptureVerdicts.Rejected
                : FaceTecService.WasIdScanAcceptedWithWaivedCriteria(idScanSession) ? IdentificationDocumentCaptureVerdicts.AcceptedWithWaivedCriteria
                : IdentificationDocumentCaptureVerdicts.Accepted,
            FrontAttemptCount = attempts.Count(a => a.IdScanDocumentSide == FaceTecIdScanDocumentSides.Front),
            BackAttemptCount = attempts.Count(a => a.IdScanDocumentSide == FaceTecIdScanDocumentSides.Back),
            RejectionReasons = session.IdScanComplete || lastDecision?.Validations == null ? []
                : BioService.BuildIdScanFailures(lastDecision.Validations).Keys.ToList(),
        };
    }

    protected override Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(VideoIdentificationSession session)
        => bioLivenessService.GetSessionSensitiveDataSummaryAsync(session);

    /// <summary>
    /// The report is kept as a ResultReport data blob and made again only when asked; with
    /// AddTimestampToResultReport it is stamped with the configured timestamp tier.
    /// </summary>
    protected override async Task GenerateResultReportAsync(VideoIdentificationSession session, Stream outStream, bool forceRegeneration)
    {
        // Reports exist only for ended sessions.
        if (!session.IsEnded)
        {
            throw new ApiException(ErrorCodesV2.BioSessionNotEnded, $"The video identification session has not ended: {session.Id}");
        }
        await bioSessionsRepository.LoadDatablobsAsync(session);
        var stored = bioSessionsRepository.GetLatestDataBlob(session, BioSessionDataBlobTypes.ResultReport);
        // A stored report is returned as it is unless regeneration is forced, so later changes to
        // the session do not alter it.
        if (stored != null && !forceRegeneration)
        {
            await outStream.WriteAsync(await bioSessionsRepository.LoadDataBlobV1Async(stored));
            return;
        }

        var face = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(session, false);
        // The document is loaded only when an identification document provider is set on the
        // session.
        var document = session.IdentificationDocumentProvider != null ? await bioIdcpService.LoadCapturedDocumentFromSessionAsync(session, false) : null;
        var data = new VideoIdentificationResultReportData
        {
            Session = session,
            AddTimestampSpacing = settings.AddTimestampToResultReport,
            CapturedFace = face == null ? null : new CapturedFaceResultReportData
            {
                Provider = FaceCaptureProviders.FaceTecLiveness3d,
                Image = face.Image,
                Success = face.Image != null,
                SessionId = face.OriginFaceTecSession?.Id ?? session.Id,
            },
            CapturedDocument = document == null ? null : new CapturedDocumentResultReportData
            {
                Provider = session.IdentificationDocumentProvider!.Value,
                Parts = document,
                MatchLevel = session.MatchFaceToDocumentMatchedLevel,
                Validation = await faceTecService.GetIdScanValidationReportDataAsync(session),
            },
            RecordedVideo = await loadRecordedVideoReportDataAsync(session),
        };
        if (data.RecordedVideo != null)
        {
            // Frames is given an empty list when it is null, so the generator always receives a
            // list.
            data.RecordedVideo.Frames ??= [];
        }

        using var pdf = new MemoryStream();
        documentGenerator.GenerateVideoIdentificationResultReport(pdf, data);
        var content = pdf.ToArray();
        // With timestamping enabled the stamped PDF replaces the plain one, both in storage and in
        // the output.
        if (settings.AddTimestampToResultReport)
        {
            using var toStamp = new MemoryStream(content);
            content = await pdfService.AddStampAsync(toStamp, $"{session.Id}.pdf", settings.ResultReportTimestampTier);
        }
        // Each generation stores a new blob, and GetLatestDataBlob picks the newest one on later
        // requests.
        await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.ResultReport, content, "application/pdf");
        await dbContext.SaveChangesAsync();
        await outStream.WriteAsync(content);
    }

    /// <summary>
    /// The FaceTec ID scan flow reports completion through this callback, which sets IdScanComplete
    /// and so opens the gate in EnsureCanUploadVideo.
    /// </summary>
    protected override FaceTecIdScanEnrichment GetFaceTecIdScanEnrichment(VideoIdentificationSession session) => new()
    {
        ExpectedIdCaptureParams = session.ExpectedIdCaptureParams,
        SetIdScanComplete = complete => session.IdScanComplete = complete,
    };

    /// <summary>
    /// The FaceTec request preparation and next SDK actions, ID scan included, are all forwarded to
    /// the liveness service.
    /// </summary>
    protected override Task PrepareFaceTecLiveness3dRequestAsync(VideoIdentificationSession session, FaceTecSessionRequestProcessor context)
        => bioLivenessService.PrepareFaceTecLiveness3dRequestAsync(session, context);

    protected override Task PrepareFaceTecIdScanRequestAsync(VideoIdentificationSession session, FaceTecSessionRequestProcessor context)
        => bioLivenessService.PrepareFaceTecIdScanRequestAsync(session, context);

    protected override Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(VideoIdentificationSession session)
        => bioLivenessService.GetNextLiveness3dSdkActionAsync(session);

    protected override Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(VideoIdentificationSession session)
        => bioLivenessService.GetNextIdScanSdkActionAsync(session);
}

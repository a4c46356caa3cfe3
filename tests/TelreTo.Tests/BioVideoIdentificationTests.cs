/*
 * Runs real ffmpeg and ffprobe on short synthetic recordings. recordAsync makes a two-second clip
 * from ffmpeg's test pattern, optionally with a tone, in a temp file; the first class feeds such
 * clips straight to VideoProcessor to read format and audio, convert WebM to MP4 and pull JPEG
 * frames. The second class runs clips through a hosted app: the recording is put in blob storage
 * under the uploads folder, handed to BioVideoIdentificationService by its upload id, processed by
 * ProcessVideoIdentificationJob and streamed back through the controller. Each step needs the
 * state the previous one stored, so the order is upload, handle, job, playback.
 */
using System.Diagnostics;
using Melsano.TelreTo.Api;
using System.Security.Cryptography;
using Hangfire;
using Melsano.Spa.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace TelreTo.Tests;

// Video identification: the processing job (BioVideoIdentificationService.ProcessVideoIdentificationAsync)
// reads the recording with ffprobe, converts a browser WebM recording to MP4 and samples its frames
// through ffmpeg (the Debian package ffmpeg) into JPEGs for the liveness and match checks.
public class BioVideoIdentificationTests
{
    /// <summary>
    /// A temp file source built without the host; of the disposer's dependencies only a null logger
    /// is supplied.
    /// </summary>
    private static readonly TempFileProvider tempFiles = new(new ResourceDisposer(null!, null!, NullLogger<ResourceDisposer>.Instance, null!));

    internal static async Task<TempFileReference> recordAsync(string format, bool withAudio)
    {
        // The file is created and its stream closed at once, so ffmpeg can open the path and
        // overwrite it under -y.
        var video = tempFiles.Create();
        video.Stream.Close();
        // A two-second 440 Hz sine encoded as Opus, or -an for a recording with no audio track.
        var audio = withAudio ? "-f lavfi -i sine=frequency=440:duration=2 -c:a libopus" : "-an";
        // WebM takes VP8 through libvpx at realtime speed; any other format takes H.264 through
        // libx264.
        var codec = format == "webm" ? "-c:v libvpx -deadline realtime" : "-c:v libx264";
        // Ten frames a second for two seconds of a 160x120 test pattern; -loglevel error keeps
        // stderr to real errors, which become the assertion message if ffmpeg fails.
        using var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
            $"-y -loglevel error -f lavfi -i testsrc=size=160x120:rate=10:duration=2 {audio} {codec} -f {format} \"{video.Path}\"")
        { RedirectStandardError = true })!;
        await ffmpeg.WaitForExitAsync();
        Assert.True(ffmpeg.ExitCode == 0, await ffmpeg.StandardError.ReadToEndAsync());
        return video;
    }

    [Fact]
    public async Task Recorded_webm_is_read_converted_to_mp4_and_sampled_into_jpeg_frames()
    {
        using var webm = await recordAsync("webm", withAudio: true);
        var info = await VideoProcessor.GetVideoInfoAsync(webm);
        Assert.Equal(RecordedVideoFormats.Webm, info.Format);
        Assert.True(info.HasAudio);
        // The two-second clip may read slightly off its nominal length, hence a half-second margin
        // either way.
        Assert.InRange(info.Duration.TotalSeconds, 1.5, 2.5);

        using var mp4 = tempFiles.Create();
        await VideoProcessor.ConvertToMp4Async(webm, mp4);
        Assert.Equal(RecordedVideoFormats.Mp4, (await VideoProcessor.GetVideoInfoAsync(mp4)).Format);

        // the job samples duration / count seconds apart, at most count frames; a consumer slower
        // than ffmpeg (the job's liveness and match calls) still gets every frame
        var frames = new List<BlobModel>();
        // With the 2-second duration this asks for a frame every 0.5 seconds, capped at 4; each
        // callback waits 200 ms so it is slower than ffmpeg, and all 4 frames still arrive.
        await VideoProcessor.ExtractFramesFromVideoAsync(mp4, info.Duration.TotalSeconds / 4, async (frame, _) =>
        {
            await Task.Delay(200);
            frames.Add(frame);
        }, maxFramesCount: 4);
        Assert.Equal(4, frames.Count);
        // Each frame starts with the JPEG start-of-image bytes.
        Assert.All(frames, f => Assert.Equal(new byte[] { 0xFF, 0xD8 }, f.Content[..2]));

        // One frame at the one-second mark, returned as a JPEG blob.
        var single = await VideoProcessor.ExtractFrameFromVideoAsync(mp4, TimeSpan.FromSeconds(1));
        Assert.Equal("image/jpeg", single.ContentType);
    }

    [Fact]
    public async Task A_recording_without_audio_is_told_apart()
    {
        // the job fails such a session with VideoHasNoAudio (and the quality check with MissingAudioTrack)
        using var mp4 = await recordAsync("mp4", withAudio: false);
        var info = await VideoProcessor.GetVideoInfoAsync(mp4);
        Assert.Equal(RecordedVideoFormats.Mp4, info.Format);
        Assert.False(info.HasAudio);
    }
}

/// <summary>
/// The video identification job: the recording sent through the session connection is stored
/// encrypted, the job converts it to MP4, samples its frames and judges the session; the recording
/// is then played back through VideoIdentificationsController.
/// </summary>
public class BioVideoIdentificationJobTests : TelreToHostTests
{
    /// <summary>
    /// A started session set up for FaceTec liveness and a completed ID scan, matching the face to
    /// the document, with the frame thresholds the job judges the frames against.
    /// </summary>
    private Task<VideoIdentificationSession> addSessionAsync() => addAsync(new VideoIdentificationSession
        {
            Id = Guid.NewGuid(),
            SubscriptionId = subscription.Id,
            DateCreated = DateTimeOffset.UtcNow,
            DateStarted = DateTimeOffset.UtcNow,
            SubjectIdentifier = "52998224725",
            FaceLivenessProvider = FaceLivenessProviders.FaceTec,
            IdentificationDocumentProvider = IdentificationDocumentProviders.FaceTecIdScan,
            MatchFaceToDocument = true,
            IdScanComplete = true,
            FramesExpectedMatchLevel = 4,
            FramesAverageLivenessThreshold = 0.7,
            FramesAverageNormalizedMatchLevelThreshold = 0.8,
        });

    [Fact]
    public async Task Quality_check_video_is_refused_without_audio_or_without_a_face_to_match()
    {
        var session = await addSessionAsync();
        // Two quality checks: without audio the track check fails first; with audio the check goes
        // on to the face match, which fails because the test pattern holds no face.
        foreach (var (withAudio, failure) in new[] { (false, VideoIdentificationQualityCheckFailures.MissingAudioTrack), (true, VideoIdentificationQualityCheckFailures.FaceMatch2dFailed) })
        {
            var uploadId = Guid.NewGuid();
            using var video = await BioVideoIdentificationTests.recordAsync("mp4", withAudio);
            using var scope = host.Services.CreateScope();
            // The upload is stored under its id in the uploads folder, where HandleVideoFileAsync
            // finds it by the FileModel's Id.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, uploadId.ToString(), await File.ReadAllBytesAsync(video.Path));
            // Each pass reloads the session in its own scope.
            var tracked = await scope.ServiceProvider.GetRequiredService<BioService>().GetRequiredBioSessionAsync<VideoIdentificationSession>(session.Id);
            await scope.ServiceProvider.GetRequiredService<BioVideoIdentificationService>().HandleVideoFileAsync(tracked, new FileModel { Id = uploadId, ContentType = "video/mp4" }, isQualityCheck: true);
            Assert.Equal(failure, tracked.QualityCheckFailure);
            // A failed check keeps no quality-check video id.
            Assert.Null(tracked.QualityCheckVideoId);
            // a quality check leaves the final recording still to be sent
            Assert.False(tracked.RecordedVideo);
        }
    }

    [Fact]
    public async Task Recording_is_processed_by_the_job_and_played_back_as_mp4()
    {
        var session = await addSessionAsync();
        var uploadId = Guid.NewGuid();
        using (var webm = await BioVideoIdentificationTests.recordAsync("webm", withAudio: true))
        using (var scope = host.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, uploadId.ToString(), await File.ReadAllBytesAsync(webm.Path));
            var service = scope.ServiceProvider.GetRequiredService<BioVideoIdentificationService>();
            var tracked = await scope.ServiceProvider.GetRequiredService<BioService>().GetRequiredBioSessionAsync<VideoIdentificationSession>(session.Id);
            // A WebM upload, as a browser would send it; the job is what converts it to MP4.
            await service.HandleVideoFileAsync(tracked, new FileModel { Id = uploadId, ContentType = "video/webm" }, isQualityCheck: false);
            // the final recording is taken once
            Assert.Throws<ApiException>(() => service.EnsureCanUploadVideo(tracked));
        }
        using (var scope = host.Services.CreateScope())
        {
            // The job runs in a new scope and reads the session back by its id.
            await scope.ServiceProvider.GetRequiredService<ProcessVideoIdentificationJob>().RunAsync(session.Id, JobCancellationToken.Null);
        }

        var processed = await dbAsync(db => db.Set<VideoIdentificationSession>().SingleAsync(s => s.Id == session.Id));
        Assert.True(processed.VideoProcessed);
        Assert.Equal("video/mp4", processed.RecordedVideoContentType);
        Assert.Equal(10, processed.FramesAnalyzedCount);
        // no captured face here to match the frames with: the session ends failed
        Assert.Equal(false, processed.SuccessIfEnded);
        Assert.Equal(VideoIdentificationFailures.BadVideo, processed.Failure);

        using (var scope = host.Services.CreateScope())
        {
            var videos = controller<VideoIdentificationsController>(scope);
            // Playback serves the processed MP4, not the WebM upload.
            var result = Assert.IsType<FileStreamResult>(await videos.GetPlaybackStream(session.Id));
            Assert.Equal("video/mp4", result.ContentType);
            var mp4 = new MemoryStream();
            await result.FileStream.CopyToAsync(mp4);
            // Length and SHA-256 of the streamed bytes must match what the job stored for the
            // recording; ToHexString gives upper case, hence the case-insensitive compare.
            Assert.Equal(processed.RecordedVideoLength, (int)mp4.Length);
            Assert.Equal(processed.RecordedVideoDigest, Convert.ToHexString(SHA256.HashData(mp4.ToArray())), ignoreCase: true);
        }
    }
}

using System.Globalization;
using FFMpegCore;
using FFMpegCore.Arguments;
using FFMpegCore.Enums;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public record VideoInfo(RecordedVideoFormats Format, TimeSpan Duration, bool HasAudio);

    /// <summary>
    ///     Converts biometric videos between formats (typically WebM to Mp4), to keep just a
    ///     single video player in the client side when displaying them.
    /// </summary>
    public static class VideoProcessor
    {
        public static async Task ConvertToMp4Async(TempFileReference from, TempFileReference to)
        {
            // The output file is closed before ffmpeg overwrites it at the same path.
            to.Stream.Close(); // ensures TempFileReference won't be reading it
            
            await FFMpegArguments
                .FromFileInput(from.Path)
                .OutputToFile(to.Path, overwrite:true, options => options
                    .WithVideoCodec("libx264")
                    .WithAudioCodec("aac")
                    .WithConstantRateFactor(23) // primarily affects bitrate
                    .WithSpeedPreset(EncoderPreset.VeryFast) // Speed is relative to compression ratio
                    .WithFrameRate(24)
                    .WithCustomArgument("-movflags +faststart") // Moves metadata to the beginning so browser can play it while downloading
                    .ForceFormat("mp4"))
                .ProcessAsynchronously();
        }
        
        public static async Task<BlobModel> ExtractFrameFromVideoAsync(
            TempFileReference video, 
            TimeSpan frameTime, 
            CancellationToken cancellationToken = default /* defaults to CancellationToken.None */)
        {
            // The frame goes to a file read after ffmpeg exits: FFMpegCore stops reading an output
            // pipe as soon as the process exits, dropping what the pipe still holds.
            var framePath = Path.GetTempFileName();
            byte[] content;
            try
            {
                await FFMpegArguments
                    .FromFileInput(video.Path)
                    .OutputToFile(framePath, overwrite: true, options => options
                        .WithStartTime(frameTime)
                        .WithVideoCodec("mjpeg")
                        .WithFrameCount(1)
                        .ForceFormat("image2"))
                    .CancellableThrough(cancellationToken)
                    .ProcessAsynchronously();

                content = await File.ReadAllBytesAsync(framePath, cancellationToken);
            }
            finally
            {
                File.Delete(framePath);
            }
            // A seek past the end of the video can produce no frame without an error, so empty
            // output is treated as a failure.
            if (content.IsNullOrEmpty())
            {
                throw new InvalidOperationException();
            }

            // Return the result directly as bytes
            return new BlobModel { Content = content, ContentType = "image/jpeg" };
        }
        
        public static async Task ExtractFramesFromVideoAsync(
            TempFileReference video, 
            double secondsPerFrame,
            Func<BlobModel, CancellationToken, Task> frameConsumer, 
            int? maxFramesCount = null,
            CancellationToken cancellationToken = default /* defaults to CancellationToken.None */)
        {
            // ffmpeg -i video.mp4 -vf fps=1/0.3 -vcodec mjpeg -f image2pipe for example
            // The fps filter samples frames at a rate, so this extracts one frame every 0.3 seconds.
            // The frames go to a file split after ffmpeg exits: FFMpegCore stops reading an output
            // pipe as soon as the process exits, so a consumer slower than ffmpeg lost the last frames.
            var framesPath = Path.GetTempFileName();
            try
            {
            await FFMpegArguments
                .FromFileInput(video.Path)
                .OutputToFile(framesPath, overwrite: true, options => 
                {
                    options.WithVideoCodec("mjpeg")
                           .ForceFormat("image2pipe")
                           .WithCustomArgument("-vf fps=1/" + secondsPerFrame.ToString("F4", CultureInfo.InvariantCulture));

                    if (maxFramesCount.HasValue)
                    {
                        // Caps the number of frames delivered to the consumer; without it every
                        // sampled frame is delivered.
                        options.WithCustomArgument($"-frames:v {maxFramesCount}");
                    }
                })
                .CancellableThrough(cancellationToken)
                .ProcessAsynchronously();

            await using var frames = File.OpenRead(framesPath);
            await new MjpegPipeSink(frameConsumer).ReadAsync(frames, cancellationToken);
            }
            finally
            {
                File.Delete(framesPath);
            }
        }

        public static async Task<VideoInfo> GetVideoInfoAsync(
            TempFileReference video, 
            CancellationToken cancellationToken = default /* defaults to CancellationToken.None */)
        {
            var analysis = await FFProbe.AnalyseAsync(video.Path, cancellationToken: cancellationToken);

            RecordedVideoFormats format;
            // ffprobe will output 'webm' or 'matroska,webm'
            if (analysis.Format.FormatName.Split(',').Any(f => f.Equals("webm", StringComparison.OrdinalIgnoreCase)))
            {
                format = RecordedVideoFormats.Webm;
            }
            // ffprobe will output 'mp4' or 'mov,mp4,m4a,3gp,3g2,mj2'
            else if (analysis.Format.FormatName.Split(',').Any(f => f.Equals("mp4", StringComparison.OrdinalIgnoreCase)))
            {
                format = RecordedVideoFormats.Mp4;
            }
            else
            {
                format = RecordedVideoFormats.Unknown;
            }

            // Audio presence is read only from the primary audio stream.
            return new VideoInfo(format, analysis.Duration, analysis.PrimaryAudioStream != null);
        }
    }
}

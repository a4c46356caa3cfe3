/*
 * Recorded video formats; Mp4 is implicitly 0, so it is the default value.
 */
namespace Melsano.TelreTo.Site.Services.Bio;

public enum RecordedVideoFormats
{
    Mp4,
    Webm,
    Unknown
}

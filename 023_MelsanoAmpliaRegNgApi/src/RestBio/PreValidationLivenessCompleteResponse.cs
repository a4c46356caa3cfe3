/*
 * Liveness completion outcome that adds the captured image, its MIME type, a photo token and
 * IcaoWarnings with a blocking flag to the failable base.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class PreValidationLivenessCompleteResponse : FailableResponse<RestBioCompleteFailures>
{
    public string? ImageBase64 { get; set; }
    public string MimeType { get; set; } = null!;
    public string? PhotoState { get; set; }
    public List<string>? IcaoWarnings { get; set; }
    public bool IcaoWarningsBlocking { get; set; }
}

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Information about data in a blob that is useful to share publicly, such as hash of the data.
/// </summary>
/// <param name="Length"></param>
/// <param name="Digest"></param>
public record DataBlobInfo(int Length, string Digest);

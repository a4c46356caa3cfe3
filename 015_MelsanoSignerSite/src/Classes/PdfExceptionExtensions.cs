namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Recognizes PDF library failures the signature services turn into API errors.
/// </summary>
public static class PdfExceptionExtensions
{
    /// <summary>
    /// The PDF library (iTextSharp) refuses to append to a document it could only open by
    /// recovering it from errors, which a signature or a stamp needs to do.
    /// </summary>
    public static bool IsAppendModeRequiresRecoveredPdfException(this Exception ex)
        => ex.Message.StartsWith("Append mode requires a document without errors", StringComparison.Ordinal);
}

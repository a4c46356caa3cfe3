namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Recognizes PDF library and PKI SDK failures the signature services turn into API errors.
/// </summary>
public static class PdfExceptionExtensions
{
    /// <summary>
    /// The PDF library (iTextSharp) refuses to append to a document it could only open by
    /// recovering it from errors, which a signature or a stamp needs to do.
    /// </summary>
    public static bool IsAppendModeRequiresRecoveredPdfException(this Exception ex)
        => ex.Message.StartsWith("Append mode requires a document without errors", StringComparison.Ordinal);

    /// <summary>
    /// The PKI SDK failed computing an XML signature value (ExtendedSignedXml.PkiComputeSignature).
    /// </summary>
    public static bool IsPkiComputeSignatureException(this Exception ex)
        => ex.StackTrace?.Contains("Melsano.Pki.Xml.ExtendedSignedXml.PkiComputeSignature", StringComparison.Ordinal) == true;

    /// <summary>
    /// The PAdES signer refused to update the document's DSS: the last signature of the PDF was not made with the
    /// certificate the signature was completed with (PadesSigner.updateDss).
    /// </summary>
    public static bool IsWrongLastCertificateException(this Exception ex)
        => ex.GetType() == typeof(Exception) && ex.TargetSite?.DeclaringType == typeof(Melsano.Pki.Pades.PadesSigner) && ex.TargetSite.Name == "updateDss";
}

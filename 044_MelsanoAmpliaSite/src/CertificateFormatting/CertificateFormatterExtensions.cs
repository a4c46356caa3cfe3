/*
 * Lets callers ask any ICertificateFormatter whether it handles a given kind, by searching the
 * result of its GetSupportedKinds.
 */
namespace Melsano.Amplia.Site.CertificateFormatting;

using Melsano.Amplia.Api;

public static class CertificateFormatterExtensions
{
    public static bool SupportsKind(this ICertificateFormatter certificateFormatter, CertificateKinds kind)
    {
        return certificateFormatter.GetSupportedKinds().Contains(kind);
    }
}

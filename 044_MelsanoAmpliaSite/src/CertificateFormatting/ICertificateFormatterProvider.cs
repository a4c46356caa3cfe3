using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.CertificateFormatting
{
    /// <summary>
    /// Resolves the formatter for a format, so callers never choose an implementation directly.
    /// </summary>
    public interface ICertificateFormatterProvider
    {
        /// <summary>
        /// Gets a <see cref="ICertificateFormatter"/> for a specific <see cref="CertificateFormats"/>
        /// </summary>
        ICertificateFormatter GetCertificateFormatter(CertificateFormats format);
    }
}

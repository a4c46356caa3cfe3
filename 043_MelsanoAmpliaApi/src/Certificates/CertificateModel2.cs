using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Represents a certificate with all its info.
    /// </summary>
    public class CertificateModel2 : CertificateBaseModel2
    {
        /// <summary>
        /// The certificate's format-specific parameters, as defined by the template version of its issue order, or if none was specified,
        /// the default template version for its CA at the time of issue. Can be null if there were no parameters.
        /// </summary>
        public object Parameters { get; set; }
    }

    /// <summary>
    /// A generic version of <see cref="CertificateModel2" />
    /// </summary>
    /// <typeparam name="TParameters">the type of the certificate's format-specific parameters.</typeparam>
    public class CertificateModel2<TParameters> : CertificateBaseModel2 where TParameters : CertificateParameters
    {
        /// <summary>
        /// The certificate's format-specific parameters, as defined by the template version of its issue order, or if none was specified,
        /// the default template version for its CA at the time of issue. Can be null if there were no parameters.
        /// </summary>
        public TParameters Parameters { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in DALTALIN format.
    /// </summary>
    public class DaltalinCertificateParameters : PkiBrazilCertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Daltalin;

        /// <summary>
        /// The certificate's DALTALIN certificate type.
        /// </summary>
        public DaltalinCertificateTypes? CertificateType { get; set; }
    }
}

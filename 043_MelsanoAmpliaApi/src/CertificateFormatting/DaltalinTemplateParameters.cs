namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// DALTALIN's template parameters.
    /// </summary>
    public class DaltalinTemplateParameters : PkiBrazilTemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Daltalin;

        /// <summary>
        /// The template's default for the DALTALIN certificate type.
        /// </summary>
        public DaltalinCertificateTypes? CertificateType { get; set; }

        /// <summary>
        /// Whether to allow a custom DALTALIN certificate type.
        /// </summary>
        public bool AllowCustomCertificateType { get; set; }
    }
}

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// BR-Laboral's template parameters.
    /// </summary>
    public class BRLaboralTemplateParameters : PkiBrazilTemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.BRLaboral;

        /// <summary>
        /// Whether to normalize the mother's name in the certificate
        /// </summary>
        public bool NormalizeNomeMae { get; set; }
    }
}

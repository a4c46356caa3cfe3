namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Ixnoto's template parameters.
    /// </summary>
    public class IxnotoTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Ixnoto;
    }
}

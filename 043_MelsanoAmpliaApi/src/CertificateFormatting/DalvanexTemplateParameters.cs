namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// DALVANEX's template parameters.
    /// </summary>
    public class DalvanexTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Dalvanex;
    }
}

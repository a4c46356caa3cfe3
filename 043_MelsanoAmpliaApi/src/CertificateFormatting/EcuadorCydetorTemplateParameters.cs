namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Ecuador CYDETOR's template parameters.
    /// </summary>
    public class EcuadorCydetorTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.EcuadorCydetor;
    }
}

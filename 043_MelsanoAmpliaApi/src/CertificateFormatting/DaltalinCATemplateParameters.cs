namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// DALTALIN CA's template parameters.
    /// </summary>
    public class DaltalinCATemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.DaltalinCA;
    }
}

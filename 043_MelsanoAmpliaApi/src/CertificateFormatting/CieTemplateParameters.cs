namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// CIE's template parameters.
    /// </summary>
    public class CieTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Cie;

        /// <summary>
        /// The template's default for the CIE (Cadastro Instituicao Ensino).
        /// </summary>
        public string EEA { get; set; }

        /// <summary>
        /// Whether to allow a custom EEA.
        /// </summary>
        public bool AllowCustomEEA { get; set; }

        /// <summary>
        /// The template's default information about the institution of certificate's subject.
        /// </summary>
        public CieInstitution Institution { get; set; }

        /// <summary>
        /// Whether to allow a custom information about the institution on each certificate issuance operation.
        /// </summary>
        public bool AllowCustomInstitution { get; set; }
    }
}

using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Api.Templates
{
    /// <summary>
    /// Public-key template with untyped Parameters.
    /// </summary>
    public interface IPKTemplateModel : IPKTemplateBaseModel, ITemplateModel
    {
    }

    /// <summary>
    /// Public-key template with Parameters typed as TParameters.
    /// </summary>
    public interface IPKTemplateModel<TParameters> : IPKTemplateBaseModel, ITemplateModel<TParameters>
        where TParameters : TemplateParameters
    {
    }
}

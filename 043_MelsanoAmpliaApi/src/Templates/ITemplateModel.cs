/*
 * Two template views: one exposes Parameters as object, the generic one typed and constrained to
 * TemplateParameters.
 */
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Api.Templates
{
    public interface ITemplateModel : ITemplateBaseModel, ITemplateSummary
    {
        object Parameters { get; }
    }
    public interface ITemplateModel<TParameters> : ITemplateBaseModel, ITemplateSummary
        where TParameters : TemplateParameters
    {
        TParameters Parameters { get; }
    }
}

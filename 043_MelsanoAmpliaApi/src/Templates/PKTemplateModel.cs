/*
 * Key template models whose Parameters are either untyped or typed to a TemplateParameters
 * subclass. Each form implements the template interfaces that match it.
 */
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Api.Templates
{
    public class PKTemplateModel : PKTemplateBaseModel, IPKTemplateModel, ITemplateModel
    {
        public object Parameters { get; set; }
    }

    public class PKTemplateModel<TParameters> : PKTemplateBaseModel, IPKTemplateModel<TParameters>, IPKTemplateBaseModel, ITemplateModel<TParameters>
        where TParameters : TemplateParameters
    {
        public TParameters Parameters { get; set; }
    }
}

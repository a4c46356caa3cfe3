/*
 * General template models whose Parameters are either an object or typed to a TemplateParameters
 * subclass, built on the shared base that holds policies.
 */
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Api.Templates
{
    public class TemplateModel : TemplateBaseModel, ITemplateModel
    {
        public object Parameters { get; set; }
    }

    public class TemplateModel<TParameters> : TemplateBaseModel, ITemplateModel<TParameters>
        where TParameters : TemplateParameters
    {
        public TParameters Parameters { get; set; }
    }
}

/*
 * Adds the certificate policy list to the template summary fields.
 */
using Melsano.Amplia.Api.Orders;

using System.Collections.Generic;

namespace Melsano.Amplia.Api.Templates
{
    public abstract class TemplateBaseModel : TemplateSummary, ITemplateBaseModel
    {
        public List<CertificatePolicyModel> Policies { get; set; }
    }
}

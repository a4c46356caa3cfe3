/*
 * Template summary plus a settable list of certificate policies.
 */
using System.Collections.Generic;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.Templates
{
    public interface ITemplateBaseModel : ITemplateSummary
    {
        List<CertificatePolicyModel> Policies { get; set; }
    }
}

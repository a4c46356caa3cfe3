/*
 * Extends the order creation context with a CPF lookup result and a flag recording whether the RFB
 * query was approved.
 */
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public class BrazilOrderCreationContext : OrderCreationContext
{
    public CpfExistsWithSourceResponse CpfExistsData { get; set; }

    public bool RfbQueryApproved { get; set; }
}

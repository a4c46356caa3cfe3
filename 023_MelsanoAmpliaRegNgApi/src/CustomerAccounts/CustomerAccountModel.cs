/*
 * Full customer-account view: to the inherited id, name and disabled flag it adds the
 * certification authority id, a has-orders flag, and creation and update timestamps.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountModel : CustomerAccountSummary
    {
        public Guid CertificationAuthorityId { get; set; }
        public bool HasOrders { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
    }
}

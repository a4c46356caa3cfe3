/*
 * Holds a subscription's billing settings: block mode, a price table both as entries and as a
 * storage id for its JSON form, and an optional billing limit.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Transactions;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SubscriptionBillingSettingsDto
    {
        public BillingBlockModes BlockMode { get; set; }
        public string PriceTableJsonStorageId { get; set; }
        public List<TransactionPriceModel> PriceTable { get; set; }
        public decimal? BillingLimit { get; set; }
    }
}

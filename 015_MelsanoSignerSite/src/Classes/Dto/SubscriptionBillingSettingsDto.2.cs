/*
 * Holds subscription billing settings: a block mode and an optional billing limit. The price table
 * is given either inline or by the storage id of its JSON.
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

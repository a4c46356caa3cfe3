using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melsano.Signer.Api.Transactions
{
    /// <summary>
    /// Price setup for one transaction type: a single Price for standard pricing, or PriceRanges
    /// for monthly tiers.
    /// </summary>
    public class TransactionPriceModel : IEquatable<TransactionPriceModel>
    {
        /// <summary>
        /// The type of transaction.
        /// </summary>
        /// <example>DisplayDocument</example>
        [Required]
        public TransactionTypes TransactionType { get; set; }

        /// <summary>
        /// The type of price for the transaction.
        /// </summary>
        /// <example>Standard</example>
        [Required]
        public TransactionPricingTypes PricingType { get; set; }


        /// <summary>
        /// The price of the transaction, if it is a standard transaction.
        /// </summary>
        /// <example>1.5</example>
        public decimal? Price { get; set; }

        /// <summary>
        /// The monthly prices for the transaction.
        /// </summary>
        public List<PriceRangeModel> PriceRanges { get; set; }

        /// <summary>
        /// The monthly limit of transactions for the price to be applied.
        /// </summary>
        /// <example>100</example>
        public int? Limit { get; set; }

        public bool Equals(TransactionPriceModel other)
        {
            if (other == null)
                return false;

            // Two null Prices match. SequenceEqual is order-sensitive and compares items with
            // PriceRangeModel.Equals, so the same tiers listed in another order are not equal.
            return TransactionType == other.TransactionType &&
                   PricingType == other.PricingType &&
                   Price == other.Price &&
                   (PriceRanges == null || (other.PriceRanges != null && PriceRanges.SequenceEqual(other.PriceRanges)));
        }
    }
}

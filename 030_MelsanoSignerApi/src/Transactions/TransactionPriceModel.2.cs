using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melsano.Signer.Api.Transactions
{

    /// <summary>
    /// Pricing rule for one transaction type, either a flat Price or a list of PriceRanges.
    /// </summary>
    public class TransactionPriceModel : IEquatable<TransactionPriceModel>
    {

        /// <summary>
        /// Type of transaction to be priced.
        /// </summary>
        [Required]
        public TransactionTypes TransactionType { get; set; }

        /// <summary>
        /// Indicates the type of pricing.
        /// </summary>
        [Required]
        public TransactionPricingTypes PricingType { get; set; }

        /// <summary>
        /// Value to be charged per transaction. CanBe null when PricingType is <see cref="TransactionPricingTypes.Tiered"/>.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// Defines the Price for each Range.
        /// </summary>
        public List<PriceRangeModel> PriceRanges { get; set; }

        /// <summary>
        /// Transaction count limit. If zero, the transaction is not available.
        /// <para>Available on pricing plans.</para>
        /// </summary>
        public int? Limit { get; set; }

        /// <summary>
        /// Limit is not compared. When this PriceRanges is null, the ranges are not checked at all,
        /// whatever the other side holds. When this side is set and the other side is null,
        /// SequenceEqual throws.
        /// </summary>
        public bool Equals(TransactionPriceModel other)
        {
            return other != null && TransactionType == other.TransactionType && PricingType == other.PricingType && Price == other.Price && (PriceRanges == null || PriceRanges.SequenceEqual(other.PriceRanges));
        }
    }

}

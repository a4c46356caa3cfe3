using Melsano.Signer.Api.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Transactions
{
    /// <summary>
    /// One tier of a monthly price table. Two ranges are equal when Limit and Price both match;
    /// Price compares as decimal, so 0.5 and 0.50 are equal.
    /// </summary>
    public class PriceRangeModel : IEquatable<PriceRangeModel>
    {
        /// <summary>
        /// The monthly limit of transactions for the price to be applied.
        /// </summary>
        /// <example>100</example>
        public int? Limit { get; set; }

        /// <summary>
        /// The price of the transaction.
        /// </summary>
        /// <example>0.5</example>
        [Required]
        public decimal Price { get; set; }

        // Equals method for comparing two instances of PriceRange
        public bool Equals(PriceRangeModel other)
        {
            // A null other is never equal.
            if (other == null)
                return false;

            return Limit == other.Limit &&
                   Price == other.Price;
        }
    }
}

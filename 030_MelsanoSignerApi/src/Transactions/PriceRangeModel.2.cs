using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Transactions
{

    /// <summary>
    /// One tier of tiered pricing. A null Limit means the tier has no upper bound.
    /// </summary>
    public class PriceRangeModel : IEquatable<PriceRangeModel>
    {

        /// <summary>
        /// Limite maximo da faixa.
        /// </summary>
        public int? Limit { get; set; }

        /// <summary>
        /// Preço da faixa.
        /// </summary>
        [Required]
        public decimal Price { get; set; }

        /// <summary>
        /// Tiers are equal when Limit and Price match; null Limits match each other. GetHashCode is
        /// not overridden.
        /// </summary>
        public bool Equals(PriceRangeModel other)
        {
            return other != null && Limit == other.Limit && Price == other.Price;
        }
    }
}

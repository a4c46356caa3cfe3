/*
 * Holds a saved card's display data (holder name, shown digits, brand, month and year) plus a
 * gateway key and a link to a gateway customer record. The Brand enum is not mapped; BrandCode
 * converts it to and from a stored code of up to ten characters.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class Creditcard
    {
        public const int DisplayNumberLength = 4;

        public Guid Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string HolderName { get; set; }

        /// <summary>
        /// Only the last <see cref="DisplayNumberLength"/> digits of the credit card number
        /// Example:   •••• 5555                     (last 4 digits)
        /// </summary>
        [Required]
        [MaxLength(20)]
        public string DisplayNumber { get; set; }

        [NotMapped]
        public CreditcardBrandTypes Brand { get; set; }

        [Required]
        [MaxLength(10)]
        public string BrandCode
        {
            // Reads and writes both go through Brand, so setting either property changes both.
            get => EnumEncoding.GetCode(Brand);
            set => Brand = EnumEncoding.GetValue<CreditcardBrandTypes>(value);
        }

        /// <summary>
        /// Validation accepts months 1 through 12, while Year has no range check.
        /// </summary>
        [Range(1, 12)]
        public int Month { get; set; }

        public int Year { get; set; }

        [MaxLength(100)]
        public string Description { get; set; }

        [Required]
        [MaxLength(64)]
        public string GatewayKey { get; set; }

        [MaxLength(200)]
        public string BillingIdentificationJsonStorageId { get; set; }

        public Guid GatewayCustomerId { get; set; }

        public GatewayCustomer GatewayCustomer { get; set; }
    }
}

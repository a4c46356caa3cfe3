/*
 * Request bodies checked through data annotations. AddressLocationRequest marks all five of its
 * fields [Required]. AddressRequest always requires country, street, state code, city and number,
 * and puts RequiredForFlavour(Flavours.Brazil) on ZipCode and District.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Addresses
{
    public class AddressLocationRequest
    {
        [Required]
        public string ZipCode { get; set; }

        [Required]
        public string Street { get; set; }

        [Required]
        public string Number { get; set; }

        [Required]
        public string City { get; set; }

        [Required]
        public string State { get; set; }
    }

    public class AddressRequest
    {
        [Required]
        public string Country { get; set; }

        [RequiredForFlavour(Flavours.Brazil)]
        public string ZipCode { get; set; }

        [Required]
        public string Street { get; set; }

        [RequiredForFlavour(Flavours.Brazil)]
        public string District { get; set; }

        [Required]
        public string StateCode { get; set; }

        [Required]
        public string City { get; set; }

        [Required]
        public string Number { get; set; }

        /// <summary>
        /// Complement has no attribute, so null or empty passes; [Required] on the other fields
        /// also rejects empty and whitespace-only strings by default.
        /// </summary>
        public string Complement { get; set; }
    }
}

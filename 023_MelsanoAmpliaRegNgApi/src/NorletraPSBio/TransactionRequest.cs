/*
 * Biometric transaction input: a required code, optional location text and geolocation, a required
 * body part list and an optional Icao justification.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class TransactionRequest
    {
        [Required]
        public string Code { get; set; }

        public string Location { get; set; }

        public GeolocationData Geolocation { get; set; }

        [Required]
        public List<BodyPartData> BodyParts { get; set; }

        public string IcaoJustification { get; set; }
    }
}

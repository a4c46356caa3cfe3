/*
 * Validated input for a service place's regulation record, in which every member is optional.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces.Regulation
{
    public class ServicePlaceRegulationRequest
    {
        [DataAnnotations.MaxLength(20)]
        public string OfficeNumber { get; set; }

        [DateOnly]
        public DateTime? Date { get; set; }

        public RegulationSenderEntityTypes? SenderEntity { get; set; }

        /// <summary>
        /// RegularExpression must match the whole value, so "123" passes and "12a" fails; together
        /// with MaxLength, at most 20 digits are allowed.
        /// </summary>
        [DataAnnotations.RegularExpression("[0-9]*")]
        [DataAnnotations.MaxLength(20)]
        public string ProcessNumber { get; set; }

        public bool? IsDeferred { get; set; }

        [DataAnnotations.MaxLength(300)]
        public string Note { get; set; }
    }
}

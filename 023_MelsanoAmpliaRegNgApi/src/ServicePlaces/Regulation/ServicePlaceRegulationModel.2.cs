/*
 * Regulation record of a service place. Every member is nullable, so any part of it can be absent.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces.Regulation
{
    public class ServicePlaceRegulationModel
    {
        public string OfficeNumber { get; set; }

        public DateTime? Date { get; set; }

        public RegulationSenderEntityTypes? SenderEntity { get; set; }

        public string ProcessNumber { get; set; }

        public bool? IsDeferred { get; set; }

        public string Note { get; set; }
    }
}

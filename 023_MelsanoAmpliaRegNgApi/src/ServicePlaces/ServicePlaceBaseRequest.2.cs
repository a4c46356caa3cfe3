/*
 * Inherits the required subscription fields (name, corporate name, address, contact, responsible)
 * and adds nullable coordinates, an ambient type, optional start and end minute counts, and a note
 * of at most 300 characters. It also adds visualization and confirmation flags and a regulation
 * request. ServicePlaceCreateRequest derives from it.
 */
using Melsano.AmpliaRegNg.Api.ServicePlaces.Regulation;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlaceBaseRequest : SubscriptionRequest
    {
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public ServicePlaceAmbientTypes AmbientType { get; set; }

        public int? StartTimeMinutes { get; set; }

        public int? EndTimeMinutes { get; set; }

        [MaxLength(300)]
        public string ServiceNote { get; set; }

        public bool AllowApiVisualization { get; set; }

        public ServicePlaceRegulationRequest Regulation { get; set; }

        public bool ConfirmationAlwaysRequired { get; set; }
    }
}

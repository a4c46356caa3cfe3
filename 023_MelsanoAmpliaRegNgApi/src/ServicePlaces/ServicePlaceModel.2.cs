/*
 * Read model of a service place. It combines the base subscription fields with registration
 * authority info, nullable coordinates, type, ambient type, optional start and end minute counts,
 * a note, two flags and a regulation model.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Melsano.AmpliaRegNg.Api.ServicePlaces.Regulation;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.Spa.Api.Subscriptions;
using System;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlaceModel : BaseSubscriptionModel
    {
        public RegistrationAuthorityInfoModel RegistrationAuthority { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// IbgeCode has no counterpart in ServicePlaceBaseRequest or ServicePlaceCreateRequest, so
        /// it is returned here but cannot be sent through them.
        /// </summary>
        public string IbgeCode { get; set; }

        public ServicePlaceTypes Type { get; set; }

        public ServicePlaceAmbientTypes AmbientType { get; set; }

        public int? StartTimeMinutes { get; set; }

        public int? EndTimeMinutes { get; set; }

        public string ServiceNote { get; set; }

        public bool AllowApiVisualization { get; set; }

        public ServicePlaceRegulationModel Regulation { get; set; }

        public bool ConfirmationAlwaysRequired { get; set; }
    }
}

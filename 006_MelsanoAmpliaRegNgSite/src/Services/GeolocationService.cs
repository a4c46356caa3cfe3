/*
 * Resolves an IBGE code either from coordinates or from a service place, delegating every final
 * lookup to GeolocationCodesCache. For coordinates, GetIbgeCodeByReverseGeolocationAsync calls
 * getLocationByReverseGeolocationAsync, which queries the Google Geocoding API and pulls out the
 * country, city and state. Brazilian points are then looked up by city and state, and any other
 * point by its country code. A service place returns its stored code, or is looked up by city and
 * state when it is in Brazil.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services {
    public class GeolocationService {
        private readonly IOptions<GoogleMapsConfig> googleMapsConfig;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly GeolocationCodesCache geolocationCodesCache;

        public GeolocationService(
            IOptions<GoogleMapsConfig> googleMapsConfig,
            IHttpClientFactory httpClientFactory,
            GeolocationCodesCache geolocationCodesCache
        ) {
            this.googleMapsConfig = googleMapsConfig;
            this.httpClientFactory = httpClientFactory;
            this.geolocationCodesCache = geolocationCodesCache;
        }

        /// <summary>
        /// For "BR" the cache receives the city and state names from the geocoder; for any other
        /// country only the short country code is passed, so a point in Argentina looks up "AR".
        /// </summary>
        public async Task<string> GetIbgeCodeByReverseGeolocationAsync(double latitude, double longitude) {
            var (city, state, countryCode) = await getLocationByReverseGeolocationAsync(latitude, longitude);
            if (countryCode == "BR") {
                return await geolocationCodesCache.GetIbgeCodeAsync(city, state, false);
            }

            return await geolocationCodesCache.GetIbgeCodeAsync(countryCode);
        }

        private async Task<(string City, string State, string CountryCode)> getLocationByReverseGeolocationAsync(
            double latitude,
            double longitude
        ) {
            // The key check runs before any HTTP call, so a missing key fails with MapsKeyNotSet
            // rather than with a request error.
            if (string.IsNullOrEmpty(googleMapsConfig.Value.ApiKey)) {
                throw new ApiException(ErrorCodes.MapsKeyNotSet, "Google maps api key is not configured");
            }

            // Replace(",", ".") keeps a dot as decimal separator when the current culture formats
            // doubles with a comma, e.g. -23,55 becomes -23.55; language=pt-BR requests Portuguese
            // names, and those names are what the cache lookups receive.
            var url =
                $"https://maps.googleapis.com/maps/api/geocode/json?latlng={latitude.ToString().Replace(",", ".")},{longitude.ToString().Replace(",", ".")}&key={googleMapsConfig.Value.ApiKey}&language=pt-BR";
            // The client is created under the type's full name, so any HttpClient configuration
            // registered for that name applies.
            using var client = httpClientFactory.CreateClient(GetType().FullName);
            var geocodeResponse = await client.GetAsync(url);

            // A non-success status and a body whose Status is not "OK" both raise the same
            // HttpError code.
            if (!geocodeResponse.IsSuccessStatusCode) {
                throw new ApiException(ErrorCodes.HttpError, "Error calling google maps api");
            }

            var geocodeResponseString = await geocodeResponse.Content.ReadAsStringAsync();
            var geocodeResult = JsonConvert.DeserializeObject<GoogleGeocodeResponse>(geocodeResponseString);

            if (geocodeResult.Status != "OK") {
                throw new ApiException(ErrorCodes.HttpError, "Error calling google maps api");
            }

            // Address components from all results are flattened and the first one tagged "country"
            // wins, so result order decides the value; ShortName is the two-letter code compared
            // with "BR".
            var countryCode = geocodeResult?.Results?
                .SelectMany(r => r.AddressComponents)
                .FirstOrDefault(c => c.Types.Contains("country"))?.ShortName;
            if (countryCode == null) {
                throw new ApiException(
                    ErrorCodes.GeocodeCountryNotFound,
                    $"Failed to get country by reverse geocoding. Latitude {latitude}. Longitude {longitude}"
                );
            }

            var isBrazil = countryCode == "BR";

            // administrative_area_level_2 is read as the city and administrative_area_level_1 as
            // the state, both by LongName; a missing value fails only for Brazil, so elsewhere
            // city and state may be returned as null.
            var city = geocodeResult?.Results?
                .SelectMany(r => r.AddressComponents)
                .FirstOrDefault(c => c.Types.Contains("administrative_area_level_2"))?.LongName;
            if (city == null && isBrazil) {
                throw new ApiException(
                    ErrorCodes.GeocodeCityNotFound,
                    $"Failed to get city by reverse geocoding. Latitude {latitude}. Longitude {longitude}"
                );
            }

            var state = geocodeResult?.Results?
                .SelectMany(r => r.AddressComponents)
                .FirstOrDefault(c => c.Types.Contains("administrative_area_level_1"))?.LongName;
            if (state == null && isBrazil) {
                throw new ApiException(
                    ErrorCodes.GeocodeStateNotFound,
                    $"Failed to get state by reverse geocoding. Latitude {latitude}. Longitude {longitude}"
                );
            }

            return (city, state, countryCode);
        }

        /// <summary>
        /// A code already on the place is returned unchanged; otherwise only a Country of exactly
        /// "Brazil" is looked up, by city and state code, and every other place raises
        /// GeocodeIbgeCodeNotFoundServicePlaceNotForBrazil.
        /// </summary>
        public async Task<string> GetIbgeCodeAsync(ServicePlace servicePlace) {
            if (!string.IsNullOrEmpty(servicePlace.IbgeCode)) {
                return servicePlace.IbgeCode;
            }

            if (servicePlace.Country == "Brazil") {
                return await geolocationCodesCache.GetIbgeCodeAsync(servicePlace.City, servicePlace.StateCode, true);
            }

            throw new ApiException(ErrorCodes.GeocodeIbgeCodeNotFoundServicePlaceNotForBrazil,
                "Unable to get IBGE code by service place");
        }
    }
}

/*
 * Calls a maps search service over HTTP to turn a coordinate pair into an address, or free-text
 * address into a location. The constructor points the injected HttpClient at the configured
 * endpoint and adds the client id header. It then wraps the client in an HttpRestClient that calls
 * back into BuildExceptionAsync to build errors. Each search method sends a GET with the
 * subscription key and pt-BR language in the query, reads the body as text and deserializes it
 * with Newtonsoft.Json.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.RestClient;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

public class AzureMapsClient : IRestExceptionBuilder
{
    private readonly IOptions<MapsConfig> mapsConfig;

    protected HttpRestClient Client { get; }

    public AzureMapsClient(
        HttpClient httpClient,
        IOptions<MapsConfig> mapsConfig)
    {
        this.mapsConfig = mapsConfig;
        httpClient.BaseAddress = new Uri(mapsConfig.Value.AzureEndpointUrl);
        httpClient.DefaultRequestHeaders.Add("x-ms-client-id", mapsConfig.Value.AzureClientId);

        // endpointUri is passed as null, and the request paths below are relative, so they rest on
        // the BaseAddress set just above.
        Client = new HttpRestClient(
            endpointUri: null,
            exceptionBuilder: this,
            httpClient: httpClient
        );
    }

    public async Task<ReverseAddressResponse> GetSearchAddressReverseAsync(double latitude, double longitude)
    {
        // Invariant culture keeps the decimal separator as '.', e.g. -23.55 rather than -23,55,
        // which would clash with the comma that joins latitude and longitude.
        var response = await Client.GetAsync($"search/address/reverse/json?subscription-key={mapsConfig.Value.AzurePrimaryKey}&api-version=1.0&language=pt-BR&query={latitude.ToString(CultureInfo.InvariantCulture)},{longitude.ToString(CultureInfo.InvariantCulture)}");
        string message = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<ReverseAddressResponse>(message);
    }

    public async Task<AddressLocation> GetSearchLocationAddressAsync(string query)
    {
        // The free text is percent-escaped so spaces, '&' or '#' in it cannot split or cut the
        // query string.
        var response = await Client.GetAsync($"search/address/json?api-version=1.0&language=pt-BR&subscription-key={ mapsConfig.Value.AzurePrimaryKey }&query={ Uri.EscapeDataString(query) }");
        string message = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<AddressLocation>(message);
    }

    public async Task<Exception> BuildExceptionAsync(
       HttpMethod verb,
       Uri uri,
       HttpContent content
   )
    {
        // The message carries the verb, the URI without its query string and the response body text.
        var responseReasonText = await content.ReadAsStringAsync();
        // Dropping the query also keeps the subscription key out of the exception text.
        return new Exception($"AzureMapsService - {verb} on {uri.GetLeftPart(UriPartial.Path)} - {responseReasonText}");
    }
}

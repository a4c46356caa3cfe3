/*
 * Provides the Amplia-related lookups. The CA id is read straight from the entity. An IDN is
 * fetched by sending an HTTP GET with the CPF to the keys API, authorized with the configured API
 * key, and reading the Idn field from the JSON response.
 */
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

public class AmpliaHelperService : IAmpliaHelperService
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IOptions<AmpliaOptions> ampliaConfig;
    private readonly IOptions<AppAmpliaOptions> appAmpliaConfig;

    public AmpliaHelperService(IHttpClientFactory httpClientFactory,
        IOptions<AmpliaOptions> ampliaConfig,
        IOptions<AppAmpliaOptions> appAmpliaConfig)
    {
        this.httpClientFactory = httpClientFactory;
        this.ampliaConfig = ampliaConfig;
        this.appAmpliaConfig = appAmpliaConfig;
    }

    public Guid? GetAmpliaCaId(CertificationAuthority certificationAuthority)
    {
        return certificationAuthority.AmpliaCaId;
    }

    public async Task<string> GetIdnAsync(string cpf)
        {
        if (string.IsNullOrWhiteSpace(cpf))
        {
            // Only a null, empty or whitespace CPF is rejected before the request. No check-digit
            // validation happens here.
            throw new ApiException(ErrorCodes.InvalidCpf, "Invalid CPF");
        }

        var httpClient = httpClientFactory.CreateClient();

        // The ApiKey header is set on a fresh client from the factory on each call.
        httpClient.DefaultRequestHeaders.Authorization = new("ApiKey", appAmpliaConfig.Value.IdnApiKey);

        // The path begins with "/", so it replaces any path in Endpoint and keeps only its scheme
        // and host. EscapeDataString leaves dots as they are, so they are encoded separately; for
        // example, "123.456" becomes "123%2E456".
        var response = await httpClient.GetAsync(new Uri(new Uri(ampliaConfig.Value.Endpoint), $"/api/keys/{appAmpliaConfig.Value.IdnKeyId.Value}/idn/{Uri.EscapeDataString(cpf).Replace(".", "%2E")}"));
        // Any non-success status throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();

        string responseContent = await response.Content.ReadAsStringAsync();
        var model = JsonConvert.DeserializeObject<ComputeIdnResponse>(responseContent);

        return model!.Idn;
    }
}

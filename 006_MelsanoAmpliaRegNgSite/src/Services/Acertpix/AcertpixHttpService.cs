using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

public abstract class AcertpixHttpService
{
    private HttpClient client;
    private ILogger logger;
    private IAcertpixAuthenticator authenticator;
    private IOptions<GeneralConfig> generalConfig;
    protected readonly IOptions<AcertpixConfig> Config;

    /// <summary>
    /// The limit is in whole kilobytes. 4608 KB is 4,718,592 bytes.
    /// </summary>
    private const int MaximumSizeKB = 4608;

    protected AcertpixHttpService(
        HttpClient client,
        ILogger logger,
        IAcertpixAuthenticator authenticator,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AcertpixConfig> acertPixConfig)
    {
        this.client = client;
        this.logger = logger;
        this.authenticator = authenticator;
        this.generalConfig = generalConfig;
        Config = acertPixConfig;
    }

    /// <summary>
    /// Selects the credential configuration and the cached token used for every request.
    /// </summary>
    protected abstract AcertpixServiceTypes Type { get; }

    /// <summary>
    /// Sends a http request to acertpix
    /// </summary>
    /// <typeparam name="TResult">The type of the result object after the request</typeparam>
    /// <param name="route">The route to make the request to</param>
    /// <param name="request">The request object</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that when executed will return an instance of TResult decoded from the JSON result body</returns>
    protected async Task<TResult> SendRequestAsync<TResult>(HttpMethod method, string route, object request = null, CancellationToken cancellationToken = default)
        where TResult : ApiResponseBase
    {
        // Build the request
        var httpRequest = await createHttpRequestAsync(method, route, request, null, cancellationToken);

        // If logging enabled, log the sent request
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            // Content is only read when a body was passed, because the request has no Content
            // otherwise.
            var content = request == null ? string.Empty : await httpRequest.Content.ReadAsStringAsync(cancellationToken);
            logger.LogDebug("Acertpix request sent to '{Route}': {Body}", route, content);
        }

        // Send the request
        var response = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
        var responseMessage = await response.Content.ReadAsStringAsync(cancellationToken);

        // If logging enabled, log the received response
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Acertpix response from '{Route}': {Response}", route, responseMessage);
        }

        if (response.IsSuccessStatusCode)
        {
            var apiResponse = JsonConvert.DeserializeObject<TResult>(responseMessage);

            // A 2xx response can still report an error status in its body, and that is raised with
            // the service's messages.
            if (apiResponse.Status == AcertpixResponseStatus.Error)
                throw new AcertpixException(apiResponse.Mensagens);

            return apiResponse;
        }
        else
        {
            logger.LogError("Acertpix request to '{Route}' failed with status code {StatusCode}: {Response}", route, response.StatusCode, responseMessage);
            // Only the status code is carried in the exception. The response body goes to the log.
            throw new AcertpixException("Falha ao processar validação", (int)response.StatusCode);
        }
    }

    /// <summary>
    /// Sends a HTTP request to Acertpix and return the response raw as a byte array
    /// </summary>
    /// <param name="method">The HTTP Method used to build the request message</param>
    /// <param name="route">The route to make the request to</param>
    /// <param name="cancellationToken">A cancelation token that can be used to abort the operation</param>
    /// <returns>A task containing a byte array of the response content</returns>
    protected async Task<byte[]> SendBinaryRequestAsync(HttpMethod method, string route, CancellationToken cancellationToken = default)
    {
        // An error status code is raised as an AcertpixException instead of being returned as bytes.
        var httpRequest = await createHttpRequestAsync(method, route, cancellationToken: cancellationToken);
        var httpResponse = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);

        if (!httpResponse.IsSuccessStatusCode)
        {
            logger.LogError("Acertpix request to '{Route}' failed with status code {StatusCode}", route, httpResponse.StatusCode);
            throw new AcertpixException("Falha ao processar validação", (int)httpResponse.StatusCode);
        }

        return await httpResponse.Content.ReadAsByteArrayAsync(cancellationToken);
    }

    private async Task<HttpRequestMessage> createHttpRequestAsync(HttpMethod method, string route, object content = null, List<(string, string)> customHeaders = null, CancellationToken cancellationToken = default)
    {
        // This runs before the token request, so an unconfigured type fails with
        // InvalidOperationException without contacting the authentication endpoint.
        ensureClientIsConfigured();

        var request = new HttpRequestMessage(method, route);
        var authenticationInfo = await authenticator.GetTokenAsync(Type, cancellationToken);

        request.Headers.Authorization = new AuthenticationHeaderValue(authenticationInfo.Type, authenticationInfo.Value);

        if (customHeaders != null)
        {
            foreach ((string key, string value) in customHeaders)
            {
                request.Headers.Add(key, value);
            }
        }

        if (content != null)
        {
            // Null properties are omitted from the request body instead of being sent as null.
            var json = JsonConvert.SerializeObject(content, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }

        return request;
    }

    private void ensureClientIsConfigured()
    {
        var config = Config.Value.GetCredentialConfig(Type);
        
        if (config == null || !config.IsConfigured())
        {
            throw new InvalidOperationException($"Acertpix '{Type}' is not configured. Please check your application settings.");
        }

        // BaseAddress is set once, because HttpClient does not allow it to change after the first
        // request.
        if (client.BaseAddress != null)
            return;

        client.BaseAddress = Config.Value.GetEndpointUri();
    }

    /// <summary>
    /// Validates the size of an image.
    /// </summary>
    /// <param name="imageData">The image data to validate.</param>
    /// <param name="imageName">The name of the image (used in exception message).</param>
    /// <exception cref="ArgumentNullException">Thrown when the image data is null.</exception>
    /// <exception cref="AcertpixException">Thrown when the image size exceeds the maximum allowed size.</exception>
    protected static void ValidateImageSize(byte[] imageData, string imageName, bool optional = false)
    {
        // Null or empty data is accepted only when optional. A non-null empty array always passes
        // the size check.
        if (optional && (imageData == null || imageData.Length == 0))
            return;

        ArgumentNullException.ThrowIfNull(imageData, nameof(imageData));

        var imageSize = imageData.Length;
        // Integer division truncates, so 4,719,615 bytes (4608.99 KB) passes and 4,719,616 bytes
        // (4609 KB) is rejected. The F2 format therefore always prints ".00".
        var imageSizeKB = imageSize / 1024;

        if (imageSizeKB > MaximumSizeKB)
        {
            throw new AcertpixException($"Tamanho do arquivo {imageName} ({imageSizeKB:F2} KB) é maior do que as exigências máximas ({MaximumSizeKB} KB)");
        }
    }
}

/*
 * Sends SMS to any HTTP gateway that accepts a JSON body with "to" and "message" fields, adding
 * Bearer, Basic or X-Api-Key authentication as GenericOptions selects. SendMessageAsync checks the
 * endpoint, builds the request, and reads the credential fields that AuthType needs through
 * required. Any non-success status is treated as an error, and tokens are not supported.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Generic;

public class GenericOptions
{
    public string Endpoint { get; set; }
    /// <summary>
    /// Decides which of the credential fields below are read; the rest are ignored.
    /// </summary>
    public GenericAuthTypes AuthType { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string BearerToken { get; set; }
    public string ApiKey { get; set; }
}

/// <summary>
/// Posts {"to", "message"} as JSON to any gateway at Endpoint, with the configured authentication, as the
/// Generic provider of Melsano.Commons.Sms does.
/// </summary>
internal class GenericProvider : ISmsSenderProvider
{
    public const string ProviderType = "Generic";

    private readonly GenericOptions options;
    private readonly HttpClient httpClient;

    public GenericProvider(GenericOptions options, HttpClient httpClient)
    {
        this.options = options;
        this.httpClient = httpClient;
    }

    public string Type => ProviderType;
    public bool CanSendMessages => true;
    public bool CanSendTokens => false;
    public bool CanSendTo(string number) => true;

    public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(options.Endpoint))
            throw new InvalidOperationException("Endpoint must be provided");
        // The body serializes as {"to": ..., "message": ...}, with the number and text passed
        // through unchanged.
        var request = new HttpRequestMessage(HttpMethod.Post, options.Endpoint)
        {
            Content = new StringContent(JsonConvert.SerializeObject(new { to = message.To, message = message.Body }), Encoding.UTF8, "application/json"),
        };
        // Any AuthType other than these three sends the request with no authentication header.
        switch (options.AuthType)
        {
            case GenericAuthTypes.Bearer:
                // Only the fields the chosen type needs are validated, so an empty password is
                // accepted with Bearer.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", required(options.BearerToken, nameof(options.BearerToken)));
                break;
            case GenericAuthTypes.Basic:
                request.Headers.Authorization = SmsSenderUtil.CreateBasicAuthenticationHeader(required(options.Username, nameof(options.Username)), required(options.Password, nameof(options.Password)));
                break;
            case GenericAuthTypes.ApiKey:
                request.Headers.Add("X-Api-Key", required(options.ApiKey, nameof(options.ApiKey)));
                break;
        }
        var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that the error message can quote it.
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Error sending SMS: HTTP {(int)response.StatusCode} -- {body}");
        // The gateway's reply is not parsed, so the result carries no message id.
        return new SmsSendResult(SmsSendType.Message);
    }

    /// <summary>
    /// Returns the value itself so the call can sit inline. Both null and empty throw a
    /// FormatException that names the field.
    /// </summary>
    private static string required(string value, string name)
        => string.IsNullOrEmpty(value) ? throw new FormatException($"The {name} field is empty") : value;

    /// <summary>
    /// CanSendTokens is false, so SmsSender rejects tokens before this method is reached.
    /// </summary>
    public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) => throw new NotSupportedException();

    public void Dispose() { }
}

/*
 * Sends SMS through the SmsEmpresa HTTP API, to Brazilian numbers only. SendMessageAsync converts
 * the destination to its local form and posts the number, key and text as JSON to v1/send under
 * the configured or default endpoint. The send is accepted only when the HTTP status is a success
 * and the reply's Situacao is OK; any other outcome becomes an exception.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.SmsEmpresa;

/// <summary>
/// Sends through the SmsEmpresa API (POST v1/send), as the SmsEmpresa provider of Melsano.Commons.Sms does;
/// only Brazilian numbers, sent without the country prefix.
/// </summary>
internal class SmsEmpresaProvider : ISmsSenderProvider
{
    public const string ProviderType = "SmsEmpresa";
    private const string DefaultEndpoint = "https://api.smsempresa.com.br/";

    private readonly SmsEmpresaOptions options;
    private readonly HttpClient httpClient;

    public SmsEmpresaProvider(SmsEmpresaOptions options, HttpClient httpClient)
    {
        this.options = options;
        this.httpClient = httpClient;
    }

    public string Type => ProviderType;
    public bool CanSendMessages => true;
    public bool CanSendTokens => false;
    /// <summary>
    /// SmsSender checks this before sending, so numbers outside Brazil never reach SendMessageAsync
    /// through it.
    /// </summary>
    public bool CanSendTo(string number) => SmsSenderUtil.IsNumberFromBrazil(number);

    public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
    {
        var number = SmsSenderUtil.GetLocalBrazilianNumber(message.To, ProviderType);
        if (string.IsNullOrEmpty(options.ChaveKey))
            throw new FormatException($"The {nameof(SmsEmpresaOptions.ChaveKey)} field is empty");

        // The relative path is resolved against the base: a base ending in "/api/" gives
        // "/api/v1/send", but without the trailing slash "api" is replaced and the result is
        // "/v1/send".
        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(string.IsNullOrEmpty(options.Endpoint) ? DefaultEndpoint : options.Endpoint), "v1/send"))
        {
            Content = new StringContent(JsonConvert.SerializeObject(new SmsEmpresaPostRequest { Number = number, Key = options.ChaveKey, Message = message.Body }), Encoding.UTF8, "application/json"),
        };
        var httpResponse = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that the error message can include it.
        var body = await httpResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!httpResponse.IsSuccessStatusCode)
            throw new HttpRequestException($"SmsEmpresa API responded with HTTP error {httpResponse.StatusCode} ({httpResponse.ReasonPhrase}) -- {body}");

        var response = JsonConvert.DeserializeObject<SmsEmpresaPostReponse>(body);
        // Situacao is compared case-insensitively. A reply that deserializes to null has no
        // Situacao and also throws, so response is never null after this point.
        if (!string.Equals(response?.Situacao, "OK", StringComparison.InvariantCultureIgnoreCase))
            throw new SmsEmpresaException(response?.Situacao, response?.Codigo, response?.Id, response?.Descricao);
        // The reply's Id becomes the message id.
        return new SmsSendResult(SmsSendType.Message, response.Id);
    }

    /// <summary>
    /// Tokens are not supported here, matching CanSendTokens being false.
    /// </summary>
    public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) => throw new NotSupportedException();

    public void Dispose() { }
}

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments;

public class PaymentGatewayException : Exception
{
    public PaymentGatewayTypes PaymentGateway { get; }
    public IGatewayErrorTemplate GatewayErrorTemplate { get; }

    /// <summary>The raw gateway response body, without sanitation</summary>
    public string RawResponse { get; }

    /// <summary>The HTTP status code returned by the gateway</summary>
    public int? StatusCode { get; }

    /// <summary>
    /// The message embeds the error template's text. RawResponse is kept unsanitized here and only
    /// goes through the sanitizer when an operation record is written.
    /// </summary>
    public PaymentGatewayException(
        PaymentGatewayTypes paymentGateway,
        IGatewayErrorTemplate gatewayErrorTemplate,
        Exception inner,
        string? rawResponse = null,
        int? statusCode = null)
        : base($"Gateway errors detected for type {paymentGateway}:\r\n{gatewayErrorTemplate}", inner)
    {
        PaymentGateway = paymentGateway;
        GatewayErrorTemplate = gatewayErrorTemplate;
        RawResponse = rawResponse;
        StatusCode = statusCode;
    }

    /// <summary>
    /// The form IuguErrorParser raises: the message is the gateway's error body, kept as the raw response.
    /// </summary>
    public PaymentGatewayException(PaymentGatewayTypes paymentGateway, string message, IGatewayErrorTemplate gatewayErrorTemplate, Exception innerException)
        : this(paymentGateway, gatewayErrorTemplate, innerException, rawResponse: message)
    {
    }
}

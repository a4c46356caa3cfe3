/*
 * Turns an exception from the Iugu client into a PaymentGatewayException by reading the
 * exception's message as JSON. A nested Errors object is copied into an IuguErrorTemplate, and two
 * known text messages become flags on the template. Anything else, including a message that is not
 * JSON, yields an UnknownError template, and every result keeps the original exception as its
 * inner cause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Api;
using Newtonsoft.Json.Linq;

namespace Melsano.Signer.Site.Services.Payments.Iugu;

public class IuguErrorParser
{
    private readonly ILogger<IuguErrorParser> logger;
    private string tokenIsInvalid = "token não é válido";

    public IuguErrorParser(ILogger<IuguErrorParser> logger)
    {
        this.logger = logger;
    }
    
    /// <summary>
    /// The message is trimmed and lower-cased, then compared with fixed English and Portuguese
    /// wordings. A null or empty message gives false.
    /// </summary>
    private bool invoiceIsAlreadyPaid(string message)
    {
        var messagesOfInvoiceAlreadyPaid = new List<string>()
        {
            "charge invoice must be pending",
            "a fatura cobrada precisa estar pendente",
            "fatura cobrada precisa estar pendente"
        };
        
        if (String.IsNullOrEmpty(message))
            return false;

        return messagesOfInvoiceAlreadyPaid.Contains(message.ToLower().Trim());
    }

    public PaymentGatewayException Parse(Exception e)
    {
        try
        {
            var json         = JObject.Parse(e.Message);
            var message      = json["Message"];
            // JObject implements this dictionary interface, so the cast succeeds only when Message
            // is a nested object. A plain string leaves errorsObject null and goes on to the text
            // checks.
            var errorsObject = message as System.Collections.Generic.IDictionary<string, JToken>;
            if (errorsObject != null)
            {
                var template = errorsObject["Errors"].ToObject<IuguErrorTemplate>();
                return new PaymentGatewayException(PaymentGatewayTypes.IUGU, template, e);
            }

            if (invoiceIsAlreadyPaid(message?.ToString()))
            {
                return new PaymentGatewayException(PaymentGatewayTypes.IUGU, new IuguErrorTemplate() { InvoiceIsAlreadyPaid = true }, e);
            }

            if (String.Equals(message?.ToString(), this.tokenIsInvalid, StringComparison.OrdinalIgnoreCase))
            {
                // This comparison ignores case but does not trim surrounding spaces.
                var cardTokenInvalidMessages = new List<string>() { tokenIsInvalid };
                return new PaymentGatewayException(PaymentGatewayTypes.IUGU, new IuguErrorTemplate() { CardToken = cardTokenInvalidMessages }, e);
            }
        }
        catch (Exception ex)
        {
            // Parse failures are logged here and fall through to the unknown-error result rather
            // than propagating.
            logger.LogWarning(ex, $"Error parsing exception: {e}");
        }

        return new PaymentGatewayException(PaymentGatewayTypes.IUGU,
                                              new IuguErrorTemplate() { UnknownError = true }, 
                                              e);
    }
}

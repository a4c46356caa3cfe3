/*
 * Turns exceptions from Iugu calls into PaymentGatewayException values whose IuguErrorTemplate
 * describes the failure. Parse reads the exception message as JSON and tests three known shapes in
 * order: a per-field error object, an already-paid invoice message, and an invalid-token message.
 * When none of them matches, or the message is not JSON, the result carries an unknown-error
 * template. Parsing failures are logged and not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguErrorParser
    {
        private readonly ILogger<IuguErrorParser> logger;

        /// <summary>
        /// Used both to recognise the invalid-token message and as the single message placed in the
        /// card token errors.
        /// </summary>
        string tokenIsInvalid = "token não é válido";

        public IuguErrorParser(ILogger<IuguErrorParser> logger)
        {
            this.logger = logger;
        }

        private bool invoiceIsAlreadyPaid(string message)
        {
            // Compared after lowering and trimming, so "Fatura cobrada precisa estar pendente "
            // with a trailing space matches. A message with any extra words does not match.
            var errorMessage = new List<string>()
            {
                "charge invoice must be pending",
                "a fatura cobrada precisa estar pendente",
                "fatura cobrada precisa estar pendente"
            };

            // A missing message value arrives here as null and counts as not paid.
            if (string.IsNullOrEmpty(message))
                return false;

            return errorMessage.Contains(message.ToLower().Trim());
        }

        public PaymentGatewayException Parse(Exception e)
        {
            try
            {
                // A message that is not JSON throws here. The catch below handles it, and the
                // result is the unknown-error template.
                var jObject = JObject.Parse(e.Message);
                var jToken = jObject["Message"];

                // {"message":{"description":["Não pode ficar em branco"]}}
                if (jToken is IDictionary<string, JToken> dictionary)
                {
                    return new PaymentGatewayException(PaymentGatewayTypes.Iugu,
                                                       message: e.Message,
                                                       gatewayErrorTemplate: dictionary["Errors"].ToObject<IuguErrorTemplate>(),
                                                       innerException: e);
                }

                // {"message":"Fatura cobrada precisa estar pendente"}
                if (invoiceIsAlreadyPaid(jToken?.ToString()))
                {
                    return new PaymentGatewayException(PaymentGatewayTypes.Iugu,
                                                       message: e.Message,
                                                       gatewayErrorTemplate: new IuguErrorTemplate { InvoiceIsAlreadyPaid = true },
                                                       innerException: e);
                }

                // {"errors":"token não é válido"}
                if(string.Equals(jToken?.ToString(), tokenIsInvalid, StringComparison.OrdinalIgnoreCase))
                {
                    var list = new List<string>() { this.tokenIsInvalid };

                    return new PaymentGatewayException(PaymentGatewayTypes.Iugu,
                                                       message: e.Message,
                                                       gatewayErrorTemplate: new IuguErrorTemplate { CardToken = list },
                                                       innerException: e);
                }

            }
            catch (Exception ex)
            {
                // Any failure while reading the message is logged as a warning, and control falls
                // through to the unknown-error result.
                logger.LogWarning(ex, $"Error parsing exception: {e}");
            }

            return new PaymentGatewayException(PaymentGatewayTypes.Iugu,
                                               message: e.Message,
                                               gatewayErrorTemplate: new IuguErrorTemplate { UnknownError = true },
                                               innerException: e);
        }
    }

    /// <summary>
    /// Holds field errors under Iugu's names, each as a list of messages. The two flags are set
    /// only by the parser.
    /// </summary>
    public class IuguErrorTemplate : IGatewayErrorTemplate
    {
        [JsonProperty("zip_code")]
        public List<string> CustomerZipCode { get; set; }
        [JsonProperty("street")]
        public List<string> CustomerStreet { get; set; }
        [JsonProperty("district")]
        public List<string> CustomerNeighborhood { get; set; }

        [JsonProperty("token")]
        public List<string> CardToken { get; set; }
        [JsonProperty("description")]
        public List<string> CardDescription { get; set; }

        [JsonProperty("due_date")]
        public List<string> InvoiceDueDate { get; set; }
        [JsonProperty("order_id")]
        public List<string> InvoiceOrderId { get; set; }
        
        [JsonIgnore]
        public bool InvoiceIsAlreadyPaid { get; set; }

        [JsonIgnore]
        public bool? UnknownError { get; set; }

        public override string ToString()
        {
            // Serializes with the mapped snake_case names. JsonIgnore keeps both flags out of the
            // text, and lists that are null are written as null.
            return JsonConvert.SerializeObject(this);
        }
    }
}

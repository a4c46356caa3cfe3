/*
 * JSON models for the Zenvia SMS API, plus the exception raised for an error reply. A request
 * wraps the number and text under "sendSmsRequest", and a reply is read into SendSmsResponse with
 * its status and detail codes. ZenviaException turns those codes into nullable enum values.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Zenvia
{
    class ZenviaBasePostRequest
    {
        [JsonProperty("sendSmsRequest")]
        public ZenviaPostRequest SendSmsRequest { get; set; }

        public ZenviaBasePostRequest() { }

        public ZenviaBasePostRequest(ZenviaPostRequest request) => SendSmsRequest = request;
    }

    class ZenviaPostRequest
    {
        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        /// Sent as NONE unless it is set to something else.
        /// </summary>
        [JsonProperty("callbackOption")]
        public string CallbackOption { get; set; } = "NONE";
    }

    /// <summary>
    /// These classes have no JsonProperty names: Newtonsoft matches reply properties to these names
    /// without regard to case.
    /// </summary>
    class ZenviaBasePostResponse
    {
        public ZenviaPostResponse SendSmsResponse { get; set; }
    }

    class ZenviaPostResponse
    {
        public string StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string DetailCode { get; set; }
        public string DetailDescription { get; set; }
    }

    class ZenviaException : Exception
    {
        public ZenviaStatusCodes? StatusCode { get; }
        public string StatusDescription { get; }
        public ZenviaDetailCodes? DetailCode { get; }
        public string DetailDescription { get; }

        /// <summary>
        /// A code that is not an integer gives a null enum value.
        /// </summary>
        public ZenviaException(string statusCode, string statusDescription, string detailCode, string detailDescription)
            : base($"Zenvia API error: {statusCode} (statusDescription: {statusDescription}, detailCode: {detailCode}, detailDescription: {detailDescription})")
        {
            // Codes are parsed as plain integers: "10" gives status 10, while "abc" or null gives
            // null. Any integer is accepted, even one the enum has no member for.
            StatusCode = int.TryParse(statusCode, out var s) ? (ZenviaStatusCodes?)s : null;
            StatusDescription = statusDescription;
            DetailCode = int.TryParse(detailCode, out var d) ? (ZenviaDetailCodes?)d : null;
            DetailDescription = detailDescription;
        }
    }
}

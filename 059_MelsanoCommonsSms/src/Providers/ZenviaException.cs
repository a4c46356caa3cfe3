/*
 * Carries the four fields of a failed Zenvia send reply. The status and detail codes are kept as
 * raw strings and, when numeric, also as nullable enums.
 */
using System;

namespace Melsano.Commons.Sms.Providers
{
    class ZenviaException : Exception
    {
        public string StatusCodeStr { get; }
        public ZenviaStatusCodes? StatusCode { get; }

        public string StatusDescription { get; }

        public string DetailCodeStr { get; }
        public ZenviaDetailCodes? DetailCode { get; }

        public string DetailDescription { get; }

        public ZenviaException(string statusCode, string statusDescription, string detailCode, string detailDescription)
             : base($"Zenvia API error: {statusCode} (statusDescription: {statusDescription}, detailCode: {detailCode}, detailDescription: {detailDescription})")
        {
            StatusCodeStr = statusCode;
            int statusCodeEnumValue;
            // A non-integer code yields null while the raw string stays in StatusCodeStr. For
            // example, 2 becomes BlockedInvalidNumber, and an unlisted integer is kept as its raw
            // enum value.
            StatusCode = (!int.TryParse(statusCode, out statusCodeEnumValue)) ? null : (ZenviaStatusCodes?)statusCodeEnumValue;
            StatusDescription = statusDescription;

            DetailCodeStr = detailCode;
            int detailCodeEnumValue;
            // Detail codes follow the same rule, with the raw text kept in DetailCodeStr.
            DetailCode = (!int.TryParse(detailCode, out detailCodeEnumValue)) ? null : (ZenviaDetailCodes?)detailCodeEnumValue;
            DetailDescription = detailDescription;
        }
    }
}

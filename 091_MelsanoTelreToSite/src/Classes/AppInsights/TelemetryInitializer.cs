/*
 * Adds the signed-in user's id to every telemetry item, and for request telemetry copies selected
 * response headers into custom properties. When the response carries an RFC 3161 status code
 * header, it also overrides the recorded response code and success flag. Granted or
 * GrantedWithMods give 200 and success. Any other or unparseable status gives 500 by default,
 * narrowed to 400 or 503 by the failure info header. All header copying goes through
 * tryAddPropertyFromHeader, which writes a property only for a non-empty value.
 */
using Melsano.Pki.Asn1;
using Melsano.TelreTo.Api;
using Microsoft.AspNet.Identity;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Linq;
using System.Web;
using System.Net;

namespace Melsano.TelreTo.Site.Classes.AppInsights {
    public class TelemetryInitializer : ITelemetryInitializer {
        public void Initialize(ITelemetry telemetry) {
            var requestTelemetry = telemetry as RequestTelemetry;

            try {
                // The null-conditional chain yields null when there is no current request or no
                // authenticated identity, and the user fields are then left as they were.
                string userId = System.Web.HttpContext.Current?.User?.Identity?.GetUserId();
                if (userId != null) {
                    telemetry.Context.User.AuthenticatedUserId = userId;
                    telemetry.Context.User.Id = userId;
                }
            }
            catch {
                // the standard TelemetryClient also surrounds this code with try/catch...
            }

            HttpResponse httpResponse;
            // Reading Response can throw HttpException outside a normal request; treating that as
            // "no response" skips all header-based enrichment.
            try {
                httpResponse = System.Web.HttpContext.Current?.Response;
            }
            catch (HttpException) {
                // protect against not being in a web context
                httpResponse = null;
            }
            // Only request telemetry gets header properties and status mapping; dependency, trace
            // and other telemetry types receive just the user id set above.
            if (requestTelemetry != null && httpResponse != null) {
                addPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.ErrorCode, Constants.HttpHeaders.TelreToErrorCode);
                addPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.FailedUrl, Constants.HttpHeaders.TelreToFailedUrl);
                addPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.RestResource, Constants.HttpHeaders.RestResource);
                addPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.RestOperation, Constants.HttpHeaders.RestOperation);

                addPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.Rfc3161StatusString, Constants.HttpHeaders.Rfc3161StatusInfoHeader);

                // TSA API REST operations convert the Rfc3161StatusCodes into an HTTP status code.
                if (tryAddPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.Rfc3161Status, Constants.HttpHeaders.Rfc3161StatusCodeHeader, out string rfc3161StatusCodesStr)) {
                    // convert the Rfc3161StatusCodes to an HTTP status code
                    var statusCode = HttpStatusCode.InternalServerError;

                    // define the success that will be used in the server metrics for this request.
                    bool success = false;

                    // A status string that does not parse leaves success false, so the request is
                    // reported as failed with 500 unless the failure info maps to something
                    // narrower.
                    if (Enum.TryParse(rfc3161StatusCodesStr, out Rfc3161StatusCodes statusCodesEnum)) {
                        switch (statusCodesEnum) {
                            case Rfc3161StatusCodes.Granted:
                            case Rfc3161StatusCodes.GrantedWithMods:
                                success = true;
                                break;

                            default:
                                success = false;
                                break;
                        }
                    }

                    // Example: a "Granted" header gives ResponseCode "200" and Success true; a
                    // non-granted status with failure info "BadDataFormat" gives "400" and Success
                    // false.
                    if (success) {
                        statusCode = HttpStatusCode.OK;
                    } else {
                        // convert the RFC 3161 failure info into an HTTP status code. Note that this
                        // might be null in the case of a StatusCodes.Accepted status code or due
                        // to an unrecognized value.
                        if (tryAddPropertyFromHeader(requestTelemetry, httpResponse, AppInsightsProperties.Rfc3161FailureInfo, Constants.HttpHeaders.Rfc3161FailureInfoHeader, out string failureInfo)
                                && Enum.TryParse(failureInfo, out Rfc3161FailureInfos failureInfoEnum)) {

                            // Failure infos other than the three listed keep the 500 default.
                            switch (failureInfoEnum) {
                                case Rfc3161FailureInfos.BadRequest:
                                case Rfc3161FailureInfos.BadDataFormat:
                                    statusCode = HttpStatusCode.BadRequest;
                                    break;

                                case Rfc3161FailureInfos.TimeNotAvailable:
                                    statusCode = HttpStatusCode.ServiceUnavailable;
                                    break;
                            }

                        }
                    }

                    // This overwrites whatever HTTP status was actually sent, so dashboards show
                    // the status derived from the RFC 3161 headers instead.
                    requestTelemetry.ResponseCode = ((int)statusCode).ToString();

                    // store our own computed "success", as the default success logic is too simplistic.
                    requestTelemetry.Success = success;
                }
            }
        }

        private static bool tryAddPropertyFromHeader(RequestTelemetry requestTelemetry, HttpResponse response, AppInsightsProperties property, string headerName, out string value) {
            // GetValues returns null when the header is absent, and only the first value is used
            // if it appears more than once.
            value = response.Headers.GetValues(headerName)?.FirstOrDefault();

            if (string.IsNullOrEmpty(value)) {
                return false;
            }
            else {
                // The property key is the enum member's name, and a value already present under
                // that key is overwritten.
                requestTelemetry.Context.Properties[property.ToString()] = value;
                return true;
            }
        }

        /// <summary>
        /// Copies the header into a property when present and ignores whether it was found.
        /// </summary>
        private static void addPropertyFromHeader(RequestTelemetry requestTelemetry, HttpResponse response, AppInsightsProperties property, string headerName) {
            tryAddPropertyFromHeader(requestTelemetry, response, property, headerName, out string value);
        }
    }
}

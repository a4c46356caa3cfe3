/*
 * Issues timestamps through two endpoints that both resolve the application user and delegate to
 * TimestampPlan with the plan id, the client library header and the request. IssueTsp reads a raw
 * request body and returns raw reply bytes, with the reply status copied into custom headers;
 * IssueApi takes a digest model and returns a serialized response object. Both write debug and
 * trace log lines around the call.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.CommonWebApi;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using NLog;

namespace Melsano.TelreTo.Site.Api {
    /// <summary>
    /// The class-level attribute restricts every action here to the certificate-authentication
    /// transaction type.
    /// </summary>
    [RestrictTransaction(TransactionTypes.AuthenticateWithCertificate)]
    public class TimestampController : BaseApiController {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Issue a timestamp
        /// </summary>
        /// <param name="id">ID of the timestamp plan to use</param>
        /// <returns>The timestamp</returns>
        [HttpPost, Route("~/tsp/{id}")]
        public async Task<HttpResponseMessage> IssueTsp(Guid id) {

            // The doubled braces print a literal "{id}" before the actual plan id.
            logger.Debug($"Action started: POST tsp/{{id}} -- planId: {id}, userId: {UserId}");
            try {

                var sw = Stopwatch.StartNew();
                var user = await GetApplicationUserAsync();
                logger.Debug($"Issue Tsp -- id: {id} - Elapsed time retrieving user: {sw.Elapsed}");

                // A fresh stopwatch is started so each logged time covers only its own step.
                sw = Stopwatch.StartNew();
                var tspBytes = await Request.Content.ReadAsByteArrayAsync();
                logger.Debug($"Issue Tsp -- id: {id} - Elapsed time reading TSP request: {sw.Elapsed}");

                var response = await TimestampPlan.IssueTspAsync(OwinDbContext, user, id, ClientLibHeader, tspBytes);

                var resultContent = new ByteArrayContent(response.EncodedResponse);
                resultContent.Headers.ContentType = new MediaTypeHeaderValue(Constants.ContentTypes.TimestampReply);
                // The status code header is always added; the status string and failure info
                // headers are added only when present.
                resultContent.Headers.Add(Constants.HttpHeaders.Rfc3161StatusCodeHeader, response.StatusCode.ToString());
                if (!string.IsNullOrEmpty(response.StatusString)) {
                    resultContent.Headers.Add(Constants.HttpHeaders.Rfc3161StatusInfoHeader, response.StatusString);
                }
                if (response.FailureInfo != null) {
                    resultContent.Headers.Add(Constants.HttpHeaders.Rfc3161FailureInfoHeader, response.FailureInfo.ToString());
                }

                // The HTTP status is always 200; whether the timestamp was granted is carried by
                // the reply bytes and the added headers.
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = resultContent };
            } finally {
                // Being in a finally block, this end line is logged even when issuing throws.
                logger.Trace("Action ended: POST tsp/{id} -- userId: " + UserId);
            }
        }

        /// <summary>
        /// Issue a timestamp with a simple API
        /// </summary>
        /// <param name="id">ID of the timestamp plan to use</param>
        /// <param name="request">The request body</param>
        /// <returns>The timestamp</returns>
        [HttpPost, Route("Api/TimestampPlans/{id}/Issue"), ResponseType(typeof(TimestampIssueResponse))]
        public async Task<IHttpActionResult> IssueApi(Guid id, DigestAlgorithmAndValueModel request) {

            logger.Debug($"Action started: POST Api/TimestampPlans/{{id}}/Issue -- planId: {id}, userId: {UserId}");

            var user = await GetApplicationUserAsync();

            var response = await TimestampPlan.IssueApiAsync(OwinDbContext, user, id, ClientLibHeader, request);

            // Unlike IssueTsp, this end line is not in a finally block, so it is written only when
            // issuing returns normally.
            logger.Trace("Action ended: POST Api/TimestampPlans/{id}/Issue -- userId: " + UserId);
            return Ok(response);
        }
    }

}

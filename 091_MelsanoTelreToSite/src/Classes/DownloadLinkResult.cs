/*
 * Web API result that issues a download ticket for a path and returns the link to that path, with
 * the ticket as a query parameter, as a UTF-8 JSON string.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Melsano.TelreTo.Site.Classes {

    public class DownloadLinkResult : IHttpActionResult {

        private string urlPath;
        private TimeSpan? validityPeriod;

        public DownloadLinkResult(string urlPath, TimeSpan? validityPeriod = null) {
            this.urlPath = urlPath;
            this.validityPeriod = validityPeriod;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken) {
            string ticket = DownloadTicket.Issue(urlPath, validityPeriod);
            string url = $"{urlPath}?download_ticket={ticket}";
            // The body is a JSON string literal, e.g. "/files/a?download_ticket=…" including its
            // surrounding quotes, not an object.
            string json = JsonConvert.SerializeObject(url);
            var responseBytes = Encoding.UTF8.GetBytes(json);

            // The ticket is signed into the link itself, so the response needs no server-side
            // state to be checked later.
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new ByteArrayContent(responseBytes);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") {
                CharSet = "utf-8"
            };
            return Task.FromResult(response);
        }
    }
}

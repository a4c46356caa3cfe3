/*
 * Faro settings: an on/off switch, endpoint URL, API key, app identification, a nullable sampling
 * rate, and two URL lists, one for propagating trace headers and one for URLs to ignore.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Configuration
{
    public class ClientFaroConfig
    {
        public bool Enabled { get; set; }
        public string Url { get; set; }
        public string ApiKey { get; set; }
        public ClientFaroAppIdentification App { get; set; }
        public decimal? SamplingRate { get; set; }
        public List<string> PropagateTraceHeadersCorsUrls { get; set; }
        public List<string> IgnoreUrls { get; set; }
    }
}

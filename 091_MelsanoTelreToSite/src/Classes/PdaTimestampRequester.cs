/*
 * Gets timestamps for a digest from an HTTP API. GetTimestamp blocks on getTimestampAsync, which
 * posts the digest value and a numeric hash-algorithm code as JSON to a fixed route under the base
 * address, authenticated by an API key header. A response whose Status is not "0" is treated as
 * failure; otherwise its TstResponse bytes are opened as a CadesTimestamp.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using Melsano.Pki;
    using Melsano.TelreTo.Api;
    using Newtonsoft.Json;
    using System;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    public class PdaTimestampRequester : Melsano.Pki.ITimestampRequester
    {
        private const string ApiKeyHeaderName = "ACS-Authorization-Token";
        private const string SuccessStatus = "0";
        private const string ApiRoute = "API/v2/Timestamp/StampV2";

        private readonly System.Uri baseAddress;
        private readonly string apiKey;

        public PdaTimestampRequester(System.Uri baseAddress, string apiKey)
        {
            this.baseAddress = baseAddress;
            this.apiKey = apiKey;
        }

        public Melsano.Pki.Cades.CadesTimestamp GetTimestamp(Melsano.Pki.DigestAlgorithmAndValue digest)
        {
            // Runs the async call on the thread pool and blocks for its result, because
            // GetTimestamp returns the timestamp directly rather than a task.
            return System.Threading.Tasks.Task.Run(() => this.getTimestampAsync(digest)).GetAwaiter().GetResult();
        }

        private async System.Threading.Tasks.Task<Melsano.Pki.Cades.CadesTimestamp> getTimestampAsync(Melsano.Pki.DigestAlgorithmAndValue digest)
        {
            System.Net.Http.HttpClient client = new System.Net.Http.HttpClient()
            {
                BaseAddress = baseAddress
            };
            // Each call creates its own client with this header, so no client state is shared
            // between calls.
            client.DefaultRequestHeaders.Add(ApiKeyHeaderName, apiKey);

            // TimestamperId stays null; Json.NET writes the byte array as Base64 and the enum as
            // its number, so a SHA-256 digest is sent with HashAlgorithm 1.
            TimestampRequestV2 tsRequest = new TimestampRequestV2()
            {
                MessageImprint = digest.Value,
                HashAlgorithm = getHashAlg(digest.Algorithm)
            };

            // ApiRoute is relative and is resolved against the base address; a base path without a
            // trailing slash has its last segment replaced.
            HttpResponseMessage tsResponseMessage = await client.PostAsJsonAsync(ApiRoute, tsRequest);
            tsResponseMessage.EnsureSuccessStatusCode();

            TimestampResponseV2 tsResponse = await tsResponseMessage.Content.ReadAsAsync<TimestampResponseV2>();
            // A 2xx reply can still be a failure: any Status other than "0" throws with that
            // status in the message.
            if (tsResponse.Status != SuccessStatus)
            {
                throw new System.Exception("PDA responded with failure status: " + tsResponse.Status);
            }

            return Melsano.Pki.Cades.CadesTimestamp.Open(tsResponse.TstResponse);
        }

        enum DocumentHashType
        {
            SHA256 = 1, SHA1 = 2, MD5 = 3, SHA384 = 4, SHA512 = 5
        }

        /// <summary>
        /// Maps the five supported digest algorithms; any other throws NotSupportedException before
        /// a request is sent.
        /// </summary>
        private static DocumentHashType getHashAlg(Melsano.Pki.DigestAlgorithm digestAlg)
        {
            if (digestAlg == Melsano.Pki.DigestAlgorithm.MD5)
            {
                return DocumentHashType.MD5;
            }
            if (digestAlg == Melsano.Pki.DigestAlgorithm.SHA1)
            {
                return DocumentHashType.SHA1;
            }
            if (digestAlg == Melsano.Pki.DigestAlgorithm.SHA256)
            {
                return DocumentHashType.SHA256;
            }
            if (digestAlg == Melsano.Pki.DigestAlgorithm.SHA384)
            {
                return DocumentHashType.SHA384;
            }
            if (digestAlg == Melsano.Pki.DigestAlgorithm.SHA512)
            {
                return DocumentHashType.SHA512;
            }

            throw new NotSupportedException();
        }

        private class TimestampRequestV2
        {
            public byte[] MessageImprint { get; set; }
            public DocumentHashType HashAlgorithm { get; set; }
            public int? TimestamperId { get; set; }
        }

        private class TimestampResponseV2
        {
            public string Status { get; set; }
            public byte[] TstResponse { get; set; }
        }
    }
}

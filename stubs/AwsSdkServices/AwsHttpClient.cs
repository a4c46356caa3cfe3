// Stand-in for parts of the AWS SDK for .NET (AWSSDK.SimpleEmailV2, AWSSDK.SimpleNotificationService): the
// shared HTTP plumbing. Requests are signed with AWS Signature Version 4. The endpoint is the standard one for
// the region, unless the environment names another (AWS_ENDPOINT_URL_<SERVICE> or AWS_ENDPOINT_URL, as the
// real SDK reads them), e.g. a local moto_server.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;

namespace Amazon.Internal
{
    internal class AwsHttpClient : IDisposable
    {
        private readonly HttpClient httpClient = new HttpClient();
        private readonly AWSCredentials credentials;
        private readonly string region;
        private readonly string signingService;
        public Uri Endpoint { get; }

        public AwsHttpClient(AWSCredentials credentials, RegionEndpoint region, string signingService, string endpointEnvSuffix, string defaultHostPrefix)
        {
            this.credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            // A null region falls back to us-east-1 here, whereas the AWS SDK resolves one from
            // its environment and profile settings and throws when it finds none.
            this.region = (region ?? RegionEndpoint.USEast1).SystemName;
            this.signingService = signingService;
            var url = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_" + endpointEnvSuffix)
                ?? Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")
                ?? $"https://{defaultHostPrefix}.{this.region}.amazonaws.com";
            Endpoint = new Uri(url.TrimEnd('/') + "/");
        }

        public async Task<string> SendAsync(HttpMethod method, string path, string contentType, byte[] body, CancellationToken cancellationToken)
        {
            var uri = new Uri(Endpoint, path.TrimStart('/'));
            var request = new HttpRequestMessage(method, uri) { Content = new ByteArrayContent(body) };
            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            sign(request, uri, body);
            using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // A failed call is never retried here and always throws a plain AmazonServiceException
            // with ErrorType.Unknown and the raw body as its message. The AWS SDK retries
            // transient failures and throws a service-specific exception carrying the parsed error
            // code.
            if (!response.IsSuccessStatusCode)
                throw new AmazonServiceException($"{signingService} responded with HTTP {(int)response.StatusCode}: {text}", null, ErrorType.Unknown, null, null, response.StatusCode);
            return text;
        }

        private void sign(HttpRequestMessage request, Uri uri, byte[] body)
        {
            var creds = credentials.GetCredentials();
            var now = DateTime.UtcNow;
            var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'");
            var date = now.ToString("yyyyMMdd");
            var payloadHash = hex(SHA256.HashData(body));
            request.Headers.TryAddWithoutValidation("x-amz-date", amzDate);
            request.Headers.TryAddWithoutValidation("x-amz-content-sha256", payloadHash);
            if (!string.IsNullOrEmpty(creds.Token))
                request.Headers.TryAddWithoutValidation("x-amz-security-token", creds.Token);
            var headers = new[] { ("host", uri.IsDefaultPort ? uri.Host : uri.Authority), ("x-amz-content-sha256", payloadHash), ("x-amz-date", amzDate) };
            var signedHeaders = string.Join(";", headers.Select(h => h.Item1));
            var canonicalRequest = string.Join("\n",
                request.Method.Method,
                uri.AbsolutePath,
                uri.Query.TrimStart('?'),
                string.Concat(headers.Select(h => $"{h.Item1}:{h.Item2}\n")),
                signedHeaders,
                payloadHash);
            var scope = $"{date}/{region}/{signingService}/aws4_request";
            var stringToSign = $"AWS4-HMAC-SHA256\n{amzDate}\n{scope}\n{hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)))}";
            var key = Encoding.UTF8.GetBytes("AWS4" + creds.SecretKey);
            foreach (var part in new[] { date, region, signingService, "aws4_request" })
                key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
            var signature = hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(stringToSign)));
            request.Headers.TryAddWithoutValidation("Authorization", $"AWS4-HMAC-SHA256 Credential={creds.AccessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
        }

        private static string hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        public void Dispose() => httpClient.Dispose();
    }
}

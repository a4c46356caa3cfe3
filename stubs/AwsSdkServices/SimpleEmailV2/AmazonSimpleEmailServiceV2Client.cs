// Stand-in for the NuGet package AWSSDK.SimpleEmailV2 (not served here): SendEmailAsync only, over the
// SES v2 HTTP API (POST /v2/email/outbound-emails).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Internal;
using Amazon.Runtime;
using Amazon.SimpleEmailV2.Model;

namespace Amazon.SimpleEmailV2
{
    public class AmazonSimpleEmailServiceV2Config
    {
        public RegionEndpoint RegionEndpoint { get; set; }
        /// <summary>
        /// Both flags are stored but never read in this stub; the AWS SDK uses them to log
        /// responses and metrics.
        /// </summary>
        public bool LogResponse { get; set; }
        public bool LogMetrics { get; set; }
    }

    public class AmazonSimpleEmailServiceV2Client : IDisposable
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        private readonly AwsHttpClient client;

        public AmazonSimpleEmailServiceV2Client(AWSCredentials credentials, AmazonSimpleEmailServiceV2Config config)
        {
            client = new AwsHttpClient(credentials, config.RegionEndpoint, "ses", "SESV2", "email");
        }

        public async Task<SendEmailResponse> SendEmailAsync(SendEmailRequest request, CancellationToken cancellationToken = default)
        {
            var body = JsonSerializer.SerializeToUtf8Bytes(new
            {
                request.FromEmailAddress,
                Destination = new { request.Destination?.ToAddresses },
                request.ReplyToAddresses,
                Content = new
                {
                    Simple = request.Content?.Simple,
                    Raw = request.Content?.Raw == null ? null : new { Data = Convert.ToBase64String(request.Content.Raw.Data.ToArray()) },
                },
            }, jsonOptions);
            var json = await client.SendAsync(HttpMethod.Post, "v2/email/outbound-emails", "application/json", body, cancellationToken).ConfigureAwait(false);
            using var doc = JsonDocument.Parse(json);
            return new SendEmailResponse { MessageId = doc.RootElement.GetProperty("MessageId").GetString() };
        }

        public void Dispose() => client.Dispose();
    }
}

namespace Amazon.SimpleEmailV2.Model
{
    public class SendEmailRequest
    {
        public string FromEmailAddress { get; set; }
        public Destination Destination { get; set; }
        public EmailContent Content { get; set; }
        public List<string> ReplyToAddresses { get; set; }
    }

    public class Destination
    {
        public List<string> ToAddresses { get; set; }
    }

    public class EmailContent
    {
        public Message Simple { get; set; }
        public RawMessage Raw { get; set; }
    }

    public class Message
    {
        public Content Subject { get; set; }
        public Body Body { get; set; }
    }

    public class Body
    {
        public Content Html { get; set; }
        public Content Text { get; set; }
    }

    public class Content
    {
        public string Charset { get; set; }
        public string Data { get; set; }
    }

    public class RawMessage
    {
        public MemoryStream Data { get; set; }
    }

    /// <summary>
    /// Only MessageId is filled here; the AWS SDK's response also carries the HTTP status code and
    /// response metadata.
    /// </summary>
    public class SendEmailResponse
    {
        public string MessageId { get; set; }
    }
}

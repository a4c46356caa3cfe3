// Stand-in for the NuGet package AWSSDK.SimpleNotificationService (served only for AWSSDK 3, which cannot sit
// beside AWSSDK.Core 4): PublishAsync only, over the SNS query API (Action=Publish).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Amazon.Internal;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;

namespace Amazon.SimpleNotificationService
{
    public class AmazonSimpleNotificationServiceClient : IDisposable
    {
        private readonly AwsHttpClient client;

        public AmazonSimpleNotificationServiceClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            client = new AwsHttpClient(new BasicAWSCredentials(awsAccessKeyId, awsSecretAccessKey), region, "sns", "SNS", "sns");
        }

        public async Task<PublishResponse> PublishAsync(PublishRequest request, CancellationToken cancellationToken = default)
        {
            var form = new Dictionary<string, string>
            {
                ["Action"] = "Publish",
                ["Version"] = "2010-03-31",
                ["PhoneNumber"] = request.PhoneNumber,
                ["Message"] = request.Message,
            };
            var body = Encoding.UTF8.GetBytes(string.Join("&", form.Where(p => p.Value != null).Select(p => $"{p.Key}={WebUtility.UrlEncode(p.Value)}")));
            var xml = await client.SendAsync(HttpMethod.Post, "/", "application/x-www-form-urlencoded; charset=utf-8", body, cancellationToken).ConfigureAwait(false);
            var messageId = XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageId")?.Value;
            return new PublishResponse { MessageId = messageId };
        }

        public void Dispose() => client.Dispose();
    }
}

namespace Amazon.SimpleNotificationService.Model
{
    /// <summary>
    /// Only these two fields exist in this stub, so a publish can go only to a phone number; the
    /// AWS SDK's request also has TopicArn, TargetArn, Subject and message attributes.
    /// </summary>
    public class PublishRequest
    {
        public string PhoneNumber { get; set; }
        public string Message { get; set; }
    }

    public class PublishResponse
    {
        public string MessageId { get; set; }
    }
}

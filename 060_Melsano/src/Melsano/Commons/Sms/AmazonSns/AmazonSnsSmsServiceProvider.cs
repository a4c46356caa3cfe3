/*
 * Sends SMS text through Amazon SNS by publishing each message straight to a phone number. The
 * options are read lazily: the SNS client is built on the first send, so the configuration check
 * can run without creating a client.
 */
using System;
using System.Threading.Tasks;
using Amazon;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.Sms.AmazonSns
{
    public class AmazonSnsSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "AmazonSNS";

        private readonly IOptions<AmazonSnsOptions> options;
        private readonly Lazy<AmazonSimpleNotificationServiceClient> client;

        public AmazonSnsSmsServiceProvider(IOptions<AmazonSnsOptions> options)
        {
            this.options = options;

            // Lazy's default thread-safe mode lets concurrent first sends share one client for
            // this instance.
            client = new Lazy<AmazonSimpleNotificationServiceClient>(createClient);
        }

        /// <summary>
        /// Returns true when at least one of the two keys is non-empty; the region is not checked.
        /// </summary>
        public bool? IsConfigured()
        {
            return !String.IsNullOrEmpty(options.Value.AccessKeyId)
                   || !String.IsNullOrEmpty(options.Value.SecretAccessKey);
        }

        public async Task SendMessageAsync(string number, string message)
        {
            var request = new PublishRequest
            {
                PhoneNumber = number,
                Message = message,
            };

            // Accessing Value here is what triggers createClient the first time.
            await client.Value.PublishAsync(request);
        }

        private AmazonSimpleNotificationServiceClient createClient()
        {
            return new AmazonSimpleNotificationServiceClient(options.Value.AccessKeyId, options.Value.SecretAccessKey, RegionEndpoint.GetBySystemName(options.Value.Region));
        }
    }
}

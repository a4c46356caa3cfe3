/*
 * Sends plain SMS messages through Amazon SNS by publishing each message body straight to the
 * recipient's phone number. The SNS client is built on the first send from the options' key pair
 * and region, and Dispose releases it only if it was ever built. Token messages are refused with
 * NotSupportedException, and every number is reported as sendable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;

namespace Melsano.Commons.SmsSender.AmazonSns
{
    internal class AmazonSnsProvider : ISmsSenderProvider, IDisposable
    {
        public const string ProviderType = "AmazonSns";

        private readonly AmazonSnsOptions options;
        /// <summary>
        /// Deferred so that constructing the provider builds no client, and Dispose can check
        /// IsValueCreated instead of creating one only to dispose it.
        /// </summary>
        private readonly Lazy<AmazonSimpleNotificationServiceClient> client;

        public AmazonSnsProvider(AmazonSnsOptions options)
        {
            this.options = options;
            client = new Lazy<AmazonSimpleNotificationServiceClient>(createClient);
        }

        public string Type => ProviderType;
        public bool CanSendMessages => true;
        public bool CanSendTokens => false;
        public bool CanSendTo(string number) => true;

        public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
        {
            var request = new PublishRequest
            {
                PhoneNumber = message.To,
                Message = message.Body,
            };

            // Publish exceptions reach the caller unchanged; on success the SNS MessageId becomes
            // the result's id.
            var response = await client.Value.PublishAsync(request, cancellationToken).ConfigureAwait(false);

            return new SmsSendResult(SmsSendType.Accepted, response.MessageId);
        }

        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        private AmazonSimpleNotificationServiceClient createClient()
        {
            return new AmazonSimpleNotificationServiceClient(options.AccessKeyId, options.SecretAccessKey, RegionEndpoint.GetBySystemName(options.Region));
        }

        public void Dispose()
        {
            if (client.IsValueCreated)
            {
                client.Value.Dispose();
            }
        }
    }
}

/*
 * Sends one email through Amazon SES v2. A message with attachments goes as a raw MIME document
 * from an injected encoder; any other message goes as a simple subject and body request. The SES
 * client and both encoders are built lazily on first use. Credentials and region are therefore
 * resolved only when a send first needs the client, and a missing encoder registration surfaces
 * only when a message actually needs that encoder. Disposing releases the client only if it was
 * ever built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.Credentials;
using Amazon.SimpleEmailV2;
using Amazon.SimpleEmailV2.Model;

namespace Melsano.Commons.EmailSender.AwsSes
{
	internal class AwsSesEmailSenderProvider : IEmailSenderProvider, IDisposable
	{
		public const string ProviderType = "AwsSes";
		private const string Utf8Charset = "UTF-8";
		
		private readonly AwsSesEmailSenderOptions options;
		private readonly Lazy<IMimeAddressEncoder> mimeAddressEncoder;
		private readonly Lazy<IMimeMessageEncoder> mimeMessageEncoder;
		private readonly Lazy<AmazonSimpleEmailServiceV2Client> client;

		public AwsSesEmailSenderProvider(AwsSesEmailSenderOptions options, Func<IMimeAddressEncoder> mimeAddressEncoderFactory, Func<IMimeMessageEncoder> mimeMessageEncoderFactory)
		{
			this.options = options;
			this.mimeAddressEncoder = new Lazy<IMimeAddressEncoder>(mimeAddressEncoderFactory);
			this.mimeMessageEncoder = new Lazy<IMimeMessageEncoder>(mimeMessageEncoderFactory);
			// Reading client.Value in SendAsync is what first reads the credential and region
			// options.
			this.client = new Lazy<AmazonSimpleEmailServiceV2Client>(createClient);
		}
		
		public string Type => ProviderType;
		
		public async Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken)
		{
			// Only message.To goes into the destination. The reply-to list is left null, rather
			// than empty, when the message has no reply-to address.
			var request = new SendEmailRequest
			              {
				              FromEmailAddress = mimeAddressEncoder.Value.EncodeAddress(options.SenderAddress, message.SenderName),
				              Destination = new Destination
				                            {
					                            ToAddresses = new List<string> { message.To.Email }
				                            },
				              Content = message.Attachments?.Any() == true
					                        ? getRawContent(message)
					                        : getSimpleContent(message),
				              ReplyToAddresses = message.HasReplyToAddress
					                                 ? message.GetAllReplyToAddresses()
					                                 : null
			              };

			var result = await client.Value.SendEmailAsync(request,cancellationToken).ConfigureAwait(false);

			// The SES message id is the only value passed back to the caller.
			return new EmailSendResult(result.MessageId);
		}
		
		/// <summary>
		/// The body content object goes into exactly one of Html or Text, chosen by IsBodyHtml.
		/// Subject and body are both tagged UTF-8.
		/// </summary>
		private EmailContent getSimpleContent(EmailMessage message)
		{
			var content = new Content
			              {
				              Charset = Utf8Charset,
				              Data = message.Body
			              };
			return new EmailContent
			       {
				       Simple = new Message
				                {
					                Subject = new Content
					                          {
						                          Charset = Utf8Charset,
						                          Data = message.Subject
					                          },
					                Body = new Body
					                       {
						                       Html = message.IsBodyHtml ? content : null,
						                       Text = message.IsBodyHtml == false ? content : null
					                       }
				                }
			       };
		}

		/// <summary>
		/// The first call here triggers the message-encoder factory, so a missing encoder
		/// registration throws at this point and not earlier.
		/// </summary>
		private EmailContent getRawContent(EmailMessage message)
		{
			var data = mimeMessageEncoder.Value.Encode(message,options.SenderAddress);
			
			return new EmailContent
			       {
				       Raw = new RawMessage
				             {
					             Data = new MemoryStream(data)
				             }
			       };
		}
		
		private AmazonSimpleEmailServiceV2Client createClient()
		{
			return new AmazonSimpleEmailServiceV2Client(getCredentials(), getConfig());
		}
		
		/// <summary>
		/// Credential sources are tried in priority order. Web identity from environment variables
		/// wins first. A non-empty instance profile role comes next. A key pair is used only when
		/// both halves are non-empty, so an access key alone falls through. Otherwise the SDK's
		/// default resolver is used.
		/// </summary>
		private AWSCredentials getCredentials()
		{
			if (options.AssumeRoleWithWebIdentity)
			{
				return AssumeRoleWithWebIdentityCredentials.FromEnvironmentVariables();
			}
			
			if (string.IsNullOrEmpty(options.InstanceProfileRole) == false)
			{
				return new InstanceProfileAWSCredentials(options.InstanceProfileRole);
			}
			
			if (string.IsNullOrEmpty(options.AccessKey) == false &&
			    string.IsNullOrEmpty(options.SecretKey)    == false)
			{
				return new BasicAWSCredentials(options.AccessKey,options.SecretKey);
			}
			
			return DefaultAWSCredentialsIdentityResolver.GetCredentials(null);
		}
		
		/// <summary>
		/// The region is looked up by its system name, such as "eu-west-1". Each logging flag
		/// overrides the config only when it has a value.
		/// </summary>
		private AmazonSimpleEmailServiceV2Config getConfig()
		{
			var config = new AmazonSimpleEmailServiceV2Config
			             {
				             RegionEndpoint = RegionEndpoint.GetBySystemName(options.Region)
			             };
			
			if (options.LogResponse.HasValue)
			{
				config.LogResponse = options.LogResponse.Value;
			}

			if (options.LogMetrics.HasValue)
			{
				config.LogMetrics = options.LogMetrics.Value;
			}
			
			return config;
		}

		/// <summary>
		/// Checking IsValueCreated avoids building a client merely to dispose it.
		/// </summary>
		public void Dispose()
		{
			if (client.IsValueCreated)
			{
				client.Value.Dispose();
			}
		}
	}
}

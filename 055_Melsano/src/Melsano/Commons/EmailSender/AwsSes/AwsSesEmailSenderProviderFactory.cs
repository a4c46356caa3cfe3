/*
 * Creates SES providers and gives each one delegates that resolve its MIME encoders from the
 * service provider on demand. Before the first provider is made, AWS SDK logging is routed into
 * the application's ILoggerFactory, once per factory instance.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.EmailSender.AwsSes
{
	internal class AwsSesEmailSenderProviderFactory : IEmailSenderProviderFactory<AwsSesEmailSenderOptions>
	{
		private readonly IServiceProvider serviceProvider;
		private bool loggingConfigured;
		private readonly object loggingConfigMutex = new object();
		
		public AwsSesEmailSenderProviderFactory(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
		}
		
		public IEmailSenderProvider CreateProvider(string name, AwsSesEmailSenderOptions options)
		{
			configureLogging();
			return new AwsSesEmailSenderProvider(options,getMimeAddressEncoder,getMimeMessageEncoder);
		}
		
		/// <summary>
		/// Falls back to the built-in quoting encoder when no address encoder is registered.
		/// </summary>
		private IMimeAddressEncoder getMimeAddressEncoder()
		{
			return serviceProvider.GetService<IMimeAddressEncoder>() ?? SimpleMimeAddressEncoder.Instance;
		}
		
		/// <summary>
		/// There is no fallback here, so the exception is raised only when a message with
		/// attachments needs this encoder.
		/// </summary>
		private IMimeMessageEncoder getMimeMessageEncoder()
		{
			return serviceProvider.GetService<IMimeMessageEncoder>() ??
			       throw new Exception("In order to send messages with attachments using the AwsSes provider, you must register an implementation of the IMimeMessageEncoder interface -- HINT: adding the MailKit provider has this side-effect");
		}

		/// <summary>
		/// The outer check skips locking once setup is done. The inner check stops two concurrent
		/// first calls from configuring logging twice.
		/// </summary>
		private void configureLogging()
		{
			if (loggingConfigured == false)
			{
				lock (loggingConfigMutex)
				{
					if (loggingConfigured == false)
					{
						var loggerFactory = serviceProvider.GetRequiredService<ILoggerFactory>();
						loggerFactory.ConfigureAWSSDKLogging();
						loggingConfigured = true;
					}
				}
			}
		}
	}
}

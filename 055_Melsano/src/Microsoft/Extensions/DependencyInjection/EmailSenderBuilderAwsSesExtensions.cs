/*
 * Registers SES as an email sender provider under the type key "AwsSes", first binding the
 * optional setup delegate to AwsSesEmailSenderOptions through the options system.
 */
using System;
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.AwsSes;

namespace Microsoft.Extensions.DependencyInjection
{
	public static class EmailSenderBuilderAwsSesExtensions
	{
		public static IEmailSenderBuilder AddAwsSes(this IEmailSenderBuilder builder, Action<AwsSesEmailSenderOptions> setupAction = null)
		{
			if (setupAction != null)
			{
				builder.Services.Configure(setupAction);
			}

			builder.AddProviderFactory<AwsSesEmailSenderOptions, AwsSesEmailSenderProviderFactory>(providerType: AwsSesEmailSenderProvider.ProviderType);

			return builder;
		}
	}
}

/*
 * Adds the Amazon SNS provider to an SMS services builder and returns that builder so calls can be
 * chained.
 */
using System;
using Melsano.Commons.Sms;
using Melsano.Commons.Sms.AmazonSns;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AmazonSnsSmsServicesBuilderExtensions
    {
        public static ISmsServicesBuilder AddAmazonSns(this ISmsServicesBuilder builder, Action<AmazonSnsOptions> setupAction = null)
        {
            // When setupAction is omitted, AmazonSnsOptions receives only settings configured
            // elsewhere.
            if (setupAction != null)
            {
                builder.Services.Configure(setupAction);
            }

            // Transient, so each resolution gets a new provider with its own lazily built client.
            builder.Services.AddTransient<AmazonSnsSmsServiceProvider>();

            builder.AddProvider<AmazonSnsSmsServiceProvider, AmazonSnsOptions>(AmazonSnsSmsServiceProvider.ProviderType);

            return builder;
        }
    }
}

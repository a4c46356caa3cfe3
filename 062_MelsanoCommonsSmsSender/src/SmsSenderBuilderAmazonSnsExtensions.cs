using System;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Commons.SmsSender.AmazonSns;

namespace Melsano.Commons.SmsSender
{
    /// <summary>
    /// Amazon Web Services SMS provider extensions class.
    /// </summary>
    public static class SmsSenderBuilderAmazonSnsExtensions
    {
        /// <summary>
        /// Adds AWS SMS provider.
        /// </summary>
        public static ISmsSenderBuilder AddAmazonSns(this ISmsSenderBuilder builder, Action<AmazonSnsOptions> setupAction = null)
        {
            // A null setup action registers no configure step, so options come only from
            // configuration bound elsewhere.
            if (setupAction != null)
            {
                builder.Services.Configure<AmazonSnsOptions>(setupAction);
            }

            // The name must match AmazonSnsProvider.ProviderType so the registered factory and the
            // created provider report the same type.
            builder.AddProviderFactory<AmazonSnsOptions, AmazonSnsProviderFactory>("AmazonSns");

            return builder;
        }
    }
}

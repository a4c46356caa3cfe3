/*
 * Extension methods that register SMS providers on one builder: the full set adds the standard
 * providers first, then the Amazon SNS, email dump and WhatsApp providers, returning the same
 * builder for chaining.
 */
using Melsano.Commons.SmsSender.AmazonSns;
using Melsano.Commons.SmsSender.EmailDump;
using Melsano.Commons.SmsSender.WhatsApp;

namespace Melsano.Commons.SmsSender
{
    public static class SmsSenderBuilderAllExtensions
    {
        public static ISmsSenderBuilder AddAllProviders(this ISmsSenderBuilder smsSenderBuilder)
        {
            // Standard providers
            smsSenderBuilder.AddStandardProviders();

            // Extras are registered after the standard providers, on the same builder.
            AddExtraProviders(smsSenderBuilder);

            return smsSenderBuilder;
        }

        public static ISmsSenderBuilder AddExtraProviders(this ISmsSenderBuilder smsSenderBuilder)
        {
            smsSenderBuilder.AddAmazonSns();
            smsSenderBuilder.AddEmailDump();

            smsSenderBuilder.AddWhatsApp();

            // Returning the builder lets calls be chained.
            return smsSenderBuilder;
        }
    }
}

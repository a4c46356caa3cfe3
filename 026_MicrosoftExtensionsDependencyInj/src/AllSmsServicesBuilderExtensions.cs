/*
 * Adds the standard SMS providers and then Amazon SNS to an SMS services builder in one chained
 * call.
 */
using Melsano.Commons.Sms;
using Melsano.Commons.Sms.AmazonSns;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AllSmsServicesBuilderExtensions
    {
        public static ISmsServicesBuilder AddAllProviders(this ISmsServicesBuilder builder)
        {
            return builder.AddStandardProviders().AddAmazonSns();
        }
    }
}

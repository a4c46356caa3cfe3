/*
 * Binds SerproOptions from a configuration section into the builder's service collection. Returns
 * the same builder so calls can chain after AddSerproClient.
 */
using Melsano.SerproClient;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SerproClientBuilderExtensions
    {
        public static ISerproClientBuilder Configure(
            this ISerproClientBuilder builder,
            Microsoft.Extensions.Configuration.IConfigurationSection configurationSection)
        {
            builder.Services.Configure<SerproOptions>(configurationSection);
            return builder;
        }
    }
}

using Melsano.Scanner.Client.AspNetCore;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Offers configuration methods on the <see cref="IScannerIntegrationBuilder"/>.
    /// </summary>
    public static class ScannerIntegrationBuilderExtensions
    {
        /// <summary>
        /// Configures the <see cref="ScannerOptions"/> to use the specified
        /// configuration <see cref="IConfigurationSection"/>.
        /// </summary>
        /// <param name="builder">The integration builder.</param>
        /// <param name="configuration">The configuration section.</param>
        public static IScannerIntegrationBuilder Configure(this IScannerIntegrationBuilder builder, IConfigurationSection configuration)
        {
            // Binds the section to ScannerOptions; if AddScanner also received an action, both
            // configurations apply in registration order.
            builder.Services.Configure<ScannerOptions>(configuration);
            // Returns the same builder so calls can be chained.
            return builder;
        }
    }
}

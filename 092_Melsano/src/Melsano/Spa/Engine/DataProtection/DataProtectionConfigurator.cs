/*
 * Sets the data-protection application discriminator, which separates protected payloads between
 * applications. A non-empty AppDiscriminator from GeneralConfig always wins. Otherwise, when
 * FixImplicitAppDiscriminator is on, trailing slashes and backslashes are stripped from the
 * discriminator already present.
 */
using Microsoft.AspNetCore.DataProtection;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.DataProtection
{
    public class DataProtectionConfigurator : IConfigureOptions<DataProtectionOptions>
    {
        private readonly IOptions<GeneralConfig> appConfig;
        private readonly IOptions<MelsanoSpaOptions> spaOptions;


        public DataProtectionConfigurator(IOptions<GeneralConfig> appConfig, IOptions<MelsanoSpaOptions> spaOptions)
        {
            this.appConfig = appConfig;
            this.spaOptions = spaOptions;
        }


        public void Configure(DataProtectionOptions options)
        {
            if (!string.IsNullOrEmpty(appConfig.Value.AppDiscriminator))
            {
                options.ApplicationDiscriminator = appConfig.Value.AppDiscriminator;
                return;
            }


            // Example: "app/\" loses both trailing separators and becomes "app". A null or empty
            // discriminator is left as it is.
            if (!string.IsNullOrEmpty(options.ApplicationDiscriminator) && spaOptions.Value.FixImplicitAppDiscriminator)
            {
                // Fix potential issue with trailing directory separator in ApplicationDiscriminator

                while (options.ApplicationDiscriminator.EndsWith('\\') || options.ApplicationDiscriminator.EndsWith('/'))
                    options.ApplicationDiscriminator = options.ApplicationDiscriminator[0..^1];
            }
        }
    }
}

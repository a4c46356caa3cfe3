/*
 * Carries resource-owner password app credentials from their own options section into
 * GrantIdOptions through an IConfigureOptions hook that runs when GrantIdOptions is built.
 */
using Grant.Id.Client;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Configuration
{
    public class GrantIdAdditionalOptions
    {
        public string? ResourceOwnerPasswordAppId { get; set; }
        public string? ResourceOwnerPasswordAppSecret { get; set; }
    }

    public class GrantIdAdditionalOptionsConfigurator : IConfigureOptions<GrantIdOptions>
    {
        private readonly IOptions<GrantIdAdditionalOptions> additionalOptionsAccessor;

        public GrantIdAdditionalOptionsConfigurator(IOptions<GrantIdAdditionalOptions> additionalOptionsAccessor)
        {
            this.additionalOptionsAccessor = additionalOptionsAccessor;
        }

        /// <summary>
        /// Both values are copied unconditionally from the accessor's Value, so a null here
        /// replaces any value GrantIdOptions already held.
        /// </summary>
        public void Configure(GrantIdOptions options)
        {
            GrantIdAdditionalOptions additionalOptions = additionalOptionsAccessor.Value;

            options.ResourceOwnerPasswordAppId = additionalOptions.ResourceOwnerPasswordAppId;
            options.ResourceOwnerPasswordAppSecret = additionalOptions.ResourceOwnerPasswordAppSecret;
        }
    }
}

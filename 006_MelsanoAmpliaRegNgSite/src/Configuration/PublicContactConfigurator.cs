/*
 * Fills in a public contact email after options are configured, when no other contact details were
 * set.
 */
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class PublicContactConfigurator : IPostConfigureOptions<PublicContactConfig>
{
    private readonly IOptions<GeneralConfig> generalConfig;

    public PublicContactConfigurator(IOptions<GeneralConfig> generalConfig) =>
        this.generalConfig = generalConfig;

    /// <summary>
    /// The name argument is ignored, so the fallback applies to every named instance.
    /// </summary>
    public void PostConfigure(string name, PublicContactConfig options)
    {
        // If no contact information is provided, use the SupportEmailAddress as fallback
        if (string.IsNullOrEmpty(options.Email) &&
            string.IsNullOrEmpty(options.WhatsappPhone) &&
            string.IsNullOrEmpty(options.Phone))
        {
            // Applies only when Email, WhatsappPhone and Phone are all empty.
            options.Email = this.generalConfig.Value.SupportEmailAddress;
        }
    }
}

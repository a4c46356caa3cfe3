using Melsano.Signer.Api;
using Melsano.Signer.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The application settings the site sends to its clients (AppConfigurationController), section by section.
/// </summary>
public class SiteConfigurationTests : SignerHostTests
{
    protected override string[] Settings => [
        "--DocumentTypes:Enabled=true", "--DocumentTypes:EnabledOptions=CLOUDHUB, ICP_Brasil_Telrivik",
        "--Contact:Disabled=true", "--AdvancedSearch:AllowIncludeContacts=true", "--AdvancedSearch:AllowIncludeExternalUsers=true",
        "--PaymentGateway:Enabled=true",
    ];

    [Fact]
    public async Task TheSettingsAreSentUnderTheirSections()
    {
        using var scope = host.Services.CreateScope();

        var config = await ActivatorUtilities.CreateInstance<AppConfigurationController>(scope.ServiceProvider).Get();

        Assert.Equal([DocumentTypes.CLOUDHUB, DocumentTypes.ICP_Brasil_Telrivik], config.DocumentTypesConfig.EnabledOptions);
        // Contacts are not offered in the search while the contact feature is off.
        Assert.Equal((true, false, true), (config.ContactConfig.Disabled, config.AdvancedSearchConfig.AllowIncludeContacts, config.AdvancedSearchConfig.AllowIncludeExternalUsers));
        Assert.Equal((true, Melsano.Signer.Api.Settings.PaymentGatewayTypes.Iugu), (config.PaymentGatewayConfig.Enabled, config.PaymentGatewayConfig.Gateway));
        Assert.NotNull(config.IuguConfig);
    }
}

using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Identifiers through the site's controller, on an instance allowing CPF and passports: a user adds a
/// passport of hers (one per type) and finds it among her identifiers. (The default type, CPF, is also
/// written to the sign-in service, which is not here.)
/// </summary>
public class SiteIdentifierTests : SignerHostTests
{
    protected override string[] Settings => ["--IdentifierScope:EnableMultipleIdentifiersPerUser=true", "--IdentifierScope:AllowedIdentifierTypes=Cpf,Passport", "--IdentifierScope:DefaultIdentifierType=Cpf", "--Oidc:CpfClaim=cpf"];

    [Fact]
    public async Task AUserAddsAPassportOnceAndListsIt()
    {
        using (var scope = host.Services.CreateScope())
            await controller<IdentifiersController>(scope).AddIdentifierAsync(new UserIdentifierModel { Type = IdentifierTypes.Passport, Value = "AB123456" });

        using (var scope = host.Services.CreateScope())
        {
            var identifier = Assert.Single(await controller<IdentifiersController>(scope).GetIdentifiersAsync());
            Assert.Equal((IdentifierTypes.Passport, "AB123456"), (identifier.Type, identifier.Value));
            var again = await Assert.ThrowsAnyAsync<Exception>(() => controller<IdentifiersController>(scope).AddIdentifierAsync(new UserIdentifierModel { Type = IdentifierTypes.Passport, Value = "CD654321" }));
            Assert.Contains("IdentifierExistsAlready", again.ToString());
        }
    }
}

/// <summary>
/// An instance whose sign-in CPF claim was never configured takes the CPF as the username (the sign-in user is
/// looked up by it), so it cannot hold several identifiers per user: its identifier scope is refused.
/// </summary>
public class SiteIdentifierScopeTests : SignerHostTests
{
    protected override string[] Settings => ["--IdentifierScope:EnableMultipleIdentifiersPerUser=true"];

    [Fact]
    public void WithNoCpfClaimTheCpfIsTheUsernameSoSeveralIdentifiersPerUserAreRefused()
    {
        using var scope = host.Services.CreateScope();
        var refused = Assert.Throws<InvalidOperationException>(() => scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.Signer.Site.Configuration.IdentifierScopeConfig>>().Value);
        Assert.Contains("CPF as username", refused.Message);
    }
}

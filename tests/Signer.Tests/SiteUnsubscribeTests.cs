using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Unsubscribe through the site's controller: the link of a mail (its protected ticket) blocks its recipient;
/// a tampered ticket blocks nobody and shows the error page.
/// </summary>
public class SiteUnsubscribeTests : SignerHostTests
{
    [Fact]
    public async Task TheMailsLinkBlocksItsRecipientAndATamperedOneNobody()
    {
        using var scope = host.Services.CreateScope();
        var ticket = scope.ServiceProvider.GetRequiredService<UnsubscribeService>().GenerateEncodedTicket("bia@example.com");
        var unsubscribe = controller<UnsubscribeController>(scope);

        Assert.Equal("/unsubscribed?r=true", Assert.IsType<RedirectResult>(await unsubscribe.Unsubscribe(ticket)).Url);
        Assert.Equal("/unsubscribed?r=false", Assert.IsType<RedirectResult>(await unsubscribe.Unsubscribe(ticket[..^4] + "AAAA")).Url);
        var blocked = scope.ServiceProvider.GetRequiredService<BlockedRecipientService>();
        Assert.True(await blocked.CheckBlockedAsync("bia@example.com"));
        Assert.False(await blocked.CheckBlockedAsync("caio@example.com"));
    }
}

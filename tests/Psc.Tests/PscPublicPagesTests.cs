using System.Text;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Psc.Tests;

/// <summary>
/// What the site answers without sign-in: its privacy policy (a customizable asset the operator puts
/// in the blob storage's assets folder) and the check of a URI.
/// </summary>
public sealed class PscPublicPagesTests : PscHostTests
{
    [Fact]
    public async Task PrivacyPolicyIsServedFromTheAssetsAndUrisAreChecked()
    {
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.BlobStorage>().PutAsync(BlobStorageFolders.Assets, "privacy-policy.html", "<p>Privacy</p>"u8.ToArray());

        var page = Assert.IsType<FileContentResult>(await controller<FilesController>(scope).GetPrivacyPolicy());

        Assert.Equal(("text/html", "<p>Privacy</p>"), (page.ContentType, Encoding.UTF8.GetString(page.FileContents)));
        var validator = ActivatorUtilities.CreateInstance<ValidatorController>(scope.ServiceProvider);
        Assert.Equal((true, false), (validator.ValidateUri("https://psc.example.com/cb"), validator.ValidateUri("psc.example.com/cb")));
    }
}

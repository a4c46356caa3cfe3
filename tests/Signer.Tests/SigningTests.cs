/*
 * Checks which clickwrap term ClickwrapConsentService resolves for an electronic-signature
 * document against a freshly migrated database. It resolves none while that signature type is off
 * or no terms version exists, and otherwise the newest version.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Signing jobs and the rules they rest on.
/// </summary>
public class SigningTests
{
    [Fact]
    public async Task ClickwrapTermIsTheCurrentTermsOfUseVersionOnlyOnThePathsAskingConsentForTheDocumentsSignatureType()
    {
        // EnsureDeleted then Migrate rebuild the named database, so terms versions from earlier
        // runs cannot change the result.
        using var db = SiteDatabaseTests.NewContext("signercycle_clickwrap");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var config = new ClickwrapConsentConfig { EnabledForCertificateSignature = true };
        var service = new ClickwrapConsentService(Options.Create(config), new TermsOfUseRepository(db, null), null, null);
        var electronic = new Document { SignatureType = SignatureTypes.ElectronicSignature };

        Assert.Null(await service.ResolveTermAsync(electronic, null, true));
        config.EnabledForElectronicSignature = true;
        // The electronic path is now enabled, but the result stays null because the table holds no
        // terms version yet.
        Assert.Null(await service.ResolveTermAsync(electronic, null, true));

        db.TermsOfUseVersions.Add(new TermsOfUseVersion { StorageId = "terms-1", CreationDate = DateTimeOffset.Now });
        db.TermsOfUseVersions.Add(new TermsOfUseVersion { StorageId = "terms-2", CreationDate = DateTimeOffset.Now });
        db.SaveChanges();
        var term = await service.ResolveTermAsync(electronic, null, true);

        // Version is the highest TermsOfUseVersion Id as text, so of the two rows added the later
        // one wins.
        Assert.Equal(db.TermsOfUseVersions.Max(t => t.Id).ToString(), term.Version);
        Assert.True(term.RequiredForElectronicSignature);
        // The certificate flag stays false although EnabledForCertificateSignature is set, because
        // the term follows the document's electronic signature type.
        Assert.False(term.RequiredForCertificateSignature);
    }
}

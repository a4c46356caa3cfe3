using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Archival extension of a signed PDF: with transaction limiting on, a subscription past its
/// inspection limit (the site's default here) is refused before any work; one whose own limit is
/// unlimited goes on to the PKI SDK, which refuses without its licence.
/// </summary>
public class ArchivalExtensionJobTests : TelreToHostTests
{
    protected override string[] Settings => ["--TransactionLimiting:Enabled=true", "--TransactionLimiting:TransactionLimits:OperationInspection=0"];

    [Fact]
    public async Task Extension_is_refused_at_the_inspection_limit_and_otherwise_stops_at_the_pki_sdk_licence()
    {
        var request = new Melsano.TelreTo.Api.Signature.ExtendArchivalSignatureRequest { File = new FileReferenceModel { Content = "%PDF-1.4"u8.ToArray(), Name = "signed.pdf", MimeType = "application/pdf" } };
        using (var scope = host.Services.CreateScope())
        {
            var limited = await Assert.ThrowsAsync<ApiException>(() => controller<SignatureController>(scope).ExtendArchivalSignature(request));
            Assert.Equal(ErrorCodesV2.TransactionLimitReached, limited.ErrorCode);
        }

        subscription = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Unlimited", TransactionLimits = new() { [TransactionTypesV2.OperationInspection] = Constants.UnlimitedTransactionLimit } });
        using (var scope = host.Services.CreateScope())
        {
            var refusal = await Record.ExceptionAsync(() => controller<SignatureController>(scope).ExtendArchivalSignature(request));
            Assert.IsType<Melsano.Pki.LicenseException>(refusal is TypeInitializationException t ? t.InnerException : refusal);
        }
    }
}

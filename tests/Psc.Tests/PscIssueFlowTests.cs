/*
 * Walks one issue through IssuesController in-process, with Amplia and Grant ID faked and each
 * Amplia call logged in order so the test can index it by step. The start and the agreement
 * download run without a signed-in user, while key generation and completion run as the stored
 * user. Each step passes on the issue session returned by the start. Completion reaches Amplia and
 * then fails with the PKI licence exception. The test checks that no certificate was stored and
 * that the issue session can still be read.
 */
using System.Text.RegularExpressions;
using Grant.Id.Client;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.CertificateIssue;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Psc.Tests;

/// <summary>
/// Issuing a cloud certificate (api/issues: start, key generation, agreement, completion) behind
/// the licence check, Amplia faked. Completion records the issued certificate, whose decoding is a
/// PKI SDK operation: without a licence it stops there and the issue session is kept.
/// </summary>
public sealed class PscIssueFlowTests : PscHostTests
{
    private readonly List<(string method, object?[] args)> amplia = new();
    private readonly User maria = new() { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" };

    protected override void ConfigureOutsideServices(IServiceCollection services)
    {
        // Every Grant ID call returns a user whose Id equals the stored user's subject, and the
        // start reports that subject back.
        services.AddSingleton(Fake<IGrantIdUserService>.Create((m, a) => Task.FromResult(new Grant.Id.Api.Models.UserModel { Id = "sub-maria" })));
        services.AddScoped(_ => Fake<IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            amplia.Add((m.Name, a));
            // Methods other than the three issue steps throw, so the log holds exactly the calls
            // the controller made.
            return m.Name switch
            {
                nameof(IAmpliaCertificateManagementService.StartIssueAsync) => Task.FromResult(AmpliaAnswer.Of<StartIssueResult>(new StartIssueManagedCertificateResponse
                {
                    Success = true, CertificateType = "A3", SubjectIdentifier = "52998224725", SubjectDisplayName = "Maria", SubjectEmailAddress = "maria@example.com",
                    Metadata = new(), PinPolicy = new(), PukPolicy = new(),
                }, new ManagedCertificateIssueSession { State = "started" })),
                nameof(IAmpliaCertificateManagementService.GenerateKey2Async) => Task.FromResult(AmpliaAnswer.Of<GenerateKeyResult2>(new GenerateManagedCertificateKeyResponse2
                {
                    GeneratedOtpClient = new GeneratedOtpClient { Id = Guid.NewGuid(), SeedBase32 = "SEED", DigestAlgorithm = DigestAlgorithms.SHA256 },
                    Agreement = new DocumentContentAndType { Content = "agreement"u8.ToArray(), ContentType = "application/pdf" }, GeneratedPuk = "PUK",
                })),
                nameof(IAmpliaCertificateManagementService.CompleteIssue2Async) => Task.FromResult(AmpliaAnswer.Of<CompleteIssueResult>(
                    AmpliaAnswer.Of<ManagedCertificate>(new ManagedCertificateModel { Id = Guid.NewGuid(), CertificateContent = new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 } }), null)),
                _ => throw new InvalidOperationException(m.Name),
            };
        }));
    }

    private async Task<T> call<T>(Func<IssuesController, Task<T>> action, bool signedIn = true)
    {
        using var scope = host.Services.CreateScope();
        // When signedIn is false, the controller is built without a user, for the steps that
        // anonymous callers make.
        return await action(signedIn ? await controller<IssuesController>(scope, maria) : controller<IssuesController>(scope));
    }

    [Fact]
    public async Task IssueStartsGeneratesTheKeyServesTheAgreementAndStopsAtTheLicenceOnCompletion()
    {
        // Stores the user that the signed-in steps act as.
        await addAsync(maria);
        var started = await call(i => i.StartIssue(new StartCertificateIssueData { OrderNumber = "0012345", IssueSecret = "s1" }), signedIn: false);
        Assert.Equal(("0012345", "Maria", "sub-maria"), (started.IssueDetails.OrderNumber, started.IssueDetails.SubjectDisplayName, started.Subject));
        // The start passes on the order number and issue secret, with null as its third argument.
        Assert.Equal(new object?[] { "0012345", "s1", null }, amplia[0].args);

        var key = await call(i => i.GenerateKey(new GenerateCertificateKeyData { CertificateIssueSession = started.CertificateIssueSession, Pin = "1234" }));
        Assert.Equal(("PUK", "SEED", "application/pdf"), (key.GeneratedPuk, key.OtpClient.Seed, key.Agreement.ContentType));
        // Key generation hands Amplia the session state that the start returned.
        Assert.Equal("started", ((ManagedCertificateIssueSession)amplia[1].args[0]!).State);

        // The agreement URL holds a 36-character GUID after to-sign-agreements/, and the download
        // route takes that GUID as its id.
        var blob = Guid.Parse(Regex.Match(key.Agreement.Url, "to-sign-agreements/([0-9a-f-]{36})").Groups[1].Value);
        var agreement = Assert.IsType<FileContentResult>(await call(i => i.GetToSignAgreement(blob, key.Agreement.ContentType), signedIn: false));
        Assert.Equal("agreement"u8.ToArray(), agreement.FileContents);

        var complete = new CompleteCertificateIssueData { CertificateIssueSession = started.CertificateIssueSession, OtpClientId = Guid.NewGuid(), Otp = "123456", Pin = "1234" };
        // Completion with a new OTP client id fails on the licence after Amplia has answered.
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => call(i => i.CompleteIssue(complete)));
        // Amplia received the PIN as the fourth argument of the completion, the third logged call.
        Assert.Equal("1234", ((PinOrPuk)amplia[2].args[3]!).Pin);
        using var scope = host.Services.CreateScope();
        Assert.Empty(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Certificates.ToListAsync());
        // Because completion stopped, the issue session is still there to retry with.
        Assert.NotNull(await scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.CertificateIssueSessionService>().GetAsync(started.CertificateIssueSession));
    }
}

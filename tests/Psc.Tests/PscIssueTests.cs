/*
 * Calls IssueService directly, built with only the exception builder, a logger and an Amplia fake
 * whose answer each test supplies, so only paths that use those three can run. The tests check how
 * a failed start and an Amplia error are turned into this API's error codes.
 */
using System.Reflection;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Error;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;

namespace Psc.Tests;

/// <summary>
/// Certificate issuance (031 IssueService) runs through Amplia's managed-certificate service and turns
/// Amplia's answers into this API's errors.
/// </summary>
public class PscIssueTests
{
    private static IssueService issueService(Func<MethodInfo, object?[], object?> amplia)
    {
        var sp = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
        var exception = new ExceptionBuilder(sp.GetRequiredService<IStringLocalizer<ErrorModelResource>>());
        // All other dependencies are passed as null.
        return new IssueService(null!, exception, null!, null!, null!, null!, Fake<IAmpliaCertificateManagementService>.Create(amplia), NullLogger<IssueService>.Instance);
    }

    // Amplia's client builds start results from Amplia's response (internal constructor).
    private static StartIssueResult startResult(StartIssueManagedCertificateResponse response)
        => (StartIssueResult)Activator.CreateInstance(typeof(StartIssueResult), BindingFlags.NonPublic | BindingFlags.Instance, null, new object?[] { response, null }, null)!;

    /// <summary>
    /// An unlocked order gives InvalidIssueSecret. A locked order gives LockedIssueSecret when an
    /// unlock time such as 60000 is known, and LockedIssueSecretIndefinitely when that time is
    /// null.
    /// </summary>
    [Theory]
    [InlineData(false, null, ErrorCodes.InvalidIssueSecret)]
    [InlineData(true, 60000L, ErrorCodes.LockedIssueSecret)]
    [InlineData(true, null, ErrorCodes.LockedIssueSecretIndefinitely)]
    public async Task WrongIssueSecretTellsWhetherTheOrderIsLocked(bool locked, long? unlocksIn, ErrorCodes expected)
    {
        // The fake ignores the method and arguments and answers every call with this failed start.
        var service = issueService((m, a) => Task.FromResult(startResult(new StartIssueManagedCertificateResponse
        {
            Success = false, Failure = StartIssueManagedCertificateFailures.WrongSecret, IsOrderLocked = locked, OrderUnlocksIn = unlocksIn,
        })));
        var ex = await Assert.ThrowsAsync<ApiException>(() => service.StartIssueAsync("ORD-1", "wrong"));
        Assert.Equal(expected, ex.ErrorCode);
    }

    [Fact]
    public async Task KeyGenerationOnAnOtpClientInUseIsRefused()
    {
        var service = issueService((m, a) => throw new AmpliaException(HttpMethod.Post, new Uri("http://127.0.0.1/api/"),
            new Melsano.Amplia.Api.ErrorModel { CodeStr = nameof(Melsano.Amplia.Api.ErrorCodes.GeneratedKeyAlreadyExists) }));
        // A null session is enough here, because the expected error comes from the fake's
        // exception: Amplia's GeneratedKeyAlreadyExists becomes OtpClientAlreadyInUse.
        var ex = await Assert.ThrowsAsync<ApiException>(() => service.TryGenerateKeyAsync(null!, "1234"));
        Assert.Equal(ErrorCodes.OtpClientAlreadyInUse, ex.ErrorCode);
    }
}

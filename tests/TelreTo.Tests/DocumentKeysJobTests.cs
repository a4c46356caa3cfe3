using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.DocumentKeys;
using Microsoft.EntityFrameworkCore;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Document keys: allocated with provisional metadata, then found by key; each lookup of a key
/// still awaiting its document is registered as a transaction of the key's subscription, listed
/// by the transactions API.
/// </summary>
public class DocumentKeysJobTests : TelreToHostTests
{
    [Fact]
    public async Task Allocated_key_is_found_with_its_provisional_metadata()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<DocumentKeysController>(scope);
        var metadata = new Dictionary<string, List<string>> { ["contract"] = ["42"] };

        var key = await keys.AllocateKey(new AllocateDocumentKeyRequest { ProvisionalMetadata = metadata });
        var found = await keys.Find(key.Key);

        Assert.True(found.Found);
        Assert.False(found.HasDocument);
        Assert.Equal(["42"], found.ProvisionalMetadata["contract"]);
        Assert.False((await keys.Find("ZZZZZZZZZZZZZZ")).Found);
        var transactions = controller<Melsano.TelreTo.Site.TransactionController>(scope);
        var listed = Assert.Single((await transactions.List(new() { Limit = 10 })).Items);
        Assert.Equal(TransactionTypesV2.PendingDocumentLookup, listed.Type);
        Assert.Equal(subscription.Id, listed.SubscriptionId);
        Assert.Empty((await transactions.List(new() { Limit = 10, Type = TransactionTypesV2.EmitServerSignature })).Items);
    }
}

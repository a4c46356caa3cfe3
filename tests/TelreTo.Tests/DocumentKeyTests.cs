using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Microsoft.Extensions.Options;
using Xunit;

namespace TelreTo.Tests;

// Document keys: a document's key is made by the generator of its subscription's key type (or the
// site default); a key typed by a user is normalized to that type's format before it is looked up.
public class DocumentKeyTests
{
    [Fact]
    public void Alpha_code_key_is_grouped_and_read_back_from_user_input()
    {
        var provider = new DocumentKeyGeneratorProvider(Options.Create(new AppGeneralConfig()));
        var generator = provider.GetGenerator(new Subscription { DocumentKeyType = DocumentKeyTypes.AlphaCode12In4Groups });

        var key = generator.Generate();
        var shown = generator.Format(key);

        Assert.Matches("^[A-Z2-7]{3}-[A-Z2-7]{3}-[A-Z2-7]{3}-[A-Z2-7]{3}$", shown);
        Assert.True(generator.TryParse(" " + shown.ToLowerInvariant() + " ", out var parsed));
        Assert.Equal(key, parsed);
        Assert.Null(generator.GetDocumentId(key));
    }

    [Fact]
    public void Key_outside_the_alphabet_or_length_is_refused()
    {
        var generator = DocumentKeyGeneratorProvider.GetGenerator(DocumentKeyTypes.AlphaCode12);

        Assert.False(generator.TryParse("ABCDEFGHJK1M", out _));
        Assert.False(generator.TryParse("ABCDEFGHJKLMN", out _));
    }

    [Fact]
    public void Subscription_without_a_type_gets_the_site_default_which_carries_the_document_id()
    {
        var provider = new DocumentKeyGeneratorProvider(Options.Create(new AppGeneralConfig()));
        var id = Guid.NewGuid();

        var generator = provider.GetGenerator(new Subscription());

        Assert.Equal(id, generator.GetDocumentId(generator.Generate(id)));
    }
}

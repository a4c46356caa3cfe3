/*
 * Resolves an IDocumentGenerator from the dependency injection container by enum value. The
 * default choice comes from the DocumentGenerator setting in AppGeneralConfig.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services.Documents;

public class DocumentGeneratorProvider
{
    private readonly IServiceProvider serviceProvider;

    public DocumentGeneratorProvider(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Reads the options on every call, so the default follows whatever value IOptions holds at
    /// that moment.
    /// </summary>
    public IDocumentGenerator GetDefaultDocumentGenerator()
    {
        var appGeneralConfig = serviceProvider.GetRequiredService<IOptions<Configuration.AppGeneralConfig>>();

        return GetDocumentGenerator(appGeneralConfig.Value.DocumentGenerator);
    }

    /// <summary>
    /// Each known value is resolved by its concrete class, so that class must be registered under
    /// its own type, otherwise GetRequiredService throws; any other enum value throws
    /// NotSupportedException.
    /// </summary>
    public IDocumentGenerator GetDocumentGenerator(DocumentGenerators generator)
    {
        return generator switch
        {
            DocumentGenerators.Standard => serviceProvider.GetRequiredService<StandardDocumentGenerator>(),
            DocumentGenerators.Daltalin => serviceProvider.GetRequiredService<DaltalinDocumentGenerator>(),
            _ => throw new NotSupportedException($"Unsupported document generator: {generator}")
        };
    }
}

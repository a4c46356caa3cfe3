using Melsano.Abstractions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services.Documents;

/// <summary>
/// The generator chosen by <see cref="DocumentGenerators.Daltalin"/>. Its own agreement layout is not in
/// the tree, so it writes the standard agreement.
/// </summary>
public class DaltalinDocumentGenerator : StandardDocumentGenerator
{
    public DaltalinDocumentGenerator(IStringLocalizer<BaseDocumentGenerator> baseLocalizer,
        IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
        ITimeProvider timeProvider,
        IStringLocalizer<StandardDocumentGenerator> localizer)
        : base(baseLocalizer, appGeneralConfig, timeProvider, localizer)
    {
    }
}

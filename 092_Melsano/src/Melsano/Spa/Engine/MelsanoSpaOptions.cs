using Microsoft.AspNetCore.Mvc.Filters;

namespace Melsano.Spa.Engine;

/// <summary>
/// Options a site sets in code when it adds the engine.
/// </summary>
public class MelsanoSpaOptions
{
    public string? ProductName { get; set; }
    public int SpaDevelopmentServerPort { get; set; }
    public bool CacheRequestAgent { get; set; }
    public bool PublicUploadEnabled { get; set; }
    public bool SkipPkiSdkConfiguration { get; set; }
    public bool FixImplicitAppDiscriminator { get; set; }
    public string? MigrationsHistoryTable { get; set; }
    public string? SchemaName { get; set; }
    public FilterCollection Filters { get; } = new FilterCollection();
}

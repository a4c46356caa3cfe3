namespace Melsano.AmpliaRegNg.Site.Configuration;

/// <summary>
/// Both values are nullable, so they stay null when the configuration section omits them.
/// </summary>
public class AppAmpliaOptions
{
    /// <summary>
    /// API KEY da aplicação do Amplia.
    /// </summary>
    public string? IdnApiKey { get; set; }

    /// <summary>
    /// ID da Api Key da aplicação do Amplia.
    /// </summary>
    public Guid? IdnKeyId { get; set; }

}

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Configuração de timstamps atrelados a organização
/// </summary>
public class TimestamperOrganizationConfig
{
    /// <summary>
    /// Habilitado por padrão ?
    /// </summary>
    public bool EnabledByDefault { get; set; } = true;

    /// <summary>
    /// Defaults to false, so organization-level timestamp settings stay editable unless this is
    /// set.
    /// </summary>
    public bool DisableSettingsByNonInstanceAdmin { get; set; }
}

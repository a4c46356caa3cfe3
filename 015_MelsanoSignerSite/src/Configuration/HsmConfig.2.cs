/*
 * Holds HSM service settings: on/off switches, a display name and image, the service type, and
 * Dinamo Pocket connection credentials.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class HsmConfig
{
    public bool Enabled { get; set; }
    public bool EnableLocalCA { get; set; }
    public string ImageUrl { get; set; }

    public string Name { get; set; }

    public HsmServiceTypes Type { get; set; }

    /// <summary>
    /// Has no initializer, so it stays null unless configured.
    /// </summary>
    public DinamoPocketConfig DinamoPocket { get; set; }
}


public class DinamoPocketConfig
{
    public string Address { get; set; }
    public string MasterUser { get; set; }
    public string MasterPassword { get; set; }
}

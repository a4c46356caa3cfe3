/*
 * Holds the Telrivik enable and homologation switches; both are off by default.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class TelrivikConfig
{
    public bool Enabled { get; set; }
    
    public bool Homologation { get; set; }
}

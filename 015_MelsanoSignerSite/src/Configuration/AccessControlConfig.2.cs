/*
 * Holds two access-control flags, each false unless configuration sets it.
 */
namespace Melsano.Signer.Site.Configuration;

public class AccessControlConfig
{
    public bool IsOpen { get; set; }
    public bool BlockPersonalAccounts { get; set; }
}

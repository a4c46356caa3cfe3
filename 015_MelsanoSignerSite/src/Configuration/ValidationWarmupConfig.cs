/*
 * Holds the certificate strings read from configuration; the list stays null when none are
 * configured.
 */
namespace Melsano.Signer.Site.Configuration;

public class ValidationWarmupConfig
{
    public List<string> Certificates { get; set; }
}

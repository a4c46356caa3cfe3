/*
 * Caps the number of files per envelope; the default is twenty.
 */
namespace Melsano.Signer.Site.Configuration;

public class EnvelopesConfig
{
    public int MaxNumberFiles { get; set; } = 20;
}

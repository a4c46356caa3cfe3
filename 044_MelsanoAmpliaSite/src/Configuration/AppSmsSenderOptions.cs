/*
 * Nullable settings, so a value left out of the configuration stays null.
 */
namespace Melsano.Amplia.Site.Configuration;

public class AppSmsSenderOptions
{
    public int? Priority { get; set; }
    public bool? Enabled { get; set; }
}

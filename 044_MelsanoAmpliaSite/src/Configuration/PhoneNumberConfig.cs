/*
 * Holds two optional phone settings, both null when not configured.
 */
namespace Melsano.Amplia.Site.Configuration;

public class PhoneNumberConfig
{
    public string? TypesConsideredMobile { get; set; }
    public string? ValidationBypassRegex { get; set; }
}

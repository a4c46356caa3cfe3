/*
 * Protocols for obtaining timestamps; Tsp is 0, so an unset value selects it.
 */
namespace Melsano.TelreTo.Site.Configuration;

public enum TimestampingProtocols
{
    Tsp = 0,
    SerproSocket = 1
}

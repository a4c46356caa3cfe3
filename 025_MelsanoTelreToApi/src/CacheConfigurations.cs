/*
 * Cache modes, with Disabled as the zero default and in-memory caching as the other option.
 */
namespace Melsano.TelreTo.Api
{
	public enum CacheConfigurations
	{
		Disabled = 0,
		InMemory = 1,
	}
}

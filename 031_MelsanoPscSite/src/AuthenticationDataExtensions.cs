/*
 * Gives the authentication data's lifetime: LifetimeSeconds as a TimeSpan when set, otherwise
 * Lifetime as stored.
 */
using Melsano.Psc.Api.ManagedCertificates.AuthenticationData;

namespace Melsano.Psc.Site
{
	public static class AuthenticationDataExtensions
	{
		public static TimeSpan? GetLifetime(this AuthenticationData data)
		{
			return data.LifetimeSeconds != null
				? TimeSpan.FromSeconds(data.LifetimeSeconds.Value)
				: data.Lifetime;
		}
	}
}

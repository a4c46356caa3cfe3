/*
 * Treats the Norletra PS bio configuration as usable only when username, password and endpoint are
 * all non-empty.
 */
using Melsano.AmpliaRegNg.Site.Configuration;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public static class NorletraPSBioConfigExtensions
{

	public static bool IsConfigured(this NorletraPSBioConfig config)
	{
		return
			!string.IsNullOrEmpty(config.Username) &&
			!string.IsNullOrEmpty(config.Password) &&
			!string.IsNullOrEmpty(config.Endpoint);
	}

	/// <summary>
	/// Throws ArgumentNullException for a null endpoint and UriFormatException for a malformed or
	/// relative one, so check IsConfigured first.
	/// </summary>
	public static Uri GetEndpointUri(this NorletraPSBioConfig config)
	{
		return new Uri(config.Endpoint);
	}
}

namespace Melsano.Spa.Engine.Configuration
{
	/// <summary>Controls what kinds of services the SPA responds to HTTP vs. HTTPS requests.</summary>
	public enum HttpsModes
	{
		/// <summary>Both HTTP and HTTPS are allowed, fully functioning.</summary>
		Optional = 1,

		/// <summary>HTTPS is allowed but only /api uris and blob storage is accessible. All other uris are redirected to HTTP.</summary>
		RedirectPages,

		/// <summary>Only HTTPS is allowed, fully functioning.</summary>
		Strict,
	}
}

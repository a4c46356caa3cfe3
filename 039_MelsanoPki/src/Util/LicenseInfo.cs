using System;

namespace Melsano.Pki.Util
{
	/// <summary>
	/// Read-only copy of a license's Id, licensee and expiration, taken at construction. Expiration
	/// is nullable and passed through as given.
	/// </summary>
	public class LicenseInfo
	{
		/// <summary>
		/// The license Id.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// The licensee.
		/// </summary>
		public string Licensee { get; private set; }

		/// <summary>
		/// The licence expiration.
		/// </summary>
		public DateTimeOffset? Expiration { get; private set; }
		
		internal LicenseInfo(Licensing.License license) {
			Licensee = license.Licensee;
			Expiration = license.Expiration;
			Id = license.Id;
		}
	}
}

using System;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Stores
{
	/// <summary>
	/// What a validation takes beside the signature: the reference date and the stores to look up
	/// certificates, CRLs and OCSP responses in.
	/// </summary>
	public class ValidationContext
	{
		public DateTimeOffset DateReference { get; set; }

		public ICertificateStore CertificateStore { get; set; }

		public ICrlStore CrlStore { get; set; }

		internal IOcspStore OcspStore { get; set; }

		/// <summary>
		/// A context whose stores are the given DSS.
		/// </summary>
		public static ValidationContext Create(Dss dss, DateTimeOffset dateReference)
		{
			var context = new ValidationContext { DateReference = dateReference };
			if (dss != null) {
				context.CertificateStore = dss;
				context.CrlStore = dss;
				context.OcspStore = dss.GetOcspStore();
			}
			return context;
		}
	}
}

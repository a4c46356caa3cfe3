/*
 * Shapes sub-CA certificate data for the client app. The model reports a stored certificate, and
 * the request carries an uploaded certificate file.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.SubCA
{
	public class SubCAModel
	{

		public Guid Id { get; set; }
		public string SubjectDN { get; set; }
		/// <summary>
		/// Nullable, so a record need not belong to a subscription.
		/// </summary>
		public Guid? SubscriptionId { get; set; }
		public DateTimeOffset ValidityStart { get; set; }
		public string DownloadLink { get; set; }

	}

	public class SubCARequest
	{
		public UploadModel CertFile { get; set; }
	}
}

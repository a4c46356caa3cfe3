/*
 * Settings for the PDF service client; TimeoutSeconds is a numeric view of Timeout, e.g. 30 gives
 * a 30-second TimeSpan and null clears it.
 */
using System;

namespace Melsano.PdfService.Client
{
	public class PdfServiceOptions
	{
		public string Endpoint { get; set; }

		public string ApiKey { get; set; }

		public TimeSpan? Timeout { get; set; }

		public double? TimeoutSeconds
		{
			get => this.Timeout?.TotalSeconds;
			set => this.Timeout = value.HasValue ? TimeSpan.FromSeconds(value.Value) : default(TimeSpan?);
		}
	}
}

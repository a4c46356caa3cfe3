/*
 * One name and value pair for a signature details card; both are localized texts marked [Required]
 * for data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class PendingSignatureDetailsCardField
	{
		[Required]
		public LocalizableResource? FieldName { get; set; }

		[Required]
		public LocalizableResource? FieldValue { get; set; }
	}
}

using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	/// <summary>
	/// Describes a signature for the mobile app to present. Name, Description, IntroductionText and
	/// SuccessMessage are required.
	/// </summary>
	public class PendingSignatureRequestData
	{
		/// <summary>
		/// Signature request name.
		/// </summary>
		[Required]
		public LocalizableResource? Name { get; set; }

		/// <summary>
		/// Signature request description.
		/// </summary>
		[Required]
		public LocalizableResource? Description { get; set; }

		/// <summary>
		/// Expiration date and time of signature request.
		/// </summary>
		public DateTimeOffset? ExpirationDate { get; set; }

		/// <summary>
		/// Text to be presented on start of signature ceremony.
		/// </summary>
		[Required]
		public LocalizableResource? IntroductionText { get; set; }

		/// <summary>
		/// Success message to be presented when signature has been completed.
		/// </summary>
		[Required]
		public LocalizableResource? SuccessMessage { get; set; }

		/// <summary>
		/// Details to be presented in a card during signature ceremony.
		/// </summary>
		public List<PendingSignatureDetailsCardField>? DetailsCard { get; set; }

		/// <summary>
		/// Hash of byte array to be signed.
		/// </summary>
		public byte[]? HashToBeSigned { get; set; }

		/// <summary>
		/// Document to be presented during signature ceremony.
		/// </summary>
		public PendingSignatureDocument? Document { get; set; }
	}
}

using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	/// <summary>
	/// Default is required and acts as the fallback text when a language entry is missing.
	/// </summary>
	public class LocalizableResource
	{
		/// <summary>
		/// Default resource.
		/// </summary>
		[Required]
		public string? Default { get; set; }

		/// <summary>
		/// Brazilian Portuguese.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("pt")]
		public string? Portuguese { get; set; }

		/// <summary>
		/// English.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("en")]
		public string? English { get; set; }

		/// <summary>
		/// Spanish.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("es")]
		public string? Spanish { get; set; }
	}
}

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configs of document actions like page mark, printer friendly and signature marks,
	/// applied to all document download paths (document view, link, external API)
	/// </summary>
	public class DocumentDownloadConfig {

		/// <summary>
		/// Gets or sets whether the signature marks are included when downloading signed documents
		/// </summary>
		public bool EnableSignatureMarksDownload { get; set; }

		/// <summary>
		/// Gets or sets whether the signing tags are included when downloading signed documents
		/// </summary>
		public bool EnableSigningTagsDownload { get; set; } = true;

		/// <summary>
		/// Gets or sets whether the printer friendly page is included when downloading signed documents
		/// </summary>
		public bool EnablePrinterFriendlyDownload { get; set; } = true;

		/// <summary>
		/// Gets or sets the section to edit the watermark text on downloaded document of canceled document
		/// </summary>
		public string? CanceledWatermarkText { get; set; } = null;

		/// <summary>
		/// Gets or sets the section to edit the watermark text on downloaded document of expired document
		/// </summary>
		public string? ExpiredWatermarkText { get; set; } = null;

		/// <summary>
		/// Gets or sets the section to edit the watermark text on downloaded document of refused document
		/// </summary>
		public string? RefusedWatermarkText { get; set; } = null;

		/// <summary>
		/// Gets or sets whether the refused document can be downloaded
		/// </summary>
		public bool EnableRefusedDocumentDownload { get; set; }

	}

	/// <summary>
	/// Falls back to the equivalent AppGeneralConfig settings for the document download settings not explicitly set
	/// </summary>
	public class DocumentDownloadConfigConfigurator : IConfigureOptions<DocumentDownloadConfig> {
		private readonly IConfiguration configuration;
		private readonly AppGeneralConfig appGeneralConfig;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentDownloadConfigConfigurator"/> class.
		/// </summary>
		/// <param name="appGeneralConfig">The general application configuration.</param>
		/// <param name="configuration">The application configuration used to detect explicitly set keys.</param>
		public DocumentDownloadConfigConfigurator(
			IOptions<AppGeneralConfig> appGeneralConfig,
			IConfiguration configuration) {
			this.configuration = configuration;
			// The general config is read once here, and every Configure call uses this snapshot.
			this.appGeneralConfig = appGeneralConfig.Value;
		}

		/// <summary>
        /// When a document download setting is not explicitly set in the configuration file,
        /// fills it with the value of the equivalent general app config
		/// </summary>
		public void Configure(DocumentDownloadConfig options) {
			// Presence is checked on the raw DocumentDownload section rather than on the bound
			// value. That way a key explicitly set to false still wins over the AppGeneralConfig
			// fallback.
			IConfigurationSection documentDownloadSection = configuration.GetSection("DocumentDownload");
			bool IsSet(string key) => documentDownloadSection.GetSection(key).Exists();

			// Only these five settings fall back. RefusedWatermarkText and
			// EnableRefusedDocumentDownload keep their own values.
			if (!IsSet(nameof(options.EnableSignatureMarksDownload))) {
				options.EnableSignatureMarksDownload = appGeneralConfig.EnableSignatureMarksDownload;
			}

			// The class default of true is replaced whenever the key is absent, so it survives
			// only if AppGeneralConfig also holds true.
			if (!IsSet(nameof(options.EnableSigningTagsDownload))) {
				options.EnableSigningTagsDownload = appGeneralConfig.EnableSigningTagsDownload;
			}

			if (!IsSet(nameof(options.EnablePrinterFriendlyDownload))) {
				options.EnablePrinterFriendlyDownload = appGeneralConfig.EnablePrinterFriendlyDownload;
			}

			// Example: with no CanceledWatermarkText key under DocumentDownload, the value becomes
			// AppGeneralConfig.CanceledDocumentWatermarkText, even when that is null.
			if (!IsSet(nameof(options.CanceledWatermarkText))) {
				options.CanceledWatermarkText = appGeneralConfig.CanceledDocumentWatermarkText;
			}

			if (!IsSet(nameof(options.ExpiredWatermarkText))) {
				options.ExpiredWatermarkText = appGeneralConfig.ExpiredDocumentWatermarkText;
			}
		}
	}

}

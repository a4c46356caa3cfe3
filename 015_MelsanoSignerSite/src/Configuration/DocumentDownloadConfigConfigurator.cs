/*
 * Fills DocumentDownloadConfig options from AppGeneralConfig for each key absent from the
 * DocumentDownload configuration section, so values in the section take precedence and the general
 * settings serve as fallback. Only the signature marks, signing tags, printer friendly and the
 * canceled and expired watermark options are handled here.
 */
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration
{
    public class DocumentDownloadConfigConfigurator : IConfigureOptions<DocumentDownloadConfig>
    {
        private IConfiguration configuration;
        private readonly AppGeneralConfig appGeneralConfig;

        public DocumentDownloadConfigConfigurator(IOptions<AppGeneralConfig> appGeneralConfig, IConfiguration configuration)
        {
            this.configuration = configuration;
            // AppGeneralConfig is read once, when this configurator is constructed.
            this.appGeneralConfig = appGeneralConfig.Value;
        }

        public void Configure(DocumentDownloadConfig options)
        {
            var documentDownloadSection = configuration.GetSection("DocumentDownload");

            // Checks whether the key exists, not its value, so an explicit false in the section is
            // kept even when the general setting is true.
            bool IsSet(string key) => documentDownloadSection.GetSection(key).Exists();

            if (!IsSet(nameof(options.EnableSignatureMarksDownload)))
            {
                options.EnableSignatureMarksDownload = appGeneralConfig.EnableSignatureMarksDownload;
            }

            if (!IsSet(nameof(options.EnableSigningTagsDownload)))
            {
                options.EnableSigningTagsDownload = appGeneralConfig.EnableSigningTagsDownload;
            }

            if (!IsSet(nameof(options.EnablePrinterFriendlyDownload)))
            {
                options.EnablePrinterFriendlyDownload = appGeneralConfig.EnablePrinterFriendlyDownload;
            }

            if (!IsSet(nameof(options.CanceledWatermarkText)))
            {
                options.CanceledWatermarkText = appGeneralConfig.CanceledDocumentWatermarkText;
            }

            if (!IsSet(nameof(options.ExpiredWatermarkText)))
            {
                options.ExpiredWatermarkText = appGeneralConfig.ExpiredDocumentWatermarkText;
            }
        }
    }

}

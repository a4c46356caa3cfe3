namespace Melsano.Signer.Site.Configuration
{
    /// <summary>
    /// Configuration options to control document download behavior based on its current flow status.
    /// Some flow steps can enable printer friendly and signature marks downloads, while others do not.
    /// This configuration allows you to fine-tune the download capabilities at different stages of flow execution.
    /// </summary>
    public class DocumentDownloadConfig
    {
        /// <summary>
        /// Indicates whether the printer friendly version of the document download is enabled.
        /// </summary>
        public bool EnablePrinterFriendlyDownload { get; set; } = true;

        /// <summary>
        /// Indicates whether the signature marks version of the document download is enabled.
        /// </summary>
        public bool EnableSignatureMarksDownload { get; set; } = false;

        /// <summary>
        /// Indicates whether the signing tags version of the document download is enabled.
        /// </summary>
        public bool EnableSigningTagsDownload { get; set; } = true;

        /// <summary>
        /// Indicates whether the refused document can be downloaded.
        /// </summary>
        public bool EnableRefusedDocumentDownload { get; set; } = false;

        /// <summary>
        /// Text used as watermark in canceled document when is downloaded.
        /// </summary>
        public string CanceledWatermarkText { get; set; }

        /// <summary>
        /// Text used as watermark in expired document when is downloaded.
        /// </summary>
        public string ExpiredWatermarkText { get; set; }

        /// <summary>
        ///  Text used as watermark in refused document when downloaded.
        /// </summary>
        public string RefusedWatermarkText { get; set; }
    }
}

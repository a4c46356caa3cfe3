namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Public-area download switches, all false when unset. The first three share their names with
/// flags in AppGeneralConfigModel. Both copies travel inside AppConfigurationModel as separate
/// values, so setting one leaves the other unchanged.
/// </summary>
public class DocumentDownloadConfigModel
{
    /// <summary>
    /// Enable/disable document downloading with signature marks in public area.
    /// <para></para>
    /// The public area is the area even accessed without authentication (but with ticket).
    /// </summary>
    public bool EnableSignatureMarksDownload { get; set; }
    /// <summary>
    /// Enable/disable document downloading with signature tags (metadatas inserted into the pdf) in public area.
    /// <para></para>
    /// The public area is the area even accessed without authentication (but with ticket).
    /// </summary>
    public bool EnableSigningTagsDownload { get; set; }
    /// <summary>
    /// Enable/disable document printer friendly downloading in public area.
    /// <para></para>
    /// The public area is the area even accessed without authentication (but with ticket).
    /// </summary>
    public bool EnablePrinterFriendlyDownload { get; set; }

    /// <summary>
    /// Enable/disable the refused document downloading in public area, when it's a personal account.
    /// <para></para>
    /// The public area is the area even accessed without authentication (but with ticket).
    /// </summary>
    public bool EnableRefusedDocumentDownload { get; set; }
}

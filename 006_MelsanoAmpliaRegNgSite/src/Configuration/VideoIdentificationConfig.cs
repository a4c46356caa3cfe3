namespace Melsano.AmpliaRegNg.Site.Configuration;

/// <summary>
/// Both flags default to false unless configured.
/// </summary>
public class VideoIdentificationConfig
{
    /// <summary>
    /// Enables the Video Identification.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Allows e-LinkReader skips on barcode collection.
    /// </summary>
    public bool AllowIdCaptureValidationSkips { get; set; }
}

using Melsano.Scanner.Api;
using System;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Application configuration for Digitalizador Melsano integration.
/// </summary>
public class AppScannerConfig
{
    /// <summary>
    /// Subscription ID for Digitalizador Melsano API access.
    /// If not set, uses default.
    /// </summary>
    public Guid? SubscriptionId { get; set; }

    /// <summary>
    /// Indicates whether to include the metadata input.
    /// The metadata input allows the user to put some extra information,
    /// like the company name and document owner, in the scanner UI.
    /// </summary>
    public bool MetadataInputEnabled { get; set; } = true;

    /// <summary>
    /// Extra metadata fields to be included in the scanner.
    /// </summary>
    public MetadataPresets MetadataPresets { get; set; }

    /// <summary>
    /// Input types for scanning.
    /// </summary>
    public InputTypes InputType { get; set; }
}

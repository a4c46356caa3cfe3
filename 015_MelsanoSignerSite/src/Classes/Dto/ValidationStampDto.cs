using Melsano.Signer.Site.Classes.Json;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// An organization's own validation stamp: its stored settings (stamp box and logo placement) and, when it shows one,
/// its logo. Organizations without their own settings stamp with the site's (ValidationStampConfig).
/// </summary>
public class ValidationStampDto
{
    public ValidationStampSettingsJson Settings { get; set; }

    public byte[] Logo { get; set; }

    public string LogoMimeType { get; set; }
}

using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// When a notification must create evidence of content viewing this enum defines how it is created.
/// </summary>
public enum NotificationEvidenceTypes {
    /// <summary>
    /// A pixel is added to the content body to create the evidence.
    /// </summary>
    [Code("PIX")]
	Pixel,
    /// <summary>
    /// Some image is added to the content body to create the evidence.
    /// </summary>
    [Code("IMG")]
	Image,
    /// <summary>
    /// A website type of evidence is created.
    /// </summary>
    [Code("LNK")]
    Link,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("ERP")]
    EmailReadPixel,
    [Melsano.DataAnnotations.Code("LVI")]
    LinkVisit
}

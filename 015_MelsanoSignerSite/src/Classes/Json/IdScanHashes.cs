/*
 * Holds optional hash bytes for the back, front and face crops of a photo ID scan.
 */
namespace Melsano.Signer.Site.Classes.Json;

public class IdScanHashes
{
	public byte[]? PhotoIDBackCropHash { get; set; }

	public byte[]? PhotoIDFrontCropHash { get; set; }

	public byte[]? PhotoIDFaceCropHash { get; set; }
}

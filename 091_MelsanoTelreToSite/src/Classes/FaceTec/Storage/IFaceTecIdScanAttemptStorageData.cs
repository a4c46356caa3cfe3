/*
 * Stored data of an ID scan attempt: cropped document images and tampering evidence as raw bytes,
 * plus document data as a string.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public interface IFaceTecIdScanAttemptStorageData
    {
        byte[] PhotoIDFrontCrop { get; set; }
        byte[] PhotoIDBackCrop { get; set; }
        byte[] PhotoIDFaceCrop { get; set; }
        byte[] PhotoIDTamperingEvidenceFrontImage { get; set; }
        byte[] PhotoIDTamperingEvidenceBackImage { get; set; }
        string DocumentData { get; set; }
    }
}

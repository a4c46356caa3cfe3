/*
 * Names kinds of sensitive biometric data, such as captured face and document images or session
 * blobs; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes.Bio
{
    public enum BioSensitiveDataTypes
    {
        CapturedFaceImage = 1,
        CapturedDocumentFrontImage = 2,
        CapturedDocumentBackImage = 3,
        CapturedDocumentFaceCropImage = 4,
        CapturedDocumentFile = 5,
        BioSessionDataBlob = 6,
        BioSubjectFaceImage = 7
    }
}

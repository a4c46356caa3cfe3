/*
 * Names where sensitive biometric data came from; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes.Bio
{
    public enum BioSensitiveDataSources
    {
        FaceTecAttempt = 1,
        FortFaceSession = 2,
        BioSessionDataBlob = 3,
        BioSessionResultBlob = 4,
        BioSubjectFaceImage = 5,
        BioSubjectIdentificationDocument = 6
    }
}

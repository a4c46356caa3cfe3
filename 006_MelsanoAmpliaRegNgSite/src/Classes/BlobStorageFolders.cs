/*
 * Enumerates the blob storage folders used by the site. Each member has an explicit number that
 * does not follow declaration order, so reordering members leaves their values unchanged.
 */
namespace Melsano.AmpliaRegNg.Site.Classes;

public enum BlobStorageFolders
{
    Temp = 0,
    Csr = 16,
    Certificates = 2,
    Dossiers = 9,
    Revocations = 4,
    PreValidation = 5,
    HolderFiles = 1,
    FaceImages = 7,
    LivenessTrails = 26,
    DocumentValidations = 3,
    Ocsp = 10,
    Agreements = 11,
    AgreementSignatures = 12,
    SignedValidationAgreements = 6,
    VideoConferences = 13,
    VideoConferenceSubtitles = 14,
    RevocationRequestLetters = 15,
    VideoIdentifications = 32,
    VideoIdentificationReports = 33,
}

/*
 * Lists the blob storage folders, with explicit values 1 through 31 and no zero member, so
 * default(BlobStorageFolders) names no folder.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum BlobStorageFolders
    {
        Uploads = 1,
        AppCerts = 2,
        Assets = 3,
        Certificates = 4,
        DocumentPreviews = 5,
        OriginalFiles = 6,
        MarkedFiles = 7,
        SignedFiles = 8,
        PreparedPdfs = 9,
        TransferDatas = 10,
        SignerModels = 11,
        WebhookSettings = 12,
        WebhookResponses = 13,
        SubscriptionAssets = 14,
        VisualRepresentationImages = 15,
        ReturnFiles = 16,
        TspMessages = 17,
        TimestampProviderResponses = 18,
        DiagnosticCheckStates = 19,
        FaceTecAttempts = 20,
        FaceTecFaceMaps = 21,
        BioSubjectFaces = 22,
        BioIdentificationDocuments = 23,
        BioSessionResults = 24,
        BioEnrollmentBatches = 25,
        FortFaceSessions = 26,
        BioSessionData = 27,
        VideoIdentifications = 28,
        /// <summary>
        /// Obsolete turns any use of FaceTecLiveness3d into a compiler warning, yet the member
        /// stays, so value 29 remains taken and the other numbers keep their meaning.
        /// </summary>
        [System.Obsolete] FaceTecLiveness3d = 29,
        BioEnrollmentBatchReports = 30,
        FaceTecLaunchHistory = 31
    }
}

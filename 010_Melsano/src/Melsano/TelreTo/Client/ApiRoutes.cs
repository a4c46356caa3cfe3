namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Defines constants to store the route of each API controller, so they can easily be changed if needed.
    /// </summary>
    internal static class ApiRoutes
    {
        /// <summary>
        /// Constant for the route to the <see cref="Api.SignatureSessions.SignatureSessionsController"/> controller.
        /// </summary>
        public const string SignatureSessions = "api/signature-sessions";
        /// <summary>
        /// Constant for the route to the <see cref="Api.Documents.DocumentsController"/> controller.
        /// </summary>
        public const string Documents = "api/documents";
        /// <summary>
        /// Constant for the route to the <see cref="Api.Settings.SettingsController"/> controller.
        /// </summary>
        public const string Settings = "api/settings";
        /// <summary>
        /// Constant for the route to the <see cref="Api.FileValidation.FileValidationController"/> controller.
        /// </summary>
        public const string FileValidation = "api/file-validation";
        /// <summary>
        /// Constant for the route to the <see cref="Api.Certificates.CertificatesController"/> controller.
        /// </summary>
        public const string Certificates = "api/certificates";
        /// <summary>
        /// Constant for the route to the <see cref="Api.DocumentKeys.DocumentKeysController"/> controller.
        /// </summary>
        public const string DocumentKeys = "api/document-keys";
        /// <summary>
        /// Constant for the route to the <see cref="Api.Applications.ApplicationsController"/> controller.
        /// </summary>
        public const string Applications = "api/applications";
        /// <summary>
        /// Constant for the route to the <see cref="Api.ApplicationKeys.ApplicationApiKeysController"/> controller.
        /// </summary>
        public const string ApplicationKeys = "api/app-keys";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Signature.SignatureController"/> controller.
        /// </summary>
        public const string Signature = "api/signature";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Authentication.AuthenticationController"/> controller.
        /// </summary>
        public const string Authentication = "api/v2/authentication";

        /// <summary>
        /// Constant for the route to the <see cref="Api.PdfExtensions.PdfController"/> controller.
        /// </summary>
        public const string Pdf = "api/pdf";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Sessions.BioSessionsController"/> controller.
        /// </summary>
        public const string BioSessions = "api/bio/sessions";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Subjects.BioSubjectsController"/> controller.
        /// </summary>
        public const string BioSubjects = "api/bio/subjects";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Enrollments.BioEnrollmentsController"/> controller.
        /// </summary>
        public const string BioEnrollments = "api/bio/enrollments";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Authentications.BioAuthenticationsController"/> controller.
        /// </summary>
        public const string BioAuthentications = "api/bio/authentications";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Identifications.BioIdentificationsController"/> controller.
        /// </summary>
        public const string BioIdentifications = "api/bio/identifications";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.Faces.BioFacesController"/> controller.
        /// </summary>
        public const string BioFaces = "api/bio/faces";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.IdentificationDocuments.BioIdentificationDocumentsController"/> controller.
        /// </summary>
        public const string BioIdentificationDocuments = "api/bio/identification-documents";

        /// <summary>
        /// Constant for the route to the <see cref="Api.Bio.VideoIdentifications.VideoIdentificationsController"/> controller.
        /// </summary>
        public const string VideoIdentifications = "api/bio/video-identifications";
    }
}

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The various Certificate Order Validation steps that can be performed via the PL/NG
    /// </summary>
    public enum OrderValidationSteps
    {
        /// <summary>
        /// Holder information validation step (agent)
        /// </summary>
        HolderInformation = 0,
        /// <summary>
        /// Holder document validation step (agent)
        /// </summary>
        HolderDocuments = 1,
        /// <summary>
        /// Generation of the agreement (system)
        /// </summary>
        Agreement = 2,
        /// <summary>
        /// Verification of the biometry of the holder (holder)
        /// </summary>
        HolderBiometrics = 3,
        /// <summary>
        /// Generation of the dossier (system)
        /// </summary>
        Dossier = 4,
        /// <summary>
        /// Realization of the Video-conference or video identification (agent and system)
        /// </summary>
        VideoConference = 5,
        /// <summary>
        /// Validations reports generation (system)
        /// </summary>
        Validations = 6,
        /// <summary>
        /// Require a SAF to be performed
        /// </summary>
        Saf = 7,
        /// <summary>
        /// Require a pre-validation to be performed by holder
        /// </summary>
        PreValidation = 8,
        // Members the site (006) uses.
        AgreementApprovalAndPaymentProof = 9,
        AgreementSignature = 10,
        BioFacial = 11,
        [global::Melsano.DataAnnotations.Code("HolderBiometrics")] Biometrics = HolderBiometrics,
        Biometry = 12,
        CreateDossier = 13,
        Document = 14,
        DocumentProperties = 15,
        DocumentUpload = AgreementSignature, // the same step under its other name: the agreement acceptance (SubjectAgreementSigned) sets DocumentUpload, the validation signatures check AgreementSignature
        DocumentValidation = 17,
        DocumentValidations = 18,
        Documentoscopy = 19,
        [global::Melsano.DataAnnotations.Code("HolderDocuments")] Documents = HolderDocuments,
        DossierSignature = 20,
        FaceAuthentication = 21,
        FraudDetection = 22,
        HolderContact = HolderEmailValidation, // the same step under its other name: RequiredValidationSteps lists HolderContact when holder e-mail validation is enabled, the holder e-mail validation checks HolderEmailValidation
        HolderData = 24,
        HolderEmailValidation = 25,
        HolderEmailValidationSendingConfirmed = 26,
        HolderPhoto = 27,
        HolderValidated = 28,
        Instruction = 29,
        JitsiMeet = 30,
        Liveness = 31,
        LivenessDone = 32,
        NorletraDocumentAnalysis = 33,
        NorletraPSBio = 34,
        OnAir = 35,
        PBS = 36,
        PreValidationDocumentScan = 37,
        PreValidationPhoto = 38,
        PreValidationPhotoIsValid = 39,
        [global::Melsano.DataAnnotations.Code("Saf")] SafStep = Saf,
        SelfieValidation = 40,
        Sensitive = 41,
        Subject = 42,
        SuspectedValidation = 43,
        TemporaryCertificateActivation = 44,
        TemporaryCertificateIssuance = 45,
        VerifyDocument = 46,
        VideoconferenceEvaluation = 47,
        DuplicateCertificate = 48,
    }
}

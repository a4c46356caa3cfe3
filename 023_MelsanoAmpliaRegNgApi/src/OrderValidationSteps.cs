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
        // Members the site (006) uses. The completed steps are bits of an int (Order.CompletedValidationStepsFlags): values stay 0..30.
        AgreementApprovalAndPaymentProof = 9,
        AgreementSignature = Agreement, // the same step under its other name: the agreement acceptance sets it (DocumentUpload), the validation signatures read AgreementSignature and the agent issuance Agreement
        BioFacial = 11,
        [global::Melsano.DataAnnotations.Code("HolderBiometrics")] Biometrics = HolderBiometrics,
        Biometry = HolderBiometrics, // video conference completion sets it when the type's biometrics step is on, under which RequiredValidationSteps lists Biometrics
        CreateDossier = Dossier, // removed when the order's dossier is cleared
        Document = 14,
        DocumentProperties = 15,
        DocumentUpload = AgreementSignature, // the same step under its other name: the agreement acceptance (SubjectAgreementSigned) sets DocumentUpload, the validation signatures check AgreementSignature
        DocumentValidation = Documentoscopy, // removed with the discarded pre-validation document, whose validations Documentoscopy completes
        DocumentValidations = Documentoscopy, // removed when the document validations are defined again; Documentoscopy is set once they all complete
        Documentoscopy = 19,
        [global::Melsano.DataAnnotations.Code("HolderDocuments")] Documents = HolderDocuments,
        DossierSignature = 20,
        FaceAuthentication = 21,
        FraudDetection = Saf, // RequiredValidationSteps lists it when SAF is enabled; the SAF step sets SafStep
        HolderContact = HolderEmailValidation, // the same step under its other name: RequiredValidationSteps lists HolderContact when holder e-mail validation is enabled, the holder e-mail validation checks HolderEmailValidation (PreValidation)
        HolderData = 24,
        HolderEmailValidation = PreValidation, // the same step under its other name: RequiredValidationSteps lists it (HolderContact) when holder e-mail validation is on, the pre-validation status, the video conference start and the pre-validation completion read and set PreValidation
        HolderEmailValidationSendingConfirmed = 26,
        HolderPhoto = BioFacial, // the holder photo update sets BioFacial; the pre-validation reset drops the photo and removes HolderPhoto
        HolderValidated = HolderDocuments, // set by the agent's holder documents update (HolderDocuments: holder document validation step, agent)
        Instruction = 29,
        JitsiMeet = VideoConference, // the video call step, removed on an issue type change
        Liveness = 30,
        LivenessDone = Liveness, // neither is set; both mean the holder's liveness
        NorletraDocumentAnalysis = NorletraPSBio, // removed on a contact edit just before the PS-Bio reset, which removes NorletraPSBio
        NorletraPSBio = 12,
        OnAir = VideoConference, // the video call step, removed on an issue type change
        PBS = NorletraPSBio, // the PS-Bio step: the PS-Bio enrollment check and the recurrence PS-Bio wait read PBS
        PreValidationDocumentScan = 13,
        PreValidationPhoto = 16,
        PreValidationPhotoIsValid = PreValidationPhoto, // neither is set; both are the pre-validation photo
        [global::Melsano.DataAnnotations.Code("Saf")] SafStep = Saf,
        SelfieValidation = Saf, // the SAF step reads it (isSafPendingBeforeVideoConference) before setting SafStep
        Sensitive = 17,
        Subject = 18,
        SuspectedValidation = Saf, // the suspect mark is set with the SAF step, and a fraud pendency clears both
        TemporaryCertificateActivation = 22,
        TemporaryCertificateIssuance = 23,
        VerifyDocument = 27,
        VideoconferenceEvaluation = 28,
        DuplicateCertificate = NorletraPSBio, // removed with NorletraPSBio when a duplicate's PS-Bio transaction is saved; nothing sets it
    }
}

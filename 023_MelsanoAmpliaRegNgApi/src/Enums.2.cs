using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum BioTypes
    {
        Finger = 1,
        Face = 2
    }

    /// <summary>
    /// The Code strings are the stored or exchanged form, so changing one breaks stored data.
    /// </summary>
    public enum BusinessCategories
    {
        [Code("GOVENT")] GovernmentEntity = 1,
        [Code("BUSENT")] BusinessEntity = 2,
        [Code("NCOENT")] NonCommercialEntity = 3
    }

    public enum CryptoDeviceProviders
    {
        [Code("SafeNet")] SafeNet = 1,
        [Code("SafeSign")] SafeSign = 2,
        [Code("Bit4id")] Bit4id = 3,
        [Code("ePass2003")] EPass2003 = 4,
        [Code("IDGo800")] IDGo800 = 5,
        [Code("LongmaiIDE")] LongmaiCryptoIDE = 6,
        [Code("Oberthur")] Oberthur = 7
    }

    public enum EducationLevels
    {
        [Code("BA")] Basic = 1,
        [Code("SP")] Superior = 2,
        [Code("PG")] Postgraduate = 3,
        [Code("MS")] Master = 4,
        [Code("DR")] Doctorate = 5,
        [Code("SE")] Secondary = 6,
        [Code("IBA")] IncompleteBasic = 7,
        [Code("ISP")] IncompleteSuperior = 8,
        [Code("IPG")] IncompletePostgraduate = 9,
        [Code("IMS")] IncompleteMaster = 10,
        [Code("IDR")] IncompleteDoctorate = 11,
        [Code("ISE")] IncompleteSecondary = 12
    }

    public enum EntityTypes
    {
        [Code("SUB")] Subscription = 1,
        [Code("USR")] User = 2,
        [Code("APP")] Application = 3,
        [Code("INV")] Invite = 4,
        [Code("CTP")] CertificateType = 5,
        [Code("RA")] RegistrationAuthority = 6,
        [Code("SP")] ServicePlace = 7,
        [Code("RAG")] RegistrationAgent = 8,
        [Code("ORD")] Order = 9,
        [Code("CA")] CertificationAuthority = 10,
        [Code("DEV")] Device = 11,
        [Code("HLT")] HolderType = 12,
        [Code("CAC")] CustomerAccount = 13,
        [Code("OST")] OrderStatusTransition = 14,
        [Code("SAF")] SafOccurrence = 15,
        [Code("DRP")] DailyReport = 16,
        [Code("DV")] DocumentValidation = 17
    }

    public enum DataValidResponseTypes
    {
        [Code("MATCH")] Match = 1,
        [Code("LOWSIM")] LowSimilarity = 2,
        [Code("NOMATCH")] NoMatch = 3,
        [Code("NOTFOUND")] NotFound = 4,
        [Code("QRCODEER")] QRCodeError = 5,
        [Code("ERROR")] Error = 6
    }

    public enum DocumentParts
    {
        /// <summary>
        /// Numbering starts at 0 here, unlike most enums in this file.
        /// </summary>
        [Code("F")] Front = 0,
        [Code("B")] Back = 1,
        [Code("C")] Complete = 2,
        [Code("QR")] QRCode = 3,
        [Code("D")] Digital = 4,
        [Code("FC")] FrontComplete = 5,
        [Code("BC")] BackComplete = 6
    }

    public enum DocumentValidationStatus
    {
        /// <summary>
        /// Pending means distributed and waiting; ConfirmationRequired is an alert that forces
        /// manual confirmation.
        /// </summary>
        [Code("PE")] Pending = 1, // distribuido, aguardando
        [Code("PC")] Processing = 2, // em processamento
        [Code("PO")] Positive = 3, // validacao positiva (ok)
        [Code("NE")] Negative = 4, // validacao negativa (problem)
        [Code("CR")] ConfirmationRequired = 5, // ALERTA - exige CONFIRMACAO
        [Code("ER")] Error = 6,
        [Code("IC")] InformationCompleted = 7
    }

    public enum DocumentValidationTypes
    {
        [Code("DVFACE")] DatavalidFacial = 1,
        [Code("DVQRCODE")] DatavalidQRCode = 2,
        [Code("APDOCS")] AcertpixDocumentoscopia = 3,
        [Code("APDLITE")] AcertpixDocumentoscopiaLite = 4,
        [Code("APDPRO")] AcertpixDocumentoscopiaPro = 5,
        [Code("APFACE")] AcertpixFacematch = 6,
        [Code("DVBASIC")] DatavalidBasic = 7
    }

    public enum CertificateDownloadOptions
    {
        Cer = 1,
        Crt = 2,
        Pem = 3
    }

    public enum CertificateFieldModes
    {
        [Code("DIS")] Disabled = 1,
        [Code("OPT")] Optional = 2,
        [Code("REQ")] Required = 3
    }

    public enum CertificateTypeActionTypes
    {
        Enable = 1,
        Disable = 2
    }

    public enum ConfirmationRequirementModes
    {
        Always = 1,
        Never = 2,
        OnlyIfRequired = 3
    }

    public enum ConfirmationRequirementReasons
    {
        /// <summary>
        /// Always is 0, so an unset value reads as Always.
        /// </summary>
        Always = 0,
        HolderType = 1,
        Liveness = 2,
        Saf = 3,
        PSBioEnroll = 4,
        ValidationAgent = 5,
        ServicePlace = 6,
        RegistrationAuthority = 7,
        Presential = 8,
        DocumentValidation = 9,
        Suspected = 10,
        Pendency = 11,
        PSBioFraudSuspect = 12,
        PSBioFraudConfirmed = 13,
        PSBioNotOk = 14,
        DocumentValidationFailed = 15,
        NisCeiCaepfFilled = 16,
        Alert = 17
    }

    public enum CustomerAccountActionTypes
    {
        Enable = 1,
        Disable = 2
    }

    public enum DeviceActionTypes
    {
        Enable = 1,
        Disable = 2,
        Suspend = 3,
        Cancel = 4,
        Approve = 5
    }

    public enum DeviceAuditStatus
    {
        Compliant = 1,
        NearNonCompliance = 2,
        NonCompliant = 3
    }

    public enum DeviceStatus
    {
        /// <summary>
        /// Enabled is 0 and so is the default, so an unset status reads as enabled.
        /// </summary>
        [Code("ENE")] Enabled = 0,
        [Code("DIS")] Disabled = 1,
        [Code("PEN")] Pending = 2,
        [Code("SUS")] Suspended = 3,
        [Code("CAN")] Canceled = 4
    }

    public enum BiometricCollectionOperationTypes
    {
        Enroll = 1,
        Verify = 2,
        Update = 3
    }

    public enum BiometricCollectionStatus
    {
        Ok = 1,
        OkPreliminary = 2,
        FraudSuspected = 3,
        FraudConfirmed = 4,
        Pending = 5,
        Canceled = 6,
        Duplicate = 7,
        Deleted = 8,
        Error = 9
    }

    public enum BiometricCollectionTypes
    {
        Photo = 1,
        NorletraPSBio = 2
    }

    public enum AppendStateNameTypes
    {
        [Code("OMIT")] Omit = 0,
        [Code("NAME")] Name = 1,
        [Code("ABRV")] Abbreviation = 2
    }

    public enum CertificationAuthorityFailure
    {
        /// <summary>
        /// No explicit values, so inserting a member in the middle renumbers the ones after it.
        /// </summary>
        DuplicateAmpliaCaId,
        AmpliaCaNotFound
    }

    public enum AuthorityFailure
    {
        /// <summary>
        /// No explicit values, so inserting a member in the middle renumbers the ones after it.
        /// </summary>
        DuplicatedCnpj,
        InterestConflict
    }

    public enum DeviceAuthenticationFailures
    {
        StaleSession = 1,
        CertificateFailedValidation = 2,
        DeviceSuspended = 3,
        DeviceDisabled = 4,
        NotAudited = 5,
        AuditExpired = 6,
        RegistrationAgentNotEnabled = 7
    }

    public enum AdssAuthenticationFailures
    {
        InvalidPin = 1,
        UserIsBlocked = 2,
    }

    public enum CreateRegistrationAgentFailures
    {
        /// <summary>
        /// Starts at 0, so an unset value reads as HasRoleConflict.
        /// </summary>
        HasRoleConflict = 0,
        UserIsAlreadyRegistrationAgent = 1
    }

    public enum BrazilOrganizationalUnitFieldTypes
    {
        RAIdentifier = 1,
        IssueType = 2,
        CASubjectCN = 3,
        Value = 4,
        OrderAnnotation = 5
    }

    public enum BrazilIdentificationTypes
    {
        [Code("RG")] Rg = 1,
        [Code("CNH")] Cnh = 2
    }
}

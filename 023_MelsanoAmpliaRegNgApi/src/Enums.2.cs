/*
 * Enumerations shared across the API, many of them tagging members with a string through
 * Melsano.DataAnnotations' Code attribute. Several enums give one value more than one name,
 * written as Name = OtherName. Such names are the same value in every comparison, cast and switch,
 * and turning that value into a string may return any of its names. Most enums start at 1, so
 * default(T), the zero an unset field holds, matches no member. DocumentParts,
 * ConfirmationRequirementReasons, DeviceStatus, AppendStateNameTypes,
 * CertificationAuthorityFailure, AuthorityFailure and CreateRegistrationAgentFailures name zero
 * instead.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Carries no codes; default(BioTypes) is 0, which is neither Finger nor Face.
    /// </summary>
    public enum BioTypes
    {
        Finger = 1,
        Face = 2
    }

    public enum BusinessCategories
    {
        [Code("GOVENT")] GovernmentEntity = 1,
        [Code("BUSENT")] BusinessEntity = 2,
        [Code("NCOENT")] NonCommercialEntity = 3
    }

    /// <summary>
    /// Each Code spells its member name except EPass2003 ("ePass2003") and LongmaiCryptoIDE
    /// ("LongmaiIDE"), so member name and code cannot stand in for each other.
    /// </summary>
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

    /// <summary>
    /// Values run from 1 to 24 without gaps, and every code is distinct, so each code names exactly
    /// one level.
    /// </summary>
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
        [Code("ISE")] IncompleteSecondary = 12,
        // Members the site (006) uses.
        [Code("CC")] CollegeComplete = 13,
        [Code("CI")] CollegeIncomplete = 14,
        [Code("ESC")] ElementarySchooComplete = 15,
        [Code("ESI")] ElementarySchoolIncomplete = 16,
        [Code("HSC")] HighSchoolComplete = 17,
        [Code("HSI")] HighSchoolIncomplete = 18,
        [Code("ILL")] Illiterate = 19,
        [Code("NE")] NoEducation = 20,
        [Code("PS")] PreSchool = 21,
        [Code("SC")] SuperiorComplete = 22,
        [Code("SI")] SuperiorIncomplete = 23,
        [Code("TC")] TechnicalComplete = 24,
    }

    /// <summary>
    /// Values 1 to 25 are contiguous with distinct codes; codes repeat across enums ("SP" is also
    /// EducationLevels.Superior), so a code only identifies a member together with its enum type.
    /// </summary>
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
        [Code("DV")] DocumentValidation = 17,
        // Members the site (006) uses.
        [Code("OT")] OrderTransaction = 18,
        [Code("PI")] PepImport = 19,
        [Code("PBD")] PkiBrazilDailyReport = 20,
        [Code("RC")] RootConfiguration = 21,
        [Code("SA")] Saf = 22,
        [Code("SUS")] Suspect = 23,
        [Code("TOK")] Token = 24,
        // The engine's (092) root administration, looked up by name.
        [Code("ADM")] Administration = 25,
    }

    /// <summary>
    /// Match (1) and Success (17) are separate values, as are Error (6) and SystemError (18), so a
    /// test for one does not catch the other.
    /// </summary>
    public enum DataValidResponseTypes
    {
        [Code("MATCH")] Match = 1,
        [Code("LOWSIM")] LowSimilarity = 2,
        [Code("NOMATCH")] NoMatch = 3,
        [Code("NOTFOUND")] NotFound = 4,
        [Code("QRCODEER")] QRCodeError = 5,
        [Code("ERROR")] Error = 6,
        // Members the site (006) uses.
        [Code("CI")] CpfInvalid = 7,
        [Code("DVCBD")] DataValidCPFBasicData = 8,
        [Code("EOE")] ExpiredOrError = 9,
        [Code("NNC")] NameNotConfirmed = 10,
        [Code("NCR")] NoCnhRegistered = 11,
        [Code("NDM")] NoDataMatch = 12,
        [Code("OVF")] OneValidationFailed = 13,
        [Code("SMWP")] SingleMatchWithPhoto = 14,
        [Code("SINGLEMA")] SingleMatchWithoutPhoto = 15,
        [Code("SO")] StatusOk = 16,
        [Code("SUCCESS")] Success = 17,
        [Code("SE")] SystemError = 18,
    }

    /// <summary>
    /// Front is 0, so an unset DocumentParts reads as Front rather than as no part.
    /// </summary>
    public enum DocumentParts
    {
        [Code("F")] Front = 0,
        [Code("B")] Back = 1,
        [Code("C")] Complete = 2,
        [Code("QR")] QRCode = 3,
        [Code("D")] Digital = 4,
        [Code("FC")] FrontComplete = 5,
        [Code("BC")] BackComplete = 6,
        // Members the site (006) uses.
        [Code("DC")] DigitalCnh = 7,
        [Code("DB")] DocumentBack = 8,
        [Code("DO")] DocumentBackSide = 9,
        [Code("DF")] DocumentFront = 10,
        [Code("D2")] DocumentFrontSide = 11,
        [Code("DV")] DocumentViz = 12,
    }

    /// <summary>
    /// Codes are two characters each and all distinct; Positive (3) and Success (26), and Negative
    /// (4) and Rejected (21), are separate values.
    /// </summary>
    public enum DocumentValidationStatus
    {
        [Code("PE")] Pending = 1, // distribuido, aguardando
        [Code("PC")] Processing = 2, // em processamento
        [Code("PO")] Positive = 3, // validacao positiva (ok)
        [Code("NE")] Negative = 4, // validacao negativa (problem)
        [Code("CR")] ConfirmationRequired = 5, // ALERTA - exige CONFIRMACAO
        [Code("ER")] Error = 6,
        [Code("IC")] InformationCompleted = 7,
        // Members the site (006) uses.
        [Code("AP")] Approved = 8,
        [Code("AS")] Assisted = 9,
        [Code("CA")] Canceled = 10,
        [Code("CW")] CompletedWithError = 11,
        [Code("CO")] CompletedWithFailure = 12,
        [Code("C2")] CompletedWithSuccess = 13,
        [Code("C3")] CompletedWithWarning = 14,
        [Code("C4")] Confirm = 15,
        [Code("DE")] Declined = 16,
        [Code("FA")] Failed = 17,
        [Code("IM")] Impediment = 18,
        [Code("IN")] Invalid = 19,
        [Code("PR")] ProcessingError = 20,
        [Code("RE")] Rejected = 21,
        [Code("RM")] RequiresManualApproval = 22,
        [Code("SC")] Scheduled = 23,
        [Code("SK")] Skipped = 24,
        [Code("SU")] Succeeded = 25,
        [Code("S2")] Success = 26,
        [Code("VA")] Valid = 27,
    }

    public enum DocumentValidationTypes
    {
        [Code("DVFACE")] DatavalidFacial = 1,
        [Code("DVQRCODE")] DatavalidQRCode = 2,
        [Code("APDOCS")] AcertpixDocumentoscopia = 3,
        [Code("APDLITE")] AcertpixDocumentoscopiaLite = 4,
        [Code("APDPRO")] AcertpixDocumentoscopiaPro = 5,
        [Code("APFACE")] AcertpixFacematch = 6,
        [Code("DVBASIC")] DatavalidBasic = 7,
        // Members the site (006) uses.
        [Code("ACERTPIX")] Acertpix = 8,
        [Code("AL")] AcertpixLiveness = 9,
        [Code("AP")] Acertpix_Pro = 10,
        [Code("AS")] Acertpix_Score = 11,
        [Code("AD")] AddressDocument = 12,
        /// <summary>
        /// DataValidBasic, DataValidFacial and DataValidQRCode are aliases of DatavalidBasic,
        /// DatavalidFacial and DatavalidQRCode (7, 1 and 2) and repeat their codes, so each of
        /// those values keeps one code; giving a new member 1, 2 or 7 would make it a further
        /// alias.
        /// </summary>
        [Code("DVBASIC")] DataValidBasic = DatavalidBasic,
        [Code("DVDL")] DataValidDocumentoscopiaLite = 13,
        [Code("DVDP")] DataValidDocumentoscopiaPlus = 14,
        [Code("DATAVALI")] DataValidDocumentoscopiaPro = 15,
        [Code("DVDS")] DataValidDocumentoscopiaScore = 16,
        [Code("DVFACE")] DataValidFacial = DatavalidFacial,
        [Code("DVQRCODE")] DataValidQRCode = DatavalidQRCode,
        [Code("DQCS")] DatavalidQRCodeSerpro = 17,
        [Code("DC")] DigitalCnh = 18,
        [Code("FACE")] Face = 19,
        [Code("IB")] IcpBrasil = 20,
        [Code("LFAD")] LivenessFaceAndDocument = 21,
        [Code("QC")] QrCode = 22,
        [Code("SDVB")] SerproDataValidBasic = 23,
        [Code("SDVF")] SerproDataValidFacial = 24,
        [Code("SVDS")] SerproValidDocumentoscopiaScore = 25,
        [Code("SER_VAL_DOC_TOT_VAL")] SerproValidDocumentoscopiaTotalValid = 26,
    }

    /// <summary>
    /// Unlike most enums here these carry no Code, so only the names Cer to Der and the values 1 to
    /// 5 identify an option.
    /// </summary>
    public enum CertificateDownloadOptions
    {
        Cer = 1,
        Crt = 2,
        Pem = 3,
        // Members the site (006) uses.
        B64 = 4,
        Der = 5,
    }

    /// <summary>
    /// Required (3) and AlwaysRequired (7), like Disabled (1) and AlwaysForbidden (6), are distinct
    /// values, so a check on one mode does not cover the other.
    /// </summary>
    public enum CertificateFieldModes
    {
        [Code("DIS")] Disabled = 1,
        [Code("OPT")] Optional = 2,
        [Code("REQ")] Required = 3,
        // Members the site (006) uses.
        [Code("NA")] NotAllowed = 4,
        [Code("RFH")] RequiredFromHolder = 5,
        [Code("ALW_FOR")] AlwaysForbidden = 6,
        [Code("ALW_REQ")] AlwaysRequired = 7,
    }

    /// <summary>
    /// Enable and Disable (1, 2) are separate values from EnableCertificateType and
    /// DisableCertificateType (4, 3); the second pair is numbered with disable first.
    /// </summary>
    public enum CertificateTypeActionTypes
    {
        Enable = 1,
        Disable = 2,
        // Members the site (006) uses.
        DisableCertificateType = 3,
        EnableCertificateType = 4,
    }

    /// <summary>
    /// Always is 1 here but 0 in ConfirmationRequirementReasons, so casting a number from one enum
    /// to the other lands on a different member.
    /// </summary>
    public enum ConfirmationRequirementModes
    {
        Always = 1,
        Never = 2,
        OnlyIfRequired = 3,
        // Members the site (006) uses.
        Forbidden = 4,
        Optional = 5,
        WhenAvailable = 6,
    }

    public enum ConfirmationRequirementReasons
    {
        /// <summary>
        /// Always is 0, the default, so an unset reason reads as Always; the values then run to 51
        /// without gaps.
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
        Alert = 17,
        // Members the site (006) uses.
        CnpjCnpjEnterpriseEstruturaEmpresarialVazia = 18,
        CnpjNotActive = 19,
        CnpjQueryResultIsRequired = 20,
        DocumentValidationNotEffectivated = 21,
        DocumentValidationWithProblem = 22,
        HolderHasCeiNisOrCaepf = 23,
        HolderIsPep = 24,
        HolderTypeRequiresIt = 25,
        IssueTypePresential = 26,
        LivenessFailed = 27,
        LowPreValidationDocumentMatchLevel = 28,
        NorletraPSBioOperation = 29,
        NorletraPSBioStatusCancelled = 30,
        NorletraPSBioStatusNotFinished = 31,
        NorletraPSBioStatusUnknown = 32,
        RegistrationAuthorityConfirmationAlwaysRequired = 33,
        RequestedByRequester = 34,
        RequesterConfirmationAlwaysRequired = 35,
        SafHolderDataSuspect = 36,
        SafOccurrencesInValidation = 37,
        ServicePlaceConfirmationAlwaysRequired = 38,
        ToFlags = 39,
        VideoIdentificationWaivedCriteriaAcceptance = 40,
        WasEverPending = 41,
        IsCocgEnterprise = 42,
        IsCoinEnterprise = 43,
        IsInss80Enterprise = 44,
        IsMinor = 45,
        IsOilAndGasEnterprise = 46,
        IsPoorMan = 47,
        IsRedzEnterprise = 48,
        IsScppEnterprise = 49,
        IsSrecEnterprise = 50,
        IsZfmEnterprise = 51,
    }

    /// <summary>
    /// Only 1 and 2 are named; a zero value matches neither action.
    /// </summary>
    public enum CustomerAccountActionTypes
    {
        Enable = 1,
        Disable = 2
    }

    /// <summary>
    /// Values 1 to 12 are contiguous; Disable (2), Suspend (3) and Cancel (4) are distinct from
    /// Delete (6), Reject (8) and Revoke (10).
    /// </summary>
    public enum DeviceActionTypes
    {
        Enable = 1,
        Disable = 2,
        Suspend = 3,
        Cancel = 4,
        Approve = 5,
        // Members the site (006) uses.
        Delete = 6,
        Reactivate = 7,
        Reject = 8,
        Renew = 9,
        Revoke = 10,
        UpdateWithRenewCertificate = 11,
        UpdateWithoutCertificateChange = 12,
    }

    /// <summary>
    /// Compliant (1) and Ok (5), and NonCompliant (3) and Expired (4), are different values, so a
    /// comparison against one does not match the other.
    /// </summary>
    public enum DeviceAuditStatus
    {
        Compliant = 1,
        NearNonCompliance = 2,
        NonCompliant = 3,
        // Members the site (006) uses.
        Expired = 4,
        Ok = 5,
        Warning = 6,
    }

    public enum DeviceStatus
    {
        /// <summary>
        /// Enabled, Active and Valid all equal 0 and share the code "ENE", so an unset
        /// DeviceStatus, whose value is 0, reads as enabled.
        /// </summary>
        [Code("ENE")] Enabled = 0,
        [Code("DIS")] Disabled = 1,
        [Code("PEN")] Pending = 2,
        [Code("SUS")] Suspended = 3,
        [Code("CAN")] Canceled = 4,
        // Members the site (006) uses.
        // The status the device-token check admits: Active, which approval and reactivation set.
        [Code("ENE")] Valid = Active,
        /// <summary>
        /// Valid above names Active before this declaration, which C# enums allow; both resolve to
        /// Enabled, so all three are 0.
        /// </summary>
        [Code("ENE")] Active = Enabled,
        [Code("AFC")] AuthorizedForCertificate = 5,
        [Code("DEL")] Deleted = 6,
        [Code("INC")] Incomplete = 7,
        [Code("RFR")] ReadyForRenewal = 8,
        [Code("REJ")] Rejected = 9,
        [Code("WVC")] WithValidCertificate = 11,
    }

    public enum BiometricCollectionOperationTypes
    {
        Enroll = 1,
        Verify = 2,
        Update = 3,
        // Members the site (006) uses.
        [global::Melsano.DataAnnotations.Code("Enroll")] ENROLL = Enroll,
        Similar = 4,
        VALIDATE = 5,
    }

    public enum BiometricCollectionStatus
    {
        /// <summary>
        /// Many near-synonyms are distinct values: FraudSuspected (3), SuspectedFraud (31) and
        /// Suspicious (32); FraudConfirmed (4) and Fraud (22); Ok (1) and Successful (40).
        /// Cancelled is the only alias in this enum.
        /// </summary>
        Ok = 1,
        OkPreliminary = 2,
        FraudSuspected = 3,
        FraudConfirmed = 4,
        Pending = 5,
        Canceled = 6,
        Duplicate = 7,
        Deleted = 8,
        Error = 9,
        // Members the site (006) uses.
        AdherenceOk = 10,
        Approved = 11,
        Cancelled = Canceled, // the same status under its other name: the PS-Bio status model gives Canceled, the confirmation reasons and the PS-Bio update check Cancelled
        /// <summary>
        /// Because Cancelled reuses 6, value 12 has no member, and Checked goes on at 13.
        /// </summary>
        Checked = 13,
        Checking = 14,
        Collected = 15,
        Completed = 16,
        Divergent = 17,
        Expired = 18,
        Failed = 19,
        Finished = 20,
        FinishedWithAdditionalAssessment = 21,
        Fraud = 22,
        InAnalysis = 23,
        InterruptedWillNotRetry = 24,
        InterruptedWillRetry = 25,
        ManualAdherenceOk = 26,
        NotCollected = 27,
        NotRequired = 28,
        PendingAnalysis = 29,
        Rejected = 30,
        SuspectedFraud = 31,
        Suspicious = 32,
        Unexpected = 33,
        UnexpectedOrSuspicious = 34,
        Unknown = 35,
        ValidBiometry = 36,
        AwaitingNewCollectionAttemptDueToAnErrorInVerification = 37,
        Initiated = 38,
        PermanentFail = 39,
        Successful = 40,
        Suspicious_Data = 41,
        WaitingDocumentationDueToAnErrorInVerification = 42,
    }

    public enum BiometricCollectionTypes
    {
        Photo = 1,
        /// <summary>
        /// NorletraPSBio, NorletraPS, NorletraPsBio, PSBio and Norletra are five names for the
        /// value 2; of these only NorletraPsBio ("NorletraPSBio") and Norletra ("Norletra") carry a
        /// Code.
        /// </summary>
        NorletraPSBio = 2,
        // Members the site (006) uses.
        DAT = 3,
        NorletraPS = NorletraPSBio, // one setting (Order:BiometricCollectionType) read under three names: NorletraPS, PSBio, NorletraPSBio
        [global::Melsano.DataAnnotations.Code("NorletraPSBio")] NorletraPsBio = NorletraPSBio,
        PSBio = NorletraPSBio, // see NorletraPS
        Physical = 6,
        TelreToRest = 7,
        [global::Melsano.DataAnnotations.Code("Norletra")] Norletra = NorletraPS,
    }

    public enum AppendStateNameTypes
    {
        /// <summary>
        /// Omit is 0, so an unset value reads as Omit.
        /// </summary>
        [Code("OMIT")] Omit = 0,
        [Code("NAME")] Name = 1,
        [Code("ABRV")] Abbreviation = 2,
        // Members the site (006) uses.
        [Code("ACI")] AppendCodigoIBGE = 3,
        [Code("AS")] AppendSigla = 4,
    }

    public enum CertificationAuthorityFailure
    {
        /// <summary>
        /// DuplicateAmpliaCaId and AmpliaCaNotFound take 0 and 1 implicitly, and the explicit 2 and
        /// 3 follow them; adding a member above these two would shift their numbers.
        /// CertificationAuthorityResponse.Failure is nullable, so null means no failure while 0 is
        /// DuplicateAmpliaCaId.
        /// </summary>
        DuplicateAmpliaCaId,
        AmpliaCaNotFound,
        // Members the site (006) uses.
        AmpliaCaIdAlreadyRegistered = 2,
        AmpliaCaIdNotFound = 3,
    }

    public enum AuthorityFailure
    {
        DuplicatedCnpj,
        InterestConflict,
        // Members the site (006) uses.
        CnpjAlreadyRegistered = DuplicatedCnpj, // the certification authority sets it, the registration authority DuplicatedCnpj: one failure
        /// <summary>
        /// DuplicatedCnpj and InterestConflict take 0 and 1 implicitly and CnpjAlreadyRegistered
        /// reuses 0, so 2 has no name and MissingCoordinator is 3.
        /// </summary>
        MissingCoordinator = 3,
    }

    public enum DeviceAuthenticationFailures
    {
        /// <summary>
        /// DeviceDisabled (4) and DeviceIsDisabled (10), and NotAudited (5) and MissingAudit (13),
        /// are distinct values, not aliases.
        /// </summary>
        StaleSession = 1,
        CertificateFailedValidation = 2,
        DeviceSuspended = 3,
        DeviceDisabled = 4,
        NotAudited = 5,
        AuditExpired = 6,
        RegistrationAgentNotEnabled = 7,
        // Members the site (006) uses.
        AgentBlocked = 8,
        AuditDateNotUpdated = 9,
        DeviceIsDisabled = 10,
        ExpiredState = 11,
        InvalidCertificate = 12,
        MissingAudit = 13,
    }

    public enum AdssAuthenticationFailures
    {
        /// <summary>
        /// InvalidPin (1), UserIsBlocked (2) and InvalidUserIdOrPassword (3) are three separate
        /// values.
        /// </summary>
        InvalidPin = 1,
        UserIsBlocked = 2,
        // Members the site (006) uses.
        InvalidUserIdOrPassword = 3,
    }

    public enum CreateRegistrationAgentFailures
    {
        /// <summary>
        /// HasRoleConflict is 0, so an unset value reads as a role conflict, as does RoleConflict.
        /// </summary>
        HasRoleConflict = 0,
        UserIsAlreadyRegistrationAgent = 1,
        // Members the site (006) uses.
        AlreadyExists = UserIsAlreadyRegistrationAgent, // the contract's failures under the names the site sets
        RoleConflict = HasRoleConflict,
    }

    public enum BrazilOrganizationalUnitFieldTypes
    {
        /// <summary>
        /// RAIdentifier (1) and RAID (9), and OrderAnnotation (5) and Annotation (6), are separate
        /// values.
        /// </summary>
        RAIdentifier = 1,
        IssueType = 2,
        CASubjectCN = 3,
        Value = 4,
        OrderAnnotation = 5,
        // Members the site (006) uses.
        Annotation = 6,
        Constant = 7,
        EntityName = 8,
        RAID = 9,
    }

    public enum BrazilIdentificationTypes
    {
        [Code("RG")] Rg = 1,
        [Code("CNH")] Cnh = 2,
        // Members the site (006) uses.
        [Code("CNH")] CNH = Cnh,
        [Code("CIN")] Cin = 3,
        [Code("CPF")] Cpf = 4,
    }
}

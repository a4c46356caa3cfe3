/*
 * Failure enums for order operations: holder email checks, certificate issuing, online issuance,
 * order confirmation, validation and video identification. Each enum lists its original failures
 * first, numbered implicitly from 0 or 1, then the site's members with explicit numbers that
 * continue after the last original. In an enum that starts at 0, the first failure is the default
 * value, so an unset field of that type already reads as that failure.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// With no explicit start, EmailInUseForAnotherPerson is 0, the default, and the site's member
    /// continues at 1.
    /// </summary>
    public enum AcceptHolderEmailValidationFailures
    {
        EmailInUseForAnotherPerson,
        // Members the site (006) uses.
        EmailAlreadyVerified = 1,
    }

    /// <summary>
    /// WrongSecret, OrderLocked and PresentialValidationRequired are implicitly 0, 1 and 2, so the
    /// site's members start at 3.
    /// </summary>
    public enum AgentPrepareCertificateIssuingFailures
    {
        WrongSecret,
        OrderLocked,
        PresentialValidationRequired,
        // Members the site (006) uses.
        AuthenticationFailed = 3,
        ValidationRequired = 4,
        WrongKeys = 5,
    }

    /// <summary>
    /// OrderIsNotWaitingVideoIdentification follows CoolingDown as 2.
    /// </summary>
    public enum CreateAndSendOtpFailures
    {
        CoolingDown = 1,
        OrderIsNotWaitingVideoIdentification
    }

    /// <summary>
    /// The email failures are an explicit 0 followed by an implicit 1 and 2; the site's
    /// facial-photo and status failures take 3 to 5.
    /// </summary>
    public enum IssuerUpdateOrderHolderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson = 0,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
        // Members the site (006) uses.
        FacePhotoNotFound = 3,
        IssuerHolderFacialPhotoNotAllowed = 4,
        IssuerNotAllowedToChangeHolderStatus = 5,
    }

    public enum IssuerValidateTokenFailures
    {
        InvalidToken = 1,
        OrderIsNotWaitingVideoIdentification,
        // Members the site (006) uses.
        CouldNotParseRequest = 3,
        OrderNotInRightStep = 4,
    }

    /// <summary>
    /// The members count from HolderPrimaryEmailInUseForAnotherPerson at 0 up to
    /// NotTheSameICPInPuboSubject at 7, so the three enrollment failures are 4, 5 and 6.
    /// </summary>
    public enum OrderCreateFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson = 0,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
        PresentialValidationRequired,
        // Biometric enrollment failures the site reports instead of an error (OrderService.CreateFailableAsync).
        EnrollmentFailedWithRaAddress,
        EnrollmentFailedWithCpfAddress,
        EnrollmentFailedInternal,
        NotTheSameICPInPuboSubject
    }

    /// <summary>
    /// AuthenticationFailed through AlreadyIssued are 1 to 4. Authentication (5) is a value
    /// separate from AuthenticationFailed (1), not an alias of it.
    /// </summary>
    public enum PrepareOnlineIssuanceFailures
    {
        AuthenticationFailed = 1,
        WrongStatus,
        OnlineIssuanceNotAllowed,
        AlreadyIssued,
        // Members the site (006) uses.
        Authentication = 5,
        Unexpected = 6,
    }

    /// <summary>
    /// OrganizationNotFound is 1 and ResponsibleNotInOrganization is 2; the site's failures take 3
    /// to 5.
    /// </summary>
    public enum QueryCnpjEnterpriseFailures
    {
        OrganizationNotFound = 1,
        ResponsibleNotInOrganization,
        // Members the site (006) uses.
        NoCnpjRegistered = 3,
        NotFound = 4,
        PersonNotPartner = 5,
    }

    /// <summary>
    /// With no explicit start, the three email failures are 0 to 2, so the default value is the
    /// primary-email case.
    /// </summary>
    public enum ReuseOrderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
        // Members the site (006) uses.
        CertificateTypeKeySizeMismatch = 3,
        HolderTypeMismatch = 4,
        HolderTypeNotAccepted = 5,
    }

    /// <summary>
    /// InvalidCsr and BadKeySize are 1 and 2. BadCsrSize (3) and CsrInvalid (4) are values distinct
    /// from them.
    /// </summary>
    public enum StartCertificateIssuingFailures
    {
        InvalidCsr = 1,
        BadKeySize,
        // Members the site (006) uses.
        BadCsrSize = 3,
        CsrInvalid = 4,
    }

    /// <summary>
    /// The eleven originals run from 1 to 11, ending at PresentialValidationRequired, and the
    /// site's members follow from 12 to 22, so each number names one failure.
    /// </summary>
    public enum StartOnlineIssuanceFailures
    {
        HolderCertificateNotTrusted = 1,
        HolderCertificateIsNotECpf,
        HolderCertificateIsNotA3,
        HolderCertificateCpfMismatch,
        HolderCertificateNotSuitableForSignature,
        OrganizationNotFound,
        ResponsibleNotInOrganization,
        EmptyCorporateStructure,
        HolderEmailInUseForAnotherPerson,
        OrganizationNotActive,
        PresentialValidationRequired,
        // Members the site (006) uses.
        BindingHolderEmailError = 12,
        CertificateIsNotA3 = 13,
        CertificateIsNotPessoaFisica = 14,
        CertificateNotTrusted = 15,
        CertificateNotValidForSigning = 16,
        CnpjRegisterNotFound = 17,
        HolderDataNotFound = 18,
        HolderQueryFailed = 19,
        HolderRequiresPresentialValidation = 20,
        NotActiveCompany = 21,
        OrderHolderIdentifierDoesNotMatch = 22,
    }

    /// <summary>
    /// OrderIsNotPendingConfirmation is 0, the default. ConfirmationDeadlineExceeded ends the
    /// originals at 4, and the site's four members take 5 to 8.
    /// </summary>
    public enum StartOrderConfirmationFailure
    {
        OrderIsNotPendingConfirmation = 0,
        ConfirmationAgentHasToBeDifferentFromValidationAgent,
        InConfirmationByAnotherAgent,
        OrderNotFound,
        ConfirmationDeadlineExceeded,
        // Members the site (006) uses.
        MaxConfirmationDateExpired = 5,
        NotExpectingConfirmation = 6,
        OrderIsAlreadyBeingConfirmed = 7,
        ValidationAgentsConflict = 8,
    }

    public enum StartOrderConfirmationFromQueueFailure
    {
        NoOrderWaitingConfirmation = 0,
        // Members the site (006) uses.
        OrderNotFound = 1,
    }

    /// <summary>
    /// Its only member is 0, so the default value of this type is OrderNotFound.
    /// </summary>
    public enum StartOrderValidationFailure
    {
        OrderNotFound = 0
    }

    /// <summary>
    /// The originals run from 1 to 6, ending at SelfOperationDenied, and the site's 7 to 11 follow.
    /// </summary>
    public enum StartValidationFailures
    {
        OrderCannotStartValidation = 1,
        ValidationAcrossRegistrationAuthoritiesDisabled,
        DifferentCertificationAuthority,
        OrderIsNotPresential,
        OrderNotFound,
        SelfOperationDenied,
        // Members the site (006) uses.
        CannotOperateOnSelfIssuedOrder = 7,
        DenyValidationAcrossCertificationAuthorities = 8,
        DenyValidationAcrossRegistrationAuthorities = 9,
        InvalidIssueType = 10,
        InvalidOrderStatus = 11,
    }

    /// <summary>
    /// The originals start at 0 and run to 2; the site's three members follow at 3 to 5.
    /// </summary>
    public enum StartVideoIdentificationValidationFailure
    {
        OrderIsNotIssuedByVideoIdentification = 0,
        VideoIdentificationIsNotPendingValidation,
        InValidationByAnotherAgent,
        // Members the site (006) uses.
        CannotStartValidationForIssueType = 3,
        OrderIsAlreadyBeingValidated = 4,
        OrderIsNotPending = 5,
    }

    public enum StartVideoIdentificationValidationFromQueueFailure
    {
        NoOrderWaitingValidation = 0,
        // Members the site (006) uses.
        OrderNotFound = 1,
    }

    /// <summary>
    /// This enum has the same email failures at 0 to 2 as IssuerUpdateOrderHolderFailures; the
    /// site's customer-account failures take 3 to 5.
    /// </summary>
    public enum UpdateOrderHolderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson = 0,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
        // Members the site (006) uses.
        CannotUseCustomerAccount = 3,
        CustomerAccountNotFound = 4,
        InvalidCustomerAccount = 5,
    }
}

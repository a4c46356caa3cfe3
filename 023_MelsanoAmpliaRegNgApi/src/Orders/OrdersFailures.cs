namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// With no explicit number, EmailInUseForAnotherPerson is 0, the default value.
    /// </summary>
    public enum AcceptHolderEmailValidationFailures
    {
        EmailInUseForAnotherPerson,
    }

    /// <summary>
    /// WrongSecret is 0, so an unset value reads as WrongSecret.
    /// </summary>
    public enum AgentPrepareCertificateIssuingFailures
    {
        WrongSecret,
        OrderLocked,
        PresentialValidationRequired
    }

    public enum CreateAndSendOtpFailures
    {
        CoolingDown = 1,
        OrderIsNotWaitingVideoIdentification
    }

    /// <summary>
    /// The three email failures are 0, 1 and 2 here and in OrderCreateFailures, ReuseOrderFailures
    /// and UpdateOrderHolderFailures. OrderCreateFailures adds PresentialValidationRequired as 3.
    /// </summary>
    public enum IssuerUpdateOrderHolderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson = 0,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
    }

    /// <summary>
    /// OrderIsNotWaitingVideoIdentification is 2 both here and in CreateAndSendOtpFailures.
    /// </summary>
    public enum IssuerValidateTokenFailures
    {
        InvalidToken = 1,
        OrderIsNotWaitingVideoIdentification
    }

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

    public enum PrepareOnlineIssuanceFailures
    {
        AuthenticationFailed = 1,
        WrongStatus,
        OnlineIssuanceNotAllowed,
        AlreadyIssued
    }

    /// <summary>
    /// OrganizationNotFound is 1 here but 6 in StartOnlineIssuanceFailures, so compare failures
    /// only within their own type.
    /// </summary>
    public enum QueryCnpjEnterpriseFailures
    {
        OrganizationNotFound = 1,
        ResponsibleNotInOrganization,
    }

    public enum ReuseOrderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
    }

    public enum StartCertificateIssuingFailures
    {
        InvalidCsr = 1,
        BadKeySize
    }

    /// <summary>
    /// Counting from 1 makes PresentialValidationRequired 11.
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
    }

    public enum StartOrderConfirmationFailure
    {
        OrderIsNotPendingConfirmation = 0,
        ConfirmationAgentHasToBeDifferentFromValidationAgent,
        InConfirmationByAnotherAgent,
        OrderNotFound,
        ConfirmationDeadlineExceeded
    }

    public enum StartOrderConfirmationFromQueueFailure
    {
        NoOrderWaitingConfirmation = 0,
    }

    /// <summary>
    /// OrderNotFound is 0 here, 3 in StartOrderConfirmationFailure and 5 in
    /// StartValidationFailures.
    /// </summary>
    public enum StartOrderValidationFailure
    {
        OrderNotFound = 0
    }

    public enum StartValidationFailures
    {
        OrderCannotStartValidation = 1,
        ValidationAcrossRegistrationAuthoritiesDisabled,
        DifferentCertificationAuthority,
        OrderIsNotPresential,
        OrderNotFound,
        SelfOperationDenied
    }

    public enum StartVideoIdentificationValidationFailure
    {
        OrderIsNotIssuedByVideoIdentification = 0,
        VideoIdentificationIsNotPendingValidation,
        InValidationByAnotherAgent
    }

    public enum StartVideoIdentificationValidationFromQueueFailure
    {
        NoOrderWaitingValidation = 0,
    }

    public enum UpdateOrderHolderFailures
    {
        HolderPrimaryEmailInUseForAnotherPerson = 0,
        HolderAlternativeEmailInUseForAnotherPerson,
        HolderBothEmailsInUseForAnotherPerson,
    }
}

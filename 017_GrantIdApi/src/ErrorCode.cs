/*
 * Lists error codes as one integer enum whose values come only from declaration order, starting at
 * Unknown = 0. The plain comments group them loosely by area, but user and application codes
 * interleave after UserEmailAlreadyExists. Several pairs describe similar failures under different
 * names, such as TokenNotFound and Token_NotFound, and each name keeps its own number, so a check
 * against one never matches the other.
 */
namespace Grant.Id.Api
{
    /// <summary>
    /// Each member without an initializer is the previous value plus one, so inserting a member
    /// anywhere but the end shifts every later number; for example InvalidApiResourcesSelected is
    /// 10.
    /// </summary>
    public enum ErrorCode
    {
        // Generic
        Unknown,

        /// <summary>
        /// SubscriptionNotFound is 1; Unknown, the first member, is 0 and is what an unset code
        /// holds.
        /// </summary>
        SubscriptionNotFound,

        UserActionForbidden,

        // Application
        AppIdNotValid,

        AppIdNotAvailable,

        ApplicationInvalidType,

        ApplicationNotFound,

        ResourceNameAlreadyExists,

        ResourceNameIsInvalid,

        InvalidIdentityResourcesSelected,

        InvalidApiResourcesSelected,

        // User
        UserEmailIsTheSame,

        UserPhoneIsTheSame,

        UserPhoneInvalidCode,

        UserPasswordUpdateError,

        UserWrongPassword,

        UserEmailAlreadyExists,

        ApplicationCorrupted,

        ApplicationHasNoSecrets,

        ApplicationRepeatedRedirectUrl,

        ApplicationRepeatedPostLogoutUrl,

        ApplicationInvalidRedirectUrlUpdate,

        ApplicationInvalidPostLogoutUrlUpdate,

        ApplicationInvalidRedirectUrl,

        ApplicationInvalidPostLogoutUrl,

        ApplicationRepeatedCorsOrigin,

        ApplicationInvalidCorsOriginUpdate,

        ApplicationInvalidCorsOrigin,

        UserCpfAlreadyExists,

        UserInvalidRole,

        UserAlreadyInSubscription,

        UserNotFound,

        // UserNotFound as Grant ID's by-identifier lookup names it (031 catches this name, 006 the other). An alias
        // renumbers nothing; declared here, both print UserNotFound.
        IDENTIFIER_NOT_FOUND = UserNotFound,

        /// <summary>
        /// Counts on from the alias: UserNotFound and IDENTIFIER_NOT_FOUND are both 31, so this is
        /// 32, and comparing either name with == gives the same result.
        /// </summary>
        UserNotInSubscription,

        SubscriptionAdminRequired,

        UserSignupError,

        SubscriptionNamespaceNotValid,

        SubscriptionNamespaceNotAvailable,

        SubscriptionPasswordRequiredLengthInvalid,

        UserInvalidClaims,

        AuthenticatorAddFail,

        AuthenticatorAlreadyEnabled,

        AuthenticatorInvalidNumberOfDigits,

        AuthenticatorInvalidPeriodInSeconds,

        ClaimTypeNotFound,

        ResourceNotFound,

        InvalidClaimType,

        ClaimTypeAlreadyExists,

        ApiResourceSubscriptionNotFound,

        ApiResourceNotFound,

        IdResourceSubscriptionNotFound,

        IdResourceNotFound,

        WrongApiCall,

        ApplicationInvalidFactorMode,

        ApplicationOneFactorRequired,

        InvalidEmail,

        InvalidCpf,

        InvalidCnpj,

        ClaimAlreadyUsed,

        InvalidClaimValue,

        ClaimWithRepetition,

        RequiredClaimsNotFoundInSubscription,

        LoginIdentifierNeedsRequiredClaim,

        LoginIdentifierIsNotUniqueClaim,

        ApplicationMustRequireCpfClaim,

        ScopeAlreadyExists,

        ScopeNotFound,


        /// <summary>
        /// Takes 66, one past ScopeNotFound at 65; the blank line above changes nothing.
        /// </summary>
        InvalidApiSopesSelected,

        ScopeNameIsInvalid,

        SubscriptionPasswordRequiredLengthMoreThanMaximum,

        SubscriptionPasswordMaximumLengthInvalid,

        SubscriptionOnlyDigitsInvalidOptions,

        ApplicationInvalidPasswordInputMode,

        ApplicationPasswordInputModeRequiresOnlyDigits,

        SubscriptionSecondPasswordRequiredLengthInvalid,

        SubscriptionSecondPasswordRequiredLengthMoreThanMaximum,

        SubscriptionSecondPasswordMaximumLengthInvalid,

        SubscriptionSecondPasswordOnlyDigitsInvalidOptions,

        ProviderNotFound,

        UnknownProvider,

        /// <summary>
        /// Value 79; the appended Token_NotFound is a separate member at 136.
        /// </summary>
        TokenNotFound,

        ClaimNotFound,

        ClientActionForbidden,

        ClaimsMissing,

        CannotChangeScopeName,

        CannotDeleteScope,

        InvalidEventType,

        DuplicatedClaim,

        InvalidButtonCombinationJson,

        ExternalFingerprintValidationFailed,

        InvalidLockoutDuration,

        InvalidMaxFailedAccessAttempts,

        ApplicationWithIdentifierClaim,

        UnexpectedError,

        PasswordValidationFailed,

        ExternalValidationContextRetrieveFailed,

        ExternalValidationSendCodeFailed,

        ExternalValidationCodeValidationFailed,

        InvalidLoginAttempt,

        UserUpdateError,

        UserDoesNotHaveSubscription,

        EmailNotSent,

        SmsNotSent,

        InvalidTempToken,

        UserPhoneAlreadyExists,

        UserUsernameAlreadyExists,

        InvalidUsername,

        EmailNotUnique,

        InvalidPhone,

        UserLastAdmin,

        InvalidProfileContext,

        InvalidIdentityToken,

        ProfileEditingIsDisabled,

        UserDoesNotHaveEmail,

        ClaimNotEditable,

        UsernameTypeNotEmail,

        SomeRequiredClaimsWereNotFound,

        InvalidEcuadorCydetorId,

        CannotDeleteUserEmail,

        CannotDeleteUserPhone,

        ProviderEntityIdRequired,

        ProviderClientIdRequired,

        ProviderClientSecretRequired,

        ProviderLdapServerRequired,

        LdapInvalidCredentials,

        LdapInvalidCofiguration,

        LdapUserConfigError,

        LdapBindError,

        /// <summary>
        /// Last member before the appended block, at 127; EmailAlreadyTaken follows as 128.
        /// </summary>
        LdapConnectionError,

        // Codes the sites test for (appended, so earlier values keep their numbers).
        EmailAlreadyTaken,

        InvalidCredentials,

        /// <summary>
        /// Value 130, distinct from UserEmailAlreadyExists at 16 and EmailAlreadyTaken at 128.
        /// </summary>
        CreateWithPasswordEmailAlreadyExists,

        ClaimAlreadyBeingUsed,

        BadEmail,

        BadUsername,

        /// <summary>
        /// These names are ordinary identifiers, underscores included, numbered 134 and 135;
        /// parsing text by name must match them exactly.
        /// </summary>
        Grant_Id_Apis_Identity_Validation_Exceptions_InvalidEmailException,

        Grant_Id_Apis_Identity_Validation_Exceptions_InvalidMobilePhone,

        /// <summary>
        /// Last member, 136; appending further codes after it keeps every number above unchanged.
        /// </summary>
        Token_NotFound,
    }
}

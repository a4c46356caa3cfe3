namespace Melsano.Psc.Api.Users {
    public enum UserLoginFailures {
        InvalidUsernameOrPassword = 1,
        AccountLocked = 2,
        UserNotFound = 3,
        // Answered by the site's v2 login (031).
        EmailOrPasswordIncorrect = 4,
        PasswordDisabled = 5,
        TooManyRequests = 6
    }

    /// <summary>
    /// InvalidUsernameOrPassword is 2 here but 1 in UserLoginFailures.
    /// </summary>
    public enum UserDeletionFailures { 
        UnableToConfirmPassword = 1,
        InvalidUsernameOrPassword = 2,
        UserAccountLocked = 3,
        // Mapped by the site (031) from the sign-in fail reason.
        UserCanceled = 4,
        OnlySignatureMaxSignInFails = 5,
        Unknown = 6
    }
}

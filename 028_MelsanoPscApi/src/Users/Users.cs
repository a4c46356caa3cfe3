namespace Melsano.Psc.Api.Users {
    public enum UserLoginFailures {
        InvalidUsernameOrPassword = 1,
        AccountLocked = 2,
        UserNotFound = 3
    }

    /// <summary>
    /// InvalidUsernameOrPassword is 2 here but 1 in UserLoginFailures.
    /// </summary>
    public enum UserDeletionFailures { 
        UnableToConfirmPassword = 1,
        InvalidUsernameOrPassword = 2,
        UserAccountLocked = 3
    }
}

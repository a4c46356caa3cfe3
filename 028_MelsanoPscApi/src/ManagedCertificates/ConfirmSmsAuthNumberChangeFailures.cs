namespace Melsano.Psc.Api.ManagedCertificates {
    /// <summary>
    /// Starts at 1, so an unset value of 0 matches no failure reason.
    /// </summary>
    public enum ConfirmSmsAuthNumberChangeFailures {
        WrongCode = 1,
        // The site's (031) name for it.
        InvalidConfirmationCode = WrongCode
    }
}

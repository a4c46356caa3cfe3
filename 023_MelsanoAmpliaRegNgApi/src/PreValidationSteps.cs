namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 1, unlike OrderValidationSteps, which starts at 0 and whose PreValidation step is
    /// 8.
    /// </summary>
    public enum PreValidationSteps
    {
        /// <summary>
        /// Required email validation to access the process for the first time.
        /// Generates an OTP.
        /// </summary>
        HolderEmailValidation = 1,
        /// <summary>
        /// Optional photo that is facematched with document image and used for
        /// live face capture liveness detection.
        /// </summary>
        HolderPhoto = 2,
        /// <summary>
        /// The used document to verify briefly check for validity.
        /// </summary>
        HolderDocument = 3,
        // Members the site (006) uses.
        HolderEmailAddress = 4,
    }
}

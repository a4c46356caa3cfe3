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
        PreValidation = 8
    }
}

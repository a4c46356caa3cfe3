namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Numbered separately from Roles, so one number means different roles in each: 5 is
    /// VideoConferenceService here and ElectronicRegistrationAuthority in Roles.
    /// </summary>
    public enum RootRoles
    {
        /// <summary>
        /// Root owner
        /// </summary>
        Owner = 1,
        /// <summary>
        /// Root contributor
        /// </summary>
        Contributor = 2,
        /// <summary>
        /// Root reader (audit)
        /// </summary>
        Reader = 3,
        /// <summary>
        /// Certificate issuing authorization role for services with trusted access
        /// </summary>
        TrustedCertificateIssuingApp = 4,
        /// <summary>
        /// Videoconference service
        /// </summary>
        VideoConferenceService = 5,
        /// <summary>
        /// BioPS service
        /// </summary>
        PSBio = 6,
        /// <summary>
        /// Puritty document validation service
        /// </summary>
        DocumentValidationService = 7,
        // Members the site (006) uses.
        Administrator = 8,
        Auditor = 9,
        Financial = 10,
        Operator = 11,
        Supervisor = 12,
        Supplier = 13,
        User = 14,
    }
}

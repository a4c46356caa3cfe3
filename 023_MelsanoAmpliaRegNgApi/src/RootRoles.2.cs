/*
 * Root roles: the first three are pinned to 1, 2 and 3, and the next four take 4 to 7 implicitly.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RootRoles
    {
        Owner = 1,
        Contributor = 2,
        Reader = 3,
        TrustedCertificateIssuingApp,
        VideoConferenceService,
        PSBio,
        DocumentValidationService
    }
}

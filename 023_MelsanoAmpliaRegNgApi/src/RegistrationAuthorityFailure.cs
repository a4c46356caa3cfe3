/*
 * Registration authority failures with implicit values: DuplicateCoordinator is 0, DuplicatedCnpj
 * is 1.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAuthorityFailure
    {
        DuplicateCoordinator,
        DuplicatedCnpj
    }
}

/*
 * Registration authority conflicts pinned to 0 and 1; DuplicateCoordinator is the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAuthorityFailure
    {
        DuplicateCoordinator = 0,
        DuplicatedCnpj = 1
    }
}

/*
 * Revocation start failures valued 1 to 3, with AuthenticationFailed first.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum StartRevocationFailures
    {
        AuthenticationFailed = 1,
        AlreadyRevoked,
        NotIssued
    }
}

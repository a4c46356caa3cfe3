/*
 * Exception for a failed key store partition authentication. It carries the failure reason, whose
 * name appears in the message, and the AuthenticationLockState when one is given.
 */
using Melsano.Amplia.Api.ManagedCertificates;
namespace Melsano.Amplia.Site.Services;

public class KeyStorePartitionAuthenticationException : Exception
{
    public ManagedCertificateAuthenticationFailures Failure { get; private set; }
    
    public AuthenticationLockState? LockState { get; private set; }
    
    public KeyStorePartitionAuthenticationException(
        ManagedCertificateAuthenticationFailures failure, AuthenticationLockState? lockState = null,
        Exception innerException = null) : 
        base($"The key store partition authentication failed: {failure}", innerException)
    {
        Failure = failure;
        LockState = lockState;
    }
}

/*
 * Parameterless exceptions with fixed messages for certificate-store conflicts: a taken security
 * context name, a certificate that is not a root, and a root that was already added.
 */
namespace Melsano.TelreTo.Site; 

public class SecurityContextNameTakenException : Exception {

  public SecurityContextNameTakenException()
    : base("The given security context name is already taken") {}
}

public class CertificateIsNotRootException : Exception {

  public CertificateIsNotRootException()
    : base("The given certificate is not root certificate") {}
}

public class TrustedRootAlreadyAddedException : Exception {

  public TrustedRootAlreadyAddedException()
    : base("The given certificate has already been added") {}
}

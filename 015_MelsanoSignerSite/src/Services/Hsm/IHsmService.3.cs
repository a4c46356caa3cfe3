using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using System;

namespace Melsano.Signer.Site.Services.Hsm;

/// <summary>
/// User specific params for HSM communication, including the credentials.
/// </summary>
public class AuthenticationParameters
{
    /// <summary>
    /// The user id on the HSM, controlled by us.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// The actual PIN to access the user's HSM area.
    /// </summary>
    public string Pin { get; set; }
}

/// <summary>
/// Key pair specific params for HSM communication.
/// </summary>
public class KeyParameters
{
    /// <summary>
    /// Opaque to callers; each backend defines its format, a GUID for Amplia and a generated key
    /// name for Dinamo.
    /// </summary>
    public string KeyId { get; set; }
}

/// <summary>
/// Result returned when generating a RSA key pair
/// </summary>
public class KeyPairResult
{
    /// <summary>
    /// The CSR that must be signed to generate the certificate.
    /// </summary>
    public Pki.Csr Csr { get; set; }

    /// <summary>
    /// Key pair's parameters.
    /// </summary>
    public KeyParameters KeyParameters { get; set; }
}

/// <summary>
/// A certificate found on the HSM together with the parameters needed to sign with its key.
/// </summary>
public class PKCertificateWithKeyParameters
{ 
    public PKCertificate Certificate { get; set; }
    public KeyParameters KeyParameters { get; set; }
}

/// <summary>
/// Message-only exception for HSM failures, optionally wrapping the underlying cause.
/// </summary>
public class HsmServiceException : Exception
{
    public HsmServiceException(string message) : base(message) { }
    public HsmServiceException(string message, Exception innerException) : base(message, innerException)  {  }
}

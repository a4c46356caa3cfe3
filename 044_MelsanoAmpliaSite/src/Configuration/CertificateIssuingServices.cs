/*
 * Names the certificate issuing services; values start at 1, so zero is left unassigned.
 */
namespace Melsano.Amplia.Site.Configuration;

public enum CertificateIssuingServices
{
    Local = 1,

    AmpliaReg = 2,

    CaldaVio = 3
}

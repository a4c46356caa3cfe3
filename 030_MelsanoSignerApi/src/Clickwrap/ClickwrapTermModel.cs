/*
 * A clickwrap term version, with flags for whether electronic or certificate signatures require
 * it.
 */
using System;

namespace Melsano.Signer.Api.Clickwrap;

public class ClickwrapTermModel
{
    public string Version { get; set; }
    public bool RequiredForElectronicSignature { get; set; }
    public bool RequiredForCertificateSignature { get; set; }
}

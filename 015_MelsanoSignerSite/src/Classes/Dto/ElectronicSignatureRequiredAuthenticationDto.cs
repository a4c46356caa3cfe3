/*
 * Flags that say whether electronic signature is allowed and which authentication steps it
 * requires, such as SMS, WhatsApp, authenticator app, selfie, liveness, ID scan, Pix or e-mail.
 */
namespace Melsano.Signer.Site.Classes.Dto;

public class ElectronicSignatureRequiredAuthenticationDto
{
    public bool AllowElectronicSignature { get; set; }
    public bool RequireSms { get; set; }
    public bool RequireWhatsapp { get; set; }
    public bool RequireAuthenticatorApp { get; set; }
    public bool RequireSelfie { get; set; }
    public bool RequireDatavalid { get; set; }
    public bool RequirePix { get; set; }
    public bool RequireEmail { get; set; }
    public bool RequireLiveness { get; set; }
    public bool RequireIdScan { get; set; }
}

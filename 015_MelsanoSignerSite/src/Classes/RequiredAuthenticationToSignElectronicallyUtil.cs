using Melsano.Signer.Api;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// Turns the electronic-signature flags of a flow action request into the authentication list
/// stored on signers and sign rules (read back by the flow action's required-authentication DTO).
/// </summary>
public static class RequiredAuthenticationToSignElectronicallyUtil
{
    /// <summary>
    /// Empty unless electronic signature is allowed; then e-mail unless disabled, plus each
    /// authentication that is required.
    /// </summary>
    public static List<AuthenticationTypes> ToList(
        bool? allowElectronicSignature,
        bool? requireSms,
        bool? requireAuthenticatorApp,
        bool? requireSelfie,
        bool? requireDatavalid,
        bool? requirePix,
        bool? disableEmail,
        bool? requireWhatsapp,
        bool? requireLiveness,
        bool? requireIdScan)
    {
        var list = new List<AuthenticationTypes>();
        if (allowElectronicSignature != true)
        {
            return list;
        }
        if (disableEmail != true) list.Add(AuthenticationTypes.EmailToken);
        if (requireSms == true) list.Add(AuthenticationTypes.SmsToken);
        if (requireWhatsapp == true) list.Add(AuthenticationTypes.WhatsappToken);
        if (requireAuthenticatorApp == true) list.Add(AuthenticationTypes.AuthenticatorApplication);
        if (requireSelfie == true) list.Add(AuthenticationTypes.Selfie);
        if (requireDatavalid == true) list.Add(AuthenticationTypes.Datavalid);
        if (requirePix == true) list.Add(AuthenticationTypes.Pix);
        if (requireLiveness == true) list.Add(AuthenticationTypes.Liveness);
        if (requireIdScan == true) list.Add(AuthenticationTypes.IdScan);
        return list;
    }
}

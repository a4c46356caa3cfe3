/*
 * Names two invite send failure reasons; InternalServerError is 0, the default.
 */
namespace Melsano.AmpliaReg.Api.Invites
{
    public enum InviteSendFailResons
    {
        InternalServerError = 0,
        EmailDisabled = 1,
    }
}

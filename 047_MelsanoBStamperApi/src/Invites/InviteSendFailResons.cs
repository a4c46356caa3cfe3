/*
 * Lists the reasons an invite email was not sent; InternalServerError is 0 and therefore the
 * default.
 */
namespace Melsano.BStamper.Api.Invites
{
    public enum InviteSendFailResons
    {
        InternalServerError = 0,
        EmailDisabled = 1
    }
}

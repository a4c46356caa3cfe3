/*
 * Organization kinds numbered 1 to 3; the default value 0 is not a defined member.
 */
namespace Melsano.Signer.Api
{
    public enum OrganizationType
    {
        Normal = 1,
        Personal = 2,
        SharedWithMe = 3
    }
}

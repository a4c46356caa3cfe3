/*
 * Certified attribute kinds; Role, at 1, is the only one, and 0 is undefined.
 */
namespace Melsano.TelreTo.Api
{
    public enum CertifiedAttributeTypes
    {
        Role = 1
    }
}

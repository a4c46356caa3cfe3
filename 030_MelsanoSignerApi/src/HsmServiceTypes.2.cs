/*
 * HSM service choices numbered from 1; the default value 0 matches no member.
 */
namespace Melsano.Signer.Api
{
    public enum HsmServiceTypes
    {
        MasterDinamoPocket = 1,
        DinamoPocket = 2,
        Amplia = 3,
    }
}

/*
 * Three roles numbered from 1; default 0 matches no role.
 */
namespace Melsano.Amplia.Api.CertificateFormatting
{


    public enum DalvanexRoles
    {
        Oficial = 1,
        Substituto = 2,
        Escrevente = 3
    }
}

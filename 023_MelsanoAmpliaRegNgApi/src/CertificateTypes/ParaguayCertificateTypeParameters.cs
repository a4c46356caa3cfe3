/*
 * Read-side Paraguay settings, which name the request's Type field ParaguayType.
 */
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{

    public class ParaguayCertificateTypeParameters
    {
        public PkiParaguayCertificateTypes ParaguayType { get; set; }
    }
}

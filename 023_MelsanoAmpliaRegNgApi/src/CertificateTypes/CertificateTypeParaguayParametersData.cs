/*
 * Paraguay settings in a certificate type request, holding only a type that must not be left at
 * its default.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeParaguayParametersData
    {
        [RequiredNonDefault]
        public PkiParaguayCertificateTypes Type { get; set; }
    }
}
